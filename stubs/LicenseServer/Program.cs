// Stand-in for the licence server, which is not part of this program and cannot be had here. It
// listens on loopback and refuses every request: it never grants, checks true or registers a
// licence. Start: LicenseServer <port>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace LicenseServer
{
    public class RefusingLicenseServer : IDisposable
    {
        public const string Answer = "protocol=1\nstatus=refused\nmessage=The licence server refused the request.\n";

        private readonly HttpListener Listener = new HttpListener();
        private readonly Thread Thread;

        public RefusingLicenseServer(int port)
        {
            Listener.Prefixes.Add("http://localhost:" + port + "/");
            Listener.Start();
            Thread = new Thread(Serve) { IsBackground = true };
            Thread.Start();
        }

        private void Serve()
        {
            while (Listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = Listener.GetContext();
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        reader.ReadToEnd();
                    }
                    byte[] body = Encoding.UTF8.GetBytes(Answer);
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch
                {
                    // Stopped, or the client went away.
                }
            }
        }

        public void Dispose()
        {
            Listener.Stop();
            Listener.Close();
            Thread.Join(5000);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: LicenseServer <port>");
                return 1;
            }
            using (new RefusingLicenseServer(port))
            {
                Console.WriteLine("Refusing licence requests on http://localhost:" + port + "/ (Enter stops)");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
