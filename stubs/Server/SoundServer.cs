// Stand-in for the app's server: the rules (tokens, sounds, ratings, reports, bans, shares, short links),
// with all data in memory behind one lock. Host it in-process with new SoundServer(options).Start(port).

using System.Diagnostics;
using System.Text;

public partial class SoundServer
{
    private class Sound
    {
        public string Id, Owner, Pool, Parent;
        public byte[] Wav;
        public Dictionary<string, int> Ratings = new Dictionary<string, int>();
        public HashSet<string> Reporters = new HashSet<string>();
    }

    private class Device
    {
        public int Listen, Record;
        public double ListenLast, RecordLast;  // time of the last gain, seconds
        public HashSet<string> Heard = new HashSet<string>();
        public string LastHeard;
    }

    private readonly SoundServerOptions _options;
    private readonly object _lock = new object();
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private readonly Random _random = new Random();
    private readonly List<Sound> _sounds = new List<Sound>();
    private readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();
    private readonly Dictionary<string, string> _shortLinks = new Dictionary<string, string>();
    private double _now;

    // Set by tests: that many uploads find the database busy and get an empty answer.
    public int BusyUploads;

    public SoundServer(SoundServerOptions options)
    {
        _options = options ?? new SoundServerOptions();
    }

    private Reply Answer(Request req)
    {
        _now = _clock.Elapsed.TotalSeconds;
        switch (req.Path)
        {
            case "check": return Text("reachable");
            case "appstart": return AppStart(req);
            case "next":
            case "voxx":
            case "randomreply":
            case "newest": return Listen(req);
            case "upload": return Upload(req);
            case "ban": return Ban(req);
            case "rate": return Rate(req);
            case "report": return Report(req);
            case "share": return Share(req);
            case "last": return Last(req);
            case "reevaluate": return Reevaluate(req);
            case "api-create.php": return Shorten(req);
        }
        if (req.Path.StartsWith("sound/"))
        {
            var s = Find(req.Path.Substring(6));
            if (s != null)
                return new Reply { Body = s.Wav, Type = "audio/wav", Outcome = "sound " + s.Id };
        }
        string target;
        if (_shortLinks.TryGetValue(req.Path, out target))
            return new Reply { Status = 302, Location = target, Outcome = "redirect " + target };
        return new Reply { Status = 404, Body = Encoding.ASCII.GetBytes("not found"), Outcome = "not found" };
    }

    private static Reply Text(string text)
    {
        return new Reply { Body = Encoding.UTF8.GetBytes(text), Outcome = text };
    }

    private static Reply Bytes(MemoryStream ms, string outcome)
    {
        return new Reply { Body = ms.ToArray(), Type = "application/octet-stream", Outcome = outcome };
    }

    private Sound Find(string id)
    {
        return id == null ? null : _sounds.Find(s => s.Id == id);
    }

    private static string Link(Request req, Sound s)
    {
        return "http://" + req.Host + "/sound/" + s.Id;
    }

    // The device of uid (created at the maxima when new) with its tokens brought up to now; null without uid.
    private Device Dev(string uid)
    {
        if (string.IsNullOrEmpty(uid))
            return null;
        Device d;
        if (!_devices.TryGetValue(uid, out d))
        {
            d = new Device { Listen = _options.ListenMax, Record = _options.RecordMax, ListenLast = _now, RecordLast = _now };
            _devices[uid] = d;
        }
        Gain(ref d.Listen, ref d.ListenLast, _options.ListenInterval, _options.ListenGain, _options.ListenMax);
        Gain(ref d.Record, ref d.RecordLast, _options.RecordInterval, _options.RecordGain, _options.RecordMax);
        return d;
    }

    private void Gain(ref int count, ref double last, int interval, int gain, int max)
    {
        long n = (long)Math.Floor((_now - last) / interval);
        count = (int)Math.Min(max, count + n * gain);
        last += n * interval;
    }

    // Int16 listen count, Int16 record count, Int32 listen timer, Int32 record timer (little-endian).
    private void WriteTokens(BinaryWriter w, Device d)
    {
        w.Write((short)d.Listen);
        w.Write((short)d.Record);
        w.Write((int)(_now - d.ListenLast));
        w.Write((int)(_now - d.RecordLast));
    }

    private bool IsBanned(string uid)
    {
        var reporters = new HashSet<string>();
        foreach (var s in _sounds)
            if (s.Owner == uid)
                reporters.UnionWith(s.Reporters);
        return reporters.Count >= _options.BanAfter;
    }

    // The two reevaluate bytes: owner has a sound d has not heard; voxxId has a reply d has not heard.
    private string Flags(Device d, string owner, string voxxId)
    {
        bool newest = _sounds.Exists(s => s.Owner == owner && !d.Heard.Contains(s.Id));
        bool reply = _sounds.Exists(s => s.Parent == voxxId && !d.Heard.Contains(s.Id));
        return (newest ? "1" : "0") + (reply ? "1" : "0");
    }

    private Sound PreferUnheard(Device d, List<Sound> candidates)
    {
        var unheard = candidates.FindAll(s => !d.Heard.Contains(s.Id));
        var from = unheard.Count > 0 ? unheard : candidates;
        return from.Count == 0 ? null : from[_random.Next(from.Count)];
    }

    private Reply AppStart(Request req)
    {
        string uid = req.Arg("uid");
        var d = Dev(uid);
        if (d == null)
            return Text("init failed");
        var o = _options;
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        foreach (int v in new[] { o.MaxFavorites, o.ListenInterval, o.RecordInterval, o.ListenGain, o.RecordGain, o.ListenMax, o.RecordMax, d.Listen, d.Record })
            w.Write((short)v);
        w.Write((int)(_now - d.ListenLast));
        w.Write((int)(_now - d.RecordLast));
        bool banned = IsBanned(uid);
        w.Write((byte)(banned ? 1 : 0));
        return Bytes(ms, "init listen " + d.Listen + " record " + d.Record + (banned ? " banned" : ""));
    }

    // next, voxx, randomreply, newest.
    private Reply Listen(Request req)
    {
        string uid = req.Arg("uid");
        var d = Dev(uid);
        if (d == null)
            return Text("ERROR missing uid");
        if (d.Listen <= 0)
            return OutOfTokens(d, "55");
        string voxxId = req.Arg("voxx_id");
        Sound s;
        switch (req.Path)
        {
            case "next":
                string pool = req.Arg("pool");
                s = PreferUnheard(d, _sounds.FindAll(x => x.Pool == pool));
                break;
            case "voxx":
                s = Find(voxxId);
                break;
            case "randomreply":
                s = PreferUnheard(d, _sounds.FindAll(x => x.Parent != null && x.Parent == voxxId));
                break;
            default:
                string owner = req.Arg("voxx_uid");
                s = _sounds.FindLast(x => x.Owner == owner);
                break;
        }
        if (s == null)
            return Text("no sound");
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        d.Listen--;
        d.Heard.Add(s.Id);
        d.LastHeard = s.Id;
        string flags = req.Path == "next" ? "55" : Flags(d, s.Owner, s.Id);
        int rating;
        s.Ratings.TryGetValue(uid, out rating);
        WriteTokens(w, d);
        w.Write(Encoding.ASCII.GetBytes(flags));
        WriteShort(w, s.Id);
        WriteShort(w, s.Owner);
        w.Write((byte)('0' + rating));
        w.Write(s.Wav);
        return Bytes(ms, "sound " + s.Id + " flags " + flags + " listen " + d.Listen);
    }

    // The reply when a token is missing: token block, the flags given, then "Out of tokens".
    private Reply OutOfTokens(Device d, string flags)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        WriteTokens(w, d);
        w.Write(Encoding.ASCII.GetBytes(flags + "Out of tokens"));
        return Bytes(ms, "Out of tokens");
    }

    // One length byte, then the ASCII text.
    private static void WriteShort(BinaryWriter w, string text)
    {
        byte[] b = Encoding.ASCII.GetBytes(text);
        w.Write((byte)b.Length);
        w.Write(b);
    }

    private Reply Upload(Request req)
    {
        if (BusyUploads > 0)
        {
            BusyUploads--;
            return Text("");
        }
        string uid = req.Arg("uid");
        var d = Dev(uid);
        if (d == null)
            return Text("ERROR missing uid");
        byte[] wav;
        if (!req.Files.TryGetValue("file", out wav))
            return Text("ERROR no file");
        if (d.Record <= 0)
            return OutOfTokens(d, "");
        d.Record--;
        var s = new Sound { Id = (_sounds.Count + 1).ToString(), Owner = uid, Pool = req.Arg("pool"), Wav = wav };
        if (req.Arg("reply") == "1")
            s.Parent = req.Arg("parentvoxxid");
        _sounds.Add(s);
        d.Heard.Add(s.Id);  // one's own sound counts as heard
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        WriteTokens(w, d);
        w.Write(Encoding.ASCII.GetBytes(Link(req, s)));
        return Bytes(ms, "stored sound " + s.Id + (s.Parent != null ? " reply to " + s.Parent : "") + " record " + d.Record);
    }

    private Reply Ban(Request req)
    {
        string uid = req.Arg("uid");
        if (uid == null || !_devices.ContainsKey(uid))
            return Text("unknown user");
        return Text(IsBanned(uid) ? "True" : "False");
    }

    private Reply Rate(Request req)
    {
        string uid = req.Arg("uid");
        if (Dev(uid) == null)
            return Text("ERROR missing uid");
        var s = Find(req.Arg("voxx_id"));
        if (s == null)
            return Text("ERROR unknown sound");
        int rating;
        if (!int.TryParse(req.Arg("rating"), out rating) || rating < 1 || rating > 5)
            return Text("ERROR rating out of range");
        s.Ratings[uid] = rating;
        return Text("OK");
    }

    private Reply Report(Request req)
    {
        string uid = req.Arg("uid");
        if (Dev(uid) == null)
            return Text("ERROR missing uid");
        var s = Find(req.Arg("voxx_id"));
        if (s == null)
            return Text("ERROR unknown sound");
        s.Reporters.Add(uid);
        return Text("OK");
    }

    private Reply Share(Request req)
    {
        string uid = req.Arg("uid");
        var d = Dev(uid);
        if (d == null)
            return Text("ERROR missing uid");
        string network = req.Arg("network");
        if (network != "FACEBOOK" && network != "TWITTER")
            return Text("ERROR unknown network");
        if (network == "FACEBOOK" && string.IsNullOrEmpty(req.Arg("token")))
            return Text("ERROR missing token");
        var s = req.Arg("new") == "1" ? _sounds.FindLast(x => x.Owner == uid) : Find(d.LastHeard);
        if (s == null)
            return Text("ERROR no sound to share");
        string link = Link(req, s);
        if (network == "FACEBOOK")
            Console.WriteLine("FACEBOOK post for " + uid + ": " + link);
        return Text(link);
    }

    private Reply Last(Request req)
    {
        var d = Dev(req.Arg("uid"));
        var s = d == null ? null : Find(d.LastHeard);
        return Text(s == null ? "sound does not exist" : Link(req, s));
    }

    private Reply Reevaluate(Request req)
    {
        var d = Dev(req.Arg("uid"));
        if (d == null)
            return Text("ERROR missing uid");
        byte[] file;
        string list = req.Files.TryGetValue("file", out file) ? Encoding.ASCII.GetString(file) : "";
        var sb = new StringBuilder();
        foreach (var entry in list.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            int comma = entry.LastIndexOf(',');
            sb.Append(comma < 0 ? "00" : Flags(d, entry.Substring(0, comma), entry.Substring(comma + 1)));
        }
        return Text(sb.ToString());
    }

    // URL shortener: a short link for the url argument.
    private Reply Shorten(Request req)
    {
        string url = req.Arg("url");
        if (url == null)
            return Text("ERROR missing url");
        string key = "s" + (_shortLinks.Count + 1);
        _shortLinks[key] = url;
        return Text("http://" + req.Host + "/" + key);
    }
}
