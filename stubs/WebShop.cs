// Stand-in for the web shop's ErpLink service: an HttpListener on the loopback URL it is given.
// POST SaveCustomerNumber (form key, number) appends "key=number" to customers.txt in its folder; a POST to
// any other path is an upload handler: the body is saved as HANDLER/FILENAME in its folder (?fileName=..).
// Run: dotnet run --project stubs -- [URL, default http://localhost:8080/] [FOLDER, default webshop]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace WebShop
{
    public class ErpLinkService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _basePath;
        private readonly string _folder;

        public ErpLinkService(string url, string folder)
        {
            _basePath = new Uri(url).AbsolutePath;
            _folder = folder;
            Directory.CreateDirectory(folder);
            _listener.Prefixes.Add(url);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://localhost:8080/";
            using (new ErpLinkService(url, args.Length > 1 ? args[1] : "webshop"))
            {
                Console.WriteLine("Web shop stand-in listening on {0}; Ctrl+C stops it", url);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var handler = request.Url.AbsolutePath.Substring(_basePath.Length);
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            try
            {
                if (handler == "SaveCustomerNumber")
                {
                    var form = HttpUtility.ParseQueryString(body);
                    File.AppendAllText(Path.Combine(_folder, "customers.txt"), form["key"] + "=" + form["number"] + Environment.NewLine);
                }
                else
                {
                    Directory.CreateDirectory(Path.Combine(_folder, handler));
                    File.WriteAllText(Path.Combine(_folder, handler, request.QueryString["fileName"]), body);
                }

                context.Response.StatusCode = 200;
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                var message = Encoding.UTF8.GetBytes(e.Message);
                context.Response.OutputStream.Write(message, 0, message.Length);
            }

            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.PathAndQuery, context.Response.StatusCode);
            context.Response.Close();
        }
    }
}
