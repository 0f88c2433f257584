// Stand-in for the quote sites (Borsa Italiana, EuroTLX), which this machine cannot reach: an
// HTTP proxy on 127.0.0.1 that answers "GET http://HOST/PATH" with the file PAGES/HOST/PATH, and
// 404 where there is none. StockQuote reaches it through http_proxy (WebClient's default proxy).
// Usage: QuoteSite.exe PAGES PORT
namespace QuoteSite
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    public class QuoteSite
    {
        private readonly string pages;
        private readonly TcpListener listener;

        public QuoteSite(string pages, int port)
        {
            this.pages = pages;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        /// <summary>The port listened on (the one asked for, or the one given for port 0).</summary>
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        private void serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }

                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }

                    byte[] body = new byte[0];
                    string status = "404 Not Found";
                    Uri url;
                    if (requestLine.Length > 1 && Uri.TryCreate(requestLine[1], UriKind.Absolute, out url))
                    {
                        string file = Path.Combine(pages, url.Host, Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/'));
                        if (File.Exists(file))
                        {
                            body = File.ReadAllBytes(file);
                            status = "200 OK";
                        }
                    }

                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/html; charset=utf-8\r\n"
                                                          + "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
        }

        public static void Main(string[] args)
        {
            QuoteSite site = new QuoteSite(args[0], int.Parse(args[1]));
            Console.WriteLine("QuoteSite on 127.0.0.1:" + site.Port + ", pages in " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
