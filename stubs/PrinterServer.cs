// Stand-in for an ESC/POS network printer (a plain stand-in), over TCP. It answers the
// status query 16,4,4 with 18 (ready) and prints on its console each slip it receives, up to the
// cut command 29,86,66,0. With Answering off it keeps accepting connections but drops what it
// gets and answers nothing, as a printer that stopped answering.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RalneLio.CE.Stubs
{
    public class PrinterServer : IDisposable
    {
        static readonly byte[] StateQuery = { 16, 4, 4 };
        static readonly byte[] Cut = { 29, 86, 66, 0 };
        const byte Ready = 18;

        readonly TcpListener listener;

        public int Port { get; private set; }
        /// <summary>127.0.0.1:port, the form of Setting.Printer</summary>
        public string Host { get { return "127.0.0.1:" + Port; } }
        /// <summary>Whether the printer answers; off, it drops everything it receives.</summary>
        public volatile bool Answering = true;
        /// <summary>Every printed slip, decoded as the program encodes it (Encoding.Default).</summary>
        public readonly BlockingCollection<string> Slips = new BlockingCollection<string>();

        public PrinterServer(int port)
        {
            Port = port;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        void Listen()
        {
            while (true)
            {
                Socket socket;
                try { socket = listener.AcceptSocket(); }
                catch { return; }
                new Thread(() => Serve(socket)) { IsBackground = true }.Start();
            }
        }

        static bool EndsWith(List<byte> data, byte[] end)
        {
            if (data.Count < end.Length) return false;
            for (int i = 0; i < end.Length; i++)
                if (data[data.Count - end.Length + i] != end[i]) return false;
            return true;
        }

        void Serve(Socket socket)
        {
            var slip = new List<byte>();
            var buffer = new byte[4096];
            try
            {
                int read;
                while ((read = socket.Receive(buffer)) > 0)
                {
                    if (!Answering) { slip.Clear(); continue; }
                    for (int i = 0; i < read; i++)
                    {
                        slip.Add(buffer[i]);
                        if (EndsWith(slip, StateQuery))
                        {
                            slip.RemoveRange(slip.Count - StateQuery.Length, StateQuery.Length);
                            socket.Send(new[] { Ready });
                        }
                        else if (EndsWith(slip, Cut))
                        {
                            slip.RemoveRange(slip.Count - Cut.Length, Cut.Length);
                            var text = Encoding.Default.GetString(slip.ToArray());
                            slip.Clear();
                            Console.WriteLine("[printer] ----- slip -----\r\n" + text + "\r\n[printer] ----- cut -----");
                            Slips.Add(text);
                        }
                    }
                }
            }
            catch { }
            finally { socket.Close(); }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
