// Stand-in for the game's web servers (resource check, server list, downloads and the SOAP web
// service), not the game's own: serves a folder on 127.0.0.1 at the port it is given. GET answers
// the file at the URL's path (the query is ignored); POST answers a SOAP envelope whose return
// element holds that file's text. A missing file is 404.
// Run: dotnet run --project stubs/GameServer -- <folder> <port>
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class GameServer : IDisposable
{
    private readonly HttpListener m_listener = new HttpListener();
    private readonly string m_root;

    public GameServer(string root, int port)
    {
        m_root = root;
        m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        m_listener.Start();
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (m_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await m_listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        using (HttpListenerResponse response = context.Response)
        {
            string file = Path.Combine(m_root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            byte[] body = File.ReadAllBytes(file);
            if (context.Request.HttpMethod == "POST")
            {
                response.ContentType = "text/xml; charset=utf-8";
                body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                    + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><ns:response xmlns:ns=\"urn:stand-in\">"
                    + "<return>" + SecurityElement.Escape(File.ReadAllText(file)) + "</return>"
                    + "</ns:response></soap:Body></soap:Envelope>");
            }
            response.OutputStream.Write(body, 0, body.Length);
        }
    }

    public void Dispose()
    {
        m_listener.Close();
    }

    public static void Main(string[] args)
    {
        using (new GameServer(args[0], int.Parse(args[1])))
        {
            Console.WriteLine("Serving " + args[0] + " on 127.0.0.1:" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
