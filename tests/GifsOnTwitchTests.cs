using System;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Display_Gif_to_Twitch;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the program's window against the stand-ins, one channel a test; the stand-ins print the
    /// messages they relay and the searches they receive into the log.
    /// </summary>
    public class GifsOnTwitchTests
    {
        private static readonly StringWriter log = new StringWriter();

        private static readonly Stubs.Chat chat = new Stubs.Chat();

        static GifsOnTwitchTests()
        {
            Console.SetOut(TextWriter.Synchronized(log));
            // Mono then throws, as .NET does under a debugger, when another thread touches the window.
            Control.CheckForIllegalCrossThreadCalls = true;
            chat.Start();
            new Stubs.Tenor().Start();
        }

        private static string Log()
        {
            // Console.Out takes this lock for each write.
            lock (Console.Out)
            {
                return log.ToString();
            }
        }

        private static void EnterFolder(string name)
        {
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "GifsOnTwitch-" + name)).FullName;
        }

        /// <summary>
        /// Starts the window as Program.Main does, on a thread of its own, in a working folder whose
        /// config.json points at the stand-ins, and waits until a viewer in the channel sees it join.
        /// </summary>
        private static GifsOnTwitch Start(string channel, int filter = 3)
        {
            EnterFolder(channel);
            File.WriteAllText("config.json", "{\"channelName\": \"" + channel + "\", \"APIKey\": \"key\", \"filter\": " + filter
                + ", \"random\": false, \"chatServer\": \"localhost\", \"tenorServer\": \"http://localhost:8080\", \"mediaServer\": \"http://localhost:8080\"}");
            StreamReader watcher = Say(channel, null);
            watcher.ReadLine();
            GifsOnTwitch form = null;
            new Thread(() => Application.Run(form = new GifsOnTwitch())) { IsBackground = true }.Start();
            Assert.Matches("^:justinfan\\d+!.* JOIN #" + channel + "$", watcher.ReadLine());
            // Mono shows Visible before the handle exists; the empty Invoke waits for Application.Run's
            // loop, which the program's own Invokes need.
            Wait(() => form != null && form.IsHandleCreated);
            form.Invoke((Action)(() => { }));
            return form;
        }

        /// <summary>
        /// Connects a viewer that joins the channel and, right behind its JOIN, says the text if there
        /// is one.
        /// </summary>
        private static StreamReader Say(string channel, string text)
        {
            TcpClient viewer = new TcpClient("localhost", 6667) { ReceiveTimeout = 10000 };
            byte[] lines = Encoding.UTF8.GetBytes("NICK viewer\r\nJOIN #" + channel + "\r\n" + (text == null ? "" : "PRIVMSG #" + channel + " :" + text + "\r\n"));
            viewer.GetStream().Write(lines, 0, lines.Length);
            return new StreamReader(viewer.GetStream());
        }

        /// <summary>
        /// Says the text to a new window and returns what the stand-ins printed until its GIF showed.
        /// </summary>
        private static string Search(string channel, int filter, string text)
        {
            GifsOnTwitch form = Start(channel, filter);
            int seen = Log().Length;
            Say(channel, text);
            Wait(() => form.pictureBox1.Image != null);
            return Log().Substring(seen);
        }

        private static void Wait(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(done());
        }

        [Fact]
        public void StartJoinsTheConfiguredChannel()
        {
            Start("start");
            chat.Ping("#start");
            Wait(() => Log().Contains("#start PONG :tmi.twitch.tv"));
        }

        [Fact]
        public void StartWithoutConfigThrows()
        {
            EnterFolder("without-config");
            Assert.Throws<FileNotFoundException>(() => new GifsOnTwitch());
        }

        [Fact]
        public void ChatMessageShowsItsGifAtItsSize()
        {
            GifsOnTwitch form = Start("message");
            // Under load Mono can handle X's echo of an earlier size change after the program's and
            // keep the old size, so the test looks for the sizes as the program sets them.
            bool sized = false, pictured = false;
            form.SizeChanged += (sender, e) => sized |= form.Size == new Size(120, 100);
            form.pictureBox1.SizeChanged += (sender, e) => pictured |= form.pictureBox1.Size == new Size(120, 90);
            // A search without results leaves the next message its GIF.
            Say("message", "zebra");
            Wait(() => Log().Contains("search ?q=zebra&"));
            Say("message", "dog");
            Wait(() => sized && pictured);
            Assert.NotNull(form.pictureBox1.Image);
        }

        [Fact]
        public void QuietChatClearsThePictureAfterTenSeconds()
        {
            GifsOnTwitch form = Start("quiet");
            Say("quiet", "dog");
            Wait(() => form.pictureBox1.Image != null);
            Thread.Sleep(9000);
            Assert.NotNull(form.pictureBox1.Image);
            Wait(() => form.pictureBox1.Image == null);
            Say("quiet", "dog");
            Wait(() => form.pictureBox1.Image != null);
        }

        [Theory]
        [InlineData(1, "off")]
        [InlineData(2, "low")]
        [InlineData(3, "medium")]
        [InlineData(4, "high")]
        [InlineData(0, "")]
        public void FilterSendsItsContentFilter(int filter, string contentfilter)
        {
            Assert.Contains("&contentfilter=" + contentfilter + "&", Search("filter" + filter, filter, "dog"));
        }

        [Fact]
        public void TaggedMessageWithAColonSearchesTheTextBeforeIt()
        {
            Assert.Contains("search ?q=cat&", Search("colon", 3, "cat: dance"));
        }
    }
}
