// Stand-in for the app's server: the HTTP side (listener loop, query and form parsing, replies).
// The client reaches it as an HTTP proxy, so request lines carry absolute URIs of foreign hosts;
// requests are answered by path whatever the host.

using System.Net;
using System.Text;

public partial class SoundServer
{
    private HttpListener _listener;

    // One answer to a request.
    private class Reply
    {
        public int Status = 200;
        public byte[] Body = new byte[0];
        public string Type = "text/plain";
        public string Outcome;
        public string Location;
    }

    // Query and form fields together, plus the binary parts of a multipart form.
    private class Request
    {
        public string Path;
        public string Host;
        public string RawQuery;
        public Dictionary<string, string> Args = new Dictionary<string, string>();
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        public string Arg(string name)
        {
            string v;
            return Args.TryGetValue(name, out v) ? v : null;
        }
    }

    public void Start(int port)
    {
        _listener = new HttpListener();
        _listener.Prefixes.Add("http://*:" + port + "/");
        _listener.Start();
        Task.Run(Loop);
    }

    public void Stop()
    {
        if (_listener == null)
            return;
        _listener.Stop();
        _listener.Close();
        _listener = null;
    }

    private async Task Loop()
    {
        var listener = _listener;
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                break;  // stopped
            }
            _ = Task.Run(() => Handle(ctx));
        }
    }

    private void Handle(HttpListenerContext ctx)
    {
        var http = ctx.Request;
        Reply r;
        try
        {
            var req = new Request();
            req.Path = http.Url.AbsolutePath.Trim('/');
            req.Host = http.Headers["Host"] ?? http.Url.Authority;
            req.RawQuery = http.Url.Query.TrimStart('?');
            ParseUrlEncoded(req.RawQuery, req.Args);
            ReadForm(http, req);
            lock (_lock)
                r = Answer(req);
        }
        catch (Exception e)
        {
            r = new Reply { Status = 500, Body = Encoding.ASCII.GetBytes("ERROR " + e.Message), Outcome = "ERROR " + e.Message };
        }
        Console.WriteLine(http.HttpMethod + " " + http.Url.PathAndQuery + " -> " + r.Status + " " + r.Outcome);
        var resp = ctx.Response;
        try
        {
            if (r.Location != null)
                resp.Redirect(r.Location);
            else
                resp.StatusCode = r.Status;
            resp.ContentType = r.Type;
            resp.ContentLength64 = r.Body.Length;
            resp.OutputStream.Write(r.Body, 0, r.Body.Length);
            resp.Close();
        }
        catch (Exception)
        {
            resp.Abort();  // client went away
        }
    }

    private static void ParseUrlEncoded(string text, Dictionary<string, string> into)
    {
        foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            string value = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            into.TryAdd(key, value);  // the query wins over the form
        }
    }

    private static void ReadForm(HttpListenerRequest http, Request req)
    {
        if (!http.HasEntityBody)
            return;
        var ms = new MemoryStream();
        http.InputStream.CopyTo(ms);
        byte[] body = ms.ToArray();
        string type = http.ContentType ?? "";
        if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
        {
            string boundary = HeaderParam(type, "boundary");
            if (boundary != null)
                ParseMultipart(body, boundary, req);
        }
        else
            ParseUrlEncoded(Encoding.UTF8.GetString(body), req.Args);
    }

    // Value of key=value (quoted or not) among the ';'-separated parts of a header.
    private static string HeaderParam(string header, string key)
    {
        foreach (var part in header.Split(';'))
        {
            string p = part.Trim();
            if (p.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                return p.Substring(key.Length + 1).Trim('"');
        }
        return null;
    }

    // Parts with a filename go to Files, the others to Args.
    private static void ParseMultipart(byte[] body, string boundary, Request req)
    {
        byte[] delim = Encoding.ASCII.GetBytes("--" + boundary);
        byte[] headEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
        int pos = IndexOf(body, delim, 0);
        while (pos >= 0)
        {
            int start = pos + delim.Length;
            int next = IndexOf(body, delim, start);
            if (next < 0)
                break;  // closing delimiter reached
            int head = IndexOf(body, headEnd, start);
            if (head >= 0 && head < next)
            {
                string headers = Encoding.UTF8.GetString(body, start, head - start);
                int dataStart = head + headEnd.Length;
                int dataEnd = next;
                if (dataEnd - 2 >= dataStart && body[dataEnd - 2] == '\r' && body[dataEnd - 1] == '\n')
                    dataEnd -= 2;
                string name = null, filename = null;
                foreach (var line in headers.Split("\r\n"))
                {
                    if (!line.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase))
                        continue;
                    name = HeaderParam(line, "name");
                    filename = HeaderParam(line, "filename");
                }
                byte[] data = body.AsSpan(dataStart, dataEnd - dataStart).ToArray();
                if (name != null && filename != null)
                    req.Files[name] = data;
                else if (name != null)
                    req.Args.TryAdd(name, Encoding.UTF8.GetString(data));
            }
            pos = next;
        }
    }

    private static int IndexOf(byte[] data, byte[] what, int from)
    {
        int i = data.AsSpan(from).IndexOf(what);
        return i < 0 ? -1 : from + i;
    }
}
