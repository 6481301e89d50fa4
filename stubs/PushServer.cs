// Stand-in for the push server (a plain stand-in). It speaks the
// framed protocol of RalneLio.CE.Network.SocketClient: it reads "_pos_connect:{r_id, onlineToken}",
// answers "pos_connected:" for a token the node stand-in issued for that restaurant, else
// "disconnect:" with a failure result, and then sends each message it is given and reads the ack.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using RalneLio.CE.Network;

namespace RalneLio.CE.Stubs
{
    public class PushServer : IDisposable
    {
        readonly TcpListener listener;
        /// <summary>The node stand-in whose online tokens are accepted.</summary>
        public NodeServer Node;
        readonly List<SocketClient> clients = new List<SocketClient>();

        public int Port { get; private set; }
        /// <summary>127.0.0.1:port, as the login reply hands it on</summary>
        public string Host { get { return "127.0.0.1:" + Port; } }

        public PushServer(int port)
        {
            Port = port;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>Restaurants connected now.</summary>
        public int Connected { get { lock (clients) return clients.Count; } }

        void Listen()
        {
            while (true)
            {
                Socket socket;
                try { socket = listener.AcceptSocket(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(o => Accept(new SocketClient(socket)));
            }
        }

        void Accept(SocketClient client)
        {
            try
            {
                string title;
                var content = client.Receive(out title);
                long id;
                var connect = title == "_pos_connect" ? JObject.Parse(content) : null;
                if (connect != null && Node.OnlineTokens.TryGetValue((string)connect["onlineToken"] ?? string.Empty, out id) && id == (long)connect["r_id"])
                {
                    client.Send("pos_connected:");
                    lock (clients) clients.Add(client);
                    Console.WriteLine("[push] restaurant " + id + " connected");
                }
                else
                {
                    client.Send("disconnect:" + JsonManager.GetFail(RCode.Onlie_Authorize, "在线授权无效"));
                    client.Close();
                    Console.WriteLine("[push] refused " + title + ":" + content);
                }
            }
            catch (Exception e)
            {
                client.Close();
                Console.WriteLine("[push] " + e.Message);
            }
        }

        /// <summary>Sends "title:content" to every connected restaurant and reads each ack; returns how many acked.</summary>
        public int Send(string title, string content)
        {
            SocketClient[] targets;
            lock (clients) targets = clients.ToArray();
            int acked = 0;
            foreach (var client in targets)
            {
                try
                {
                    client.Send(title + ":" + content);
                    client.ReceiveAck();
                    acked++;
                }
                catch
                {
                    lock (clients) clients.Remove(client);
                    client.Close();
                }
            }
            return acked;
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (var client in clients) client.Close();
                clients.Clear();
            }
        }
    }
}
