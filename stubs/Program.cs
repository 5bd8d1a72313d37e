// Starts the stand-ins for Twitch's chat server and for Tenor, and runs until it is stopped.
using System.Threading;

namespace Stubs
{
    class Program
    {
        static void Main()
        {
            new Chat().Start();
            new Tenor().Start();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
