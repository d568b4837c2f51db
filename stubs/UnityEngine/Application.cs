// Stand-in for the Unity engine: Application, SystemInfo, Screen, Handheld and Debug, set by environment variables.
using System;
using System.IO;

namespace UnityEngine
{
  public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }
  public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
  public enum SystemLanguage
  {
    Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
    Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
    Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
    Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
  }
  public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
  public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
  public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

  public static class Application
  {
    // A desktop player; tests may set a phone's.
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    /// <summary>
    /// Always true in this stub, whereas in Unity it is false in the editor outside play mode.
    /// </summary>
    public static bool isPlaying { get { return true; } }
    /// <summary>
    /// Fixed to a local network here, while Unity reports the device's actual reachability.
    /// </summary>
    public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

    // UNITY_DATA_DIR (default ./userdata) as a full path; read at each use and created when missing.
    public static string persistentDataPath
    {
      get
      {
        string dir = Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_DATA_DIR") ?? "userdata");
        Directory.CreateDirectory(dir);
        return dir;
      }
    }

    public static string dataPath { get { return Path.GetFullPath(AppContext.BaseDirectory).TrimEnd('/'); } }

    public static SystemLanguage systemLanguage
    {
      get
      {
        SystemLanguage language;
        return Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE"), true, out language) ? language : SystemLanguage.English;
      }
    }

    /// <summary>
    /// Only prints the URL, whereas Unity opens it in a browser or matching app.
    /// </summary>
    public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
    public static void Quit() { EngineLoop.QuitRequested = true; }
  }

  public static class SystemInfo
  {
    // UNITY_DEVICE_ID, else an id made once and kept in device_id.txt in the data folder.
    public static string deviceUniqueIdentifier
    {
      get
      {
        string id = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
        if (!string.IsNullOrEmpty(id)) return id;
        string file = Path.Combine(Application.persistentDataPath, "device_id.txt");
        if (File.Exists(file)) return File.ReadAllText(file).Trim();
        id = Guid.NewGuid().ToString("N");
        File.WriteAllText(file, id);
        return id;
      }
    }
  }

  public static class SleepTimeout
  {
    public const int NeverSleep = -1;
  }

  public static class Screen
  {
    /// <summary>
    /// Fixed sizes here, whereas Unity reports the current screen size.
    /// </summary>
    public static int width { get { return 640; } }
    public static int height { get { return 1136; } }
    public static int sleepTimeout { get; set; }
    public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    public static bool autorotateToPortrait { get; set; }
    public static bool autorotateToPortraitUpsideDown { get; set; }
    public static bool autorotateToLandscapeLeft { get; set; }
    public static bool autorotateToLandscapeRight { get; set; }
  }

  public static class Handheld
  {
    /// <summary>
    /// Only prints the path and returns true, whereas Unity plays the movie full screen.
    /// </summary>
    public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
    {
      Console.WriteLine("PlayFullScreenMovie: " + path);
      return true;
    }
  }

  public static class Debug
  {
    public static void Log(object message) { Console.Out.WriteLine(message); }
    public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + message); }
    public static void LogError(object message) { Console.Out.WriteLine("Error: " + message); }
  }
}
