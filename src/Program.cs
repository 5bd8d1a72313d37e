/*
 * Entry point: sets up Windows Forms rendering and runs the GIF window until it is closed.
 */
using System.Windows.Forms;

namespace Display_Gif_to_Twitch {
    class Program {
        static void Main(string[] args) {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new GifsOnTwitch());
        }
    }
}
