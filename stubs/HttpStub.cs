// Base of the HTTP stand-ins: a small HttpListener on 127.0.0.1 that reads the POSTed form
// fields and hands them to the stand-in, which computes the JSON answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace RalneLio.CE.Stubs
{
    public abstract class HttpStub : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public int Port { get; private set; }
        /// <summary>http://127.0.0.1:port</summary>
        public string Host { get { return "http://127.0.0.1:" + Port; } }

        protected HttpStub(int port)
        {
            Port = port;
            listener.Prefixes.Add(Host + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(o => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var form = new Dictionary<string, string>();
                foreach (var pair in body.Split('&'))
                {
                    int i = pair.IndexOf('=');
                    if (i > 0) form[pair.Substring(0, i)] = WebUtility.UrlDecode(pair.Substring(i + 1));
                }
                Answer(context.Request.Url.AbsolutePath, form, context.Response);
            }
            catch (Exception e)
            {
                Console.WriteLine("[" + GetType().Name + "] " + e.Message);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }

        /// <summary>Writes the answer for one request.</summary>
        protected abstract void Answer(string path, Dictionary<string, string> form, HttpListenerResponse response);

        protected static void Write(HttpListenerResponse response, string json)
        {
            var data = Encoding.UTF8.GetBytes(json);
            response.ContentType = "application/json; charset=utf-8";
            response.OutputStream.Write(data, 0, data.Length);
        }

        protected static void NotFound(HttpListenerResponse response)
        {
            response.StatusCode = 404;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
