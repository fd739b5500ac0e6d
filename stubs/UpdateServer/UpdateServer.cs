// Stand-in for the program's update server, which can't be had here: an HttpListener program on the
// address of App.config key 220, serving the folder named on its command line. Every field and header is
// named through Strings.eju, as UpdateChecker names them. The folder holds:
//   history.txt   the version history, as it is sent
//   guids.txt     the GUID list, one GUID a line
//   updates.xml   the update list; size, sha1 and date of each entry are computed from files/<name>
//   files/        the files that the update list names
//   *.<eju(150)>  the zip package, *.<eju(152)> the installer package
//   reports.txt   the error reports received, one a line
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

public class UpdateServer
{
    private readonly string mFolder;
    private readonly HttpListener mListener = new HttpListener();

    public UpdateServer(string folder)
    {
        mFolder = Path.GetFullPath(folder);
        mListener.Prefixes.Add(Strings.eju(220));
    }

    public static void Main(string[] args)
    {
        new UpdateServer(args[0]).Start();
        Console.WriteLine("Serving " + args[0] + " on " + Strings.eju(220));
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        mListener.Start();
        new Thread(serve) { IsBackground = true }.Start();
    }

    private void serve()
    {
        while (true)
        {
            HttpListenerContext context = mListener.GetContext();
            try
            {
                handle(context.Request, context.Response);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }
    }

    private void handle(HttpListenerRequest request, HttpListenerResponse response)
    {
        string path = request.Url.AbsolutePath.TrimStart('/');
        NameValueCollection form = new NameValueCollection();
        using (StreamReader reader = new StreamReader(request.InputStream))
        {
            foreach (string field in reader.ReadToEnd().Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = (field + "=").Split('=');
                form.Add(decode(parts[0]), decode(parts[1]));
            }
        }
        if (path == Strings.eju(223) && form["cs"] == "1")
        {
            string[] guids = File.ReadAllLines(inFolder("guids.txt"));
            sendText(response, Strings.eju(155) + "\n" + string.Join("\n", guids));
        }
        else if (path == Strings.eju(223))
        {
            sendText(response, File.ReadAllText(inFolder("history.txt")));
        }
        else if (path == Strings.eju(224))
        {
            sendText(response, updateList().ToString());
        }
        else if (path == Strings.eju(225))
        {
            string name = form[Strings.eju(125)];
            string file = inFolder("files", name);
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            response.Headers.Add(Strings.eju(125), name);
            send(response, File.ReadAllBytes(file));
        }
        else if (path == Strings.eju(226))
        {
            File.AppendAllText(inFolder("reports.txt"), form[Strings.eju(208)] + "\n");
            sendText(response, "received");
        }
        else if (path == string.Format(Strings.eju(188), "", Strings.eju(23)))
        {
            sendPackage(response, Strings.eju(150));
        }
        else if (path == string.Format(Strings.eju(188), "", Strings.eju(187)))
        {
            sendPackage(response, Strings.eju(152));
        }
        else
        {
            response.StatusCode = 404;
        }
    }

    private XElement updateList()
    {
        XElement root = XElement.Load(inFolder("updates.xml"));
        foreach (XElement entry in root.Elements())
        {
            FileInfo file = new FileInfo(inFolder("files", (string)entry.Attribute("name")));
            if (file.Exists)
            {
                byte[] data = File.ReadAllBytes(file.FullName);
                using (SHA1 sha1 = SHA1.Create())
                {
                    entry.SetAttributeValue("sha1", BitConverter.ToString(sha1.ComputeHash(data)).Replace("-", ""));
                }
                entry.SetAttributeValue("size", data.Length);
                entry.SetAttributeValue("date", XmlConvert.ToString(file.LastWriteTimeUtc, XmlDateTimeSerializationMode.Utc));
            }
        }
        return root;
    }

    private void sendPackage(HttpListenerResponse response, string suffix)
    {
        string package = Directory.GetFiles(mFolder).FirstOrDefault(file => file.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
        if (package == null)
        {
            response.StatusCode = 404;
            return;
        }
        response.Headers.Add(Strings.eju(143), "attachment; filename=" + Path.GetFileName(package));
        send(response, File.ReadAllBytes(package));
    }

    // Form fields arrive url-encoded. (System.Web's decoder is not used: under Mono it replaces the
    // process's configuration, which the tests, running this server in their own process, read.)
    private static string decode(string text)
    {
        return Uri.UnescapeDataString(text.Replace('+', ' '));
    }

    private static void sendText(HttpListenerResponse response, string text)
    {
        response.Headers.Add(Strings.eju(213), Strings.eju(214) + "; charset=utf-8");
        send(response, Encoding.UTF8.GetBytes(text));
    }

    private static void send(HttpListenerResponse response, byte[] data)
    {
        response.ContentLength64 = data.Length;
        response.OutputStream.Write(data, 0, data.Length);
    }

    private string inFolder(params string[] parts)
    {
        return Path.Combine(new[] { mFolder }.Concat(parts).ToArray());
    }
}
