using UnityEngine;

/// <summary>
/// App-wide state and constants: the token counters and their gain rule (the same as the
/// server's, so counters and countdown move between syncs), the language pool, and the server
/// URLs.
/// </summary>
public static class Settings
{
	#region Constants

	private const string SERVER_URL = "http://server.app.example/";

	public const string Version = "1.0";

	// Placeholders; the sign-in service only passes them on.
	public const string TwitterApiKey = "twitter-api-key";
	public const string TwitterApiSecret = "twitter-api-secret";

	// Read permissions asked at login, and the publish permission asked afterwards
	// (SocialManager looks for "publish_actions" in the session).
	public static string[] FacebookPermisions = new string[] { "public_profile" };
	public static string[] FacebookRequests = new string[] { "publish_actions" };

	public static float NetworkTimeout = 15f;

	// The microphone records at SampleRate for at most RecordMaxDuration seconds.
	public static int SampleRate = 16000;
	public static int RecordMaxDuration = 20;

	// The options button blinks BlinkCount times in BlinkTime seconds.
	public static int BlinkCount = 3;
	public static float BlinkTime = 1f;

	public static Vector3 MessagePosition = Vector3.zero;

	#endregion

	#region State

	public static TheSoundAppState AppState = TheSoundAppState.Idle;
	public static SocialState SocialPostState = SocialState.None;
	public static ThemeState MyThemeState = ThemeState.FineWood;

	public static bool IsDevelopment;
	public static bool CanDebugLog;
	public static bool FirstTimePlay;
	public static bool CanGiveRating;
	public static bool IsStartedListening;
	public static bool IsStartedRecording;
	public static bool IsAudioQueueFilled;
	public static bool OpenedFavoriteScreen;

	public static int PlayCount;

	// "NL" or "EN"; starts as the device's natural pool, Load reads back the chosen one.
	public static string Pool = NaturalPool();

	#endregion

	#region Tokens

	// Limits and gain rule, set by the server at sync.
	public static int MaxFavorites;
	public static int ListenTokenGainInterval;
	public static int RecordTokenGainInterval;
	public static int ListenTokenGainAmount;
	public static int RecordTokenGainAmount;
	public static int ListenTokenCountMax;
	public static int RecordTokenCountMax;

	public static int ListenTokenCount;
	public static int RecordTokenCount;

	// Seconds into the current gain interval.
	public static float ListenTokenTimer;
	public static float RecordTokenTimer;

	public static bool CanListen
	{
		get { return ListenTokenCount > 0; }
	}

	public static void ProcessDeltaTime()
	{
		ListenTokenTimer += Time.deltaTime;
		RecordTokenTimer += Time.deltaTime;
	}

	public static void UpdateListenTokenCount()
	{
		Gain(ref ListenTokenCount, ref ListenTokenTimer, ListenTokenGainInterval, ListenTokenGainAmount, ListenTokenCountMax);
	}

	public static void UpdateRecordTokenCount()
	{
		Gain(ref RecordTokenCount, ref RecordTokenTimer, RecordTokenGainInterval, RecordTokenGainAmount, RecordTokenCountMax);
	}

	// Each full interval adds the gain, up to the maximum; the timer keeps the remainder.
	private static void Gain(ref int count, ref float timer, int interval, int gain, int max)
	{
		while (interval > 0 && timer >= interval)
		{
			timer -= interval;
			count = Mathf.Min(max, count + gain);
		}
	}

	#endregion

	#region Pool

	private static string NaturalPool()
	{
		return Application.systemLanguage == SystemLanguage.Dutch ? "NL" : "EN";
	}

	public static bool IsInNaturalPool()
	{
		return Pool == NaturalPool();
	}

	#endregion

	#region Load and save

	// Only the pool is kept; the server resyncs the tokens and limits at every start.
	public static void Load()
	{
		if (PlayerPrefs.HasKey("pool"))
		{
			Pool = PlayerPrefs.GetString("pool");
		}
	}

	public static void Save()
	{
		PlayerPrefs.SetString("pool", Pool);
		PlayerPrefs.Save();
	}

	#endregion

	#region URLs

	// U = device id, P = pool, V = the current clip's voxx id; values are escaped.
	private static string Escape(string pValue)
	{
		return WWW.EscapeURL(pValue ?? string.Empty);
	}

	private static string U
	{
		get { return Escape(SystemInfo.deviceUniqueIdentifier); }
	}

	private static string P
	{
		get { return Escape(Pool); }
	}

	private static string V
	{
		get { return Escape(TheSoundApp.Instance.CurrentClipVoxxId); }
	}

	public static string GetURLOnAppStart()
	{
		return SERVER_URL + "appstart?uid=" + U + "&pool=" + P;
	}

	public static string GetURLGetNext()
	{
		return SERVER_URL + "next?uid=" + U + "&pool=" + P;
	}

	public static string GetURLGetVoxx()
	{
		return SERVER_URL + "voxx?uid=" + U;
	}

	public static string GetURLRandomReply()
	{
		return SERVER_URL + "randomreply?uid=" + U;
	}

	public static string GetURLNewestSoundFromUser()
	{
		return SERVER_URL + "newest?uid=" + U;
	}

	public static string GetURLPost()
	{
		return SERVER_URL + "upload?pool=" + P;
	}

	public static string GetURLPostReply()
	{
		return SERVER_URL + "upload?pool=" + P + "&reply=1";
	}

	public static string GetURLBan()
	{
		return SERVER_URL + "ban?uid=" + U;
	}

	public static string GetURLRate()
	{
		return SERVER_URL + "rate?voxx_id=" + V;
	}

	public static string GetURLReport()
	{
		return SERVER_URL + "report?uid=" + U + "&voxx_id=" + V;
	}

	// The token may be null when there is no Facebook session; it is then sent empty.
	public static string GetURLShare(string net, bool isNewSound, string token)
	{
		return SERVER_URL + "share?uid=" + U + "&network=" + Escape(net) + "&new=" + (isNewSound ? "1" : "0") + "&token=" + Escape(token);
	}

	public static string GetURLGetLast()
	{
		return SERVER_URL + "last?uid=" + U;
	}

	public static string GetURLReevaluate()
	{
		return SERVER_URL + "reevaluate?uid=" + U;
	}

	#endregion
}
