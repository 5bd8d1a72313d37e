/*
 * Connects to Twitch chat over IRC, reads one channel's messages and uses each chat message's text
 * as a Tenor GIF search, showing the first hit in the form's picture box. Start must run first: it
 * stores the configuration, maps filter to Tenor's content filter and opens the connection.
 * ReadChat is then polled by the form's loop. It answers pings and, for a chat message, calls
 * GetGif, loads the result and resizes the box and the window. GetGif pulls the URL and size out
 * of the response by splitting the text, not by parsing JSON.
 */
using System.Net;
using System.Net.Sockets;
using System;
using System.IO;

namespace Display_Gif_to_Twitch
{
    class TwitchClient
    {
        private TcpClient twitchClient;
        private StreamReader reader;
        private StreamWriter writer;
        private GifsOnTwitch f;
        private Configuration config;
        private string filtering;

        public TwitchClient(GifsOnTwitch form)
        {
            f = form;
        }

        public void Start(Configuration c)
        {

            config = c;
            // Maps 1 to 4 onto Tenor's contentfilter values. Any other number leaves filtering
            // null, which string.Format writes as an empty contentfilter.
            switch (config.filter)
            {
                case 1:
                    filtering = "off";
                    break;
                case 2:
                    filtering = "low";
                    break;
                case 3:
                    filtering = "medium";
                    break;
                case 4:
                    filtering = "high";
                    break;
            }
            Connect();

        }

        private void Update()
        {
            if (!twitchClient.Connected)
            {
                Connect();
            }
            ReadChat();
        }

        public void Connect()
        {
            string password = "test2";
            Random r = new Random();
            // Next excludes its upper bound, so the number runs from 1000000 to 999999999, and
            // each connect picks a new name.
            string username = "justinfan" + r.Next(1000000, 1000000000);
            twitchClient = new TcpClient(config.chatServer, 6667);
            reader = new StreamReader(twitchClient.GetStream());
            writer = new StreamWriter(twitchClient.GetStream());

            writer.WriteLine("PASS " + password + " \n\n");
            writer.WriteLine("NICK " + username + " \n\n");
            writer.WriteLine("USER " + username + " 8 * :" + username + " \n\n");
            writer.WriteLine("JOIN #" + config.channelName + " \n\n");

            // Twitch will prefix lines with tags. The PRIVMSG split below takes the text after
            // "PRIVMSG #", so the prefix does not change the result.
            writer.WriteLine("CAP REQ :twitch.tv/tags");
            // The writer buffers, so nothing reaches the server until this flush.
            writer.Flush();

        }

        public bool ReadChat()
        {

            Gif gif;

            // Reads while lines wait on the socket or in the reader's buffer, and skips reading when
            // none do, so an idle chat does not hold up the loop.
            while (twitchClient.Available > 0 || reader.Peek() >= 0)
            {
                var message = reader.ReadLine();
                // Twitch drops a connection that leaves its keep-alive ping unanswered.
                if (message.StartsWith("PING"))
                {
                    // Echoes the ping's payload: "PING :tmi.twitch.tv" becomes "PONG
                    // :tmi.twitch.tv".
                    writer.WriteLine("PONG" + message.Substring(4));
                    writer.Flush();
                }
                if (message.Contains("PRIVMSG"))
                {
                    // For "...PRIVMSG #chan :cat dance", this gives "chan :cat dance", and the
                    // next split gives "cat dance".
                    string work = message.Split(new[] { "PRIVMSG #" }, StringSplitOptions.None)[1];

                    // Only text before a second colon is kept, so "a:b" searches for "a".
                    work = work.Split(':')[1];

                    try
                    {
                        gif = GetGif(work);
                        // The picture box belongs to the window's thread, so loading and size changes
                        // go through Invoke.
                        f.pictureBox1.Invoke((Action)(() => f.pictureBox1.Load(gif.url)));
                    }
                    catch (Exception)
                    {
                        // A search without results or a failed request skips this message; chat
                        // goes on.
                        continue;
                    }
                    f.pictureBox1.Invoke((Action)(() => f.pictureBox1.Width = gif.width));
                    f.pictureBox1.Invoke((Action)(() => f.pictureBox1.Height = gif.height));
                    f.Invoke((Action)(() => f.Width = gif.width));
                    f.Invoke((Action)(() => f.Height = gif.height + 10));
                    // Returns after one GIF so the caller restarts its timer. Lines still waiting
                    // are read on the next call.
                    return true;
                }
            }
            // False means no GIF was shown in this call.
            return false;
        }
        private Gif GetGif(string word)
        {
            // limit=1 asks for one result. The chat text is escaped so spaces and symbols stay
            // inside q.
            WebRequest myWebRequest = HttpWebRequest.Create(
                    string.Format("{4}/v2/search?q={0}&key={1}&client_key=gifs%20for%20stream&limit=1&media_filter=gif&random={2}&contentfilter={3}&country=US&locale=en_US", Uri.EscapeDataString(word ?? ""), config.APIKey, config.random, filtering, config.tenorServer));
            WebResponse myWebResponse = myWebRequest.GetResponse();

            Stream streamResponse = myWebResponse.GetResponseStream();
            StreamReader sreader = new StreamReader(streamResponse);
            string responseFromServer = sreader.ReadToEnd();
            // Frees the connection for the next search.
            myWebResponse.Close();

            // Takes the path after the first "media.tenor.com" up to the next quote. With no
            // results there is no match, so index 1 throws, and ReadChat catches that.
            string gifURL = responseFromServer.Split(new[] { "media.tenor.com" }, StringSplitOptions.None)[1].Split('"')[0];
            string[] dimensions = responseFromServer.Split(new[] { "dims\": [" }, StringSplitOptions.None)[1].Split('\n');

            // The response must put each number on its own line: "\n  498,\n  280" splits into "",
            // "  498,", "  280", giving width 498 and height 280. A failed parse leaves 0.
            int.TryParse(dimensions[1].Replace(',', ' ').Trim(), out int width);
            int.TryParse(dimensions[2].Replace(',', ' ').Trim(), out int height);

            gifURL = config.mediaServer + gifURL;

            return new Gif(gifURL, height, width);
        }
    }
}
