// Stand-in for the Unity engine: WWW and WWWForm, real HTTP through HttpClient and the http_proxy setting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
  public enum ThreadPriority { Low, BelowNormal, Normal, High }

  public class WWW : IDisposable
  {
    // One client per proxy value ("" = no proxy); the proxy is read again at each request.
    static readonly Dictionary<string, HttpClient> _clients = new Dictionary<string, HttpClient>();
    readonly System.Threading.CancellationTokenSource _cancel = new System.Threading.CancellationTokenSource();
    byte[] _bytes = new byte[0];
    string _error, _text;
    volatile bool _done;
    // As in Unity, a request is never done in the frame that started it.
    readonly int _frame = Time.frameCount;

    public ThreadPriority threadPriority { get; set; }

    public WWW(string url) : this(url, null, null) {}
    public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data, form == null ? null : form.headers) {}
    public WWW(string url, byte[] postData, Dictionary<string, string> headers) { _ = Send(url, postData, headers); }

    public bool isDone { get { return _done && Time.frameCount > _frame; } }
    public string error { get { return isDone ? _error : null; } }
    /// <summary>
    /// Jumps from 0 to 1 when the request completes; Unity's progress rises as the download goes
    /// on.
    /// </summary>
    public float progress { get { return isDone ? 1f : 0f; } }
    public byte[] bytes { get { return isDone ? _bytes : new byte[0]; } }
    public string text { get { return !isDone ? "" : _text ?? (_text = Encoding.UTF8.GetString(_bytes)); } }

    public void Dispose() { _cancel.Cancel(); }

    /// <summary>
    /// Uri.EscapeDataString writes a space as %20, whereas Unity's EscapeURL writes it as a plus
    /// sign.
    /// </summary>
    public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

    static HttpClient Client()
    {
      string proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY") ?? "";
      lock (_clients)
      {
        HttpClient client;
        if (!_clients.TryGetValue(proxy, out client))
        {
          var handler = new HttpClientHandler { AllowAutoRedirect = true, UseProxy = proxy != "" };
          if (proxy != "") handler.Proxy = new WebProxy(proxy);
          client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
          _clients[proxy] = client;
        }
        return client;
      }
    }

    async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
    {
      try
      {
        var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
        if (postData != null) request.Content = new ByteArrayContent(postData);
        if (headers != null)
          foreach (var h in headers)
            if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
              request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
        using (var response = await Client().SendAsync(request, _cancel.Token))
        {
          _bytes = await response.Content.ReadAsByteArrayAsync(_cancel.Token);
          if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
        }
      }
      catch (Exception e)
      {
        _error = e.Message;
      }
      _done = true;
    }
  }

  public class WWWForm
  {
    readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
    readonly List<Tuple<string, byte[], string, string>> _files = new List<Tuple<string, byte[], string, string>>();
    readonly string _boundary = "form-" + Guid.NewGuid().ToString("N");

    public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(CultureInfo.InvariantCulture)); }
    public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
    {
      _files.Add(Tuple.Create(fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
    }

    public Dictionary<string, string> headers
    {
      get
      {
        string type = _files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=" + _boundary;
        return new Dictionary<string, string> { { "Content-Type", type } };
      }
    }

    // The encoded body: url-encoded with only text fields, multipart with binary data; empty for an empty form.
    public byte[] data
    {
      get
      {
        if (_files.Count == 0)
        {
          var parts = new List<string>();
          foreach (var f in _fields) parts.Add(Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""));
          return Encoding.UTF8.GetBytes(string.Join("&", parts));
        }
        var body = new MemoryStream();
        Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
        foreach (var f in _fields)
          write("--" + _boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
        foreach (var f in _files)
        {
          write("--" + _boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3
            + "\"\r\nContent-Type: " + f.Item4 + "\r\n\r\n");
          body.Write(f.Item2, 0, f.Item2.Length);
          write("\r\n");
        }
        write("--" + _boundary + "--\r\n");
        return body.ToArray();
      }
    }
  }
}
