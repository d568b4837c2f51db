// Stand-in for the app's server: the token rules and ban threshold it is started with.

public class SoundServerOptions
{
    public int MaxFavorites = 10;
    public int ListenInterval = 300;   // seconds per listen-token gain
    public int RecordInterval = 600;   // seconds per record-token gain
    public int ListenGain = 1;
    public int RecordGain = 1;
    public int ListenMax = 10;
    public int RecordMax = 5;
    public int BanAfter = 3;           // distinct reporters that ban a device
}
