// Stand-in for the app's server: command line start (dotnet run --project stubs/Server -- --port P ...).

public static class ServerMain
{
    public static int Main(string[] args)
    {
        var o = new SoundServerOptions();
        int port = 8080;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            int v = int.Parse(args[i + 1]);
            switch (args[i])
            {
                case "--port": port = v; break;
                case "--max-favorites": o.MaxFavorites = v; break;
                case "--listen-interval": o.ListenInterval = v; break;
                case "--record-interval": o.RecordInterval = v; break;
                case "--listen-gain": o.ListenGain = v; break;
                case "--record-gain": o.RecordGain = v; break;
                case "--listen-max": o.ListenMax = v; break;
                case "--record-max": o.RecordMax = v; break;
                case "--ban-after": o.BanAfter = v; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        var server = new SoundServer(o);
        server.Start(port);
        Console.WriteLine("Server stand-in listening on http://*:" + port + "/ (use it as the client's HTTP proxy); Ctrl+C ends");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
