// Stand-in for Twitch's chat server: IRC over TCP on localhost port 6667, with only the commands
// NICK, JOIN, CAP REQ :twitch.tv/tags, PRIVMSG, and PING and PONG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    public class Chat
    {
        private class Client
        {
            public string nick;
            public string channel;
            public bool tags;
            public StreamWriter writer;
        }

        private readonly List<Client> clients = new List<Client>();

        public void Start()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 6667);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient tcp = listener.AcceptTcpClient();
                    new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Reads one client's lines until it drops; the program sends blank lines and trailing spaces.
        /// </summary>
        private void Serve(TcpClient tcp)
        {
            Client me = new Client { writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true } };
            lock (clients)
            {
                clients.Add(me);
            }
            try
            {
                StreamReader reader = new StreamReader(tcp.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.TrimEnd();
                    if (line.StartsWith("NICK "))
                    {
                        me.nick = line.Substring(5);
                    }
                    else if (line.StartsWith("JOIN #"))
                    {
                        me.channel = line.Substring(5);
                        Relay(me, "JOIN " + me.channel);
                    }
                    else if (line == "CAP REQ :twitch.tv/tags")
                    {
                        me.tags = true;
                    }
                    else if (line.StartsWith("PRIVMSG #") && line.Contains(" :"))
                    {
                        Relay(me, line);
                    }
                    else if (line.StartsWith("PONG "))
                    {
                        Console.WriteLine(me.channel + " " + line);
                    }
                }
            }
            catch (IOException)
            {
            }
            lock (clients)
            {
                clients.Remove(me);
            }
        }

        /// <summary>
        /// Sends Twitch's keep-alive ping to every client in the channel; it prints their answers.
        /// </summary>
        public void Ping(string channel)
        {
            lock (clients)
            {
                foreach (Client to in clients.FindAll(c => c.channel == channel))
                {
                    to.writer.WriteLine("PING :tmi.twitch.tv");
                }
            }
        }

        /// <summary>
        /// Sends a JOIN to every client in its channel, and a PRIVMSG to every other one there, led by
        /// a tag block for those that asked for tags.
        /// </summary>
        private void Relay(Client from, string command)
        {
            string channel = command.Split(' ')[1];
            bool message = command.StartsWith("PRIVMSG");
            string line = ":" + from.nick + "!" + from.nick + "@" + from.nick + ".tmi.twitch.tv " + command;
            Console.WriteLine(line);
            lock (clients)
            {
                foreach (Client to in clients)
                {
                    if (to.channel != channel || (to == from && message))
                    {
                        continue;
                    }
                    try
                    {
                        to.writer.WriteLine((message && to.tags ? "@display-name=" + from.nick + ";user-type= " : "") + line);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }
    }
}
