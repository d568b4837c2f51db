using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the server stand-in on a free loopback port, points the proxy at it, and starts the
/// player's scene for a device with a fresh data folder, as a person would open the app.
/// </summary>
public abstract class Harness : IDisposable
{
  protected readonly SoundServer Server;
  protected readonly SoundServerOptions Options = new SoundServerOptions();

  protected Harness()
  {
    int port = FreePort();
    Server = new SoundServer(Options);
    Server.Start(port);
    Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
  }

  public void Dispose()
  {
    Environment.SetEnvironmentVariable("UNITY_SPEAKER_DIR", null);
    Environment.SetEnvironmentVariable("UNITY_MICROPHONE_WAV", null);
    EngineLoop.Reset();
    Server.Stop();
  }

  // Opens the app as a device with its own data folder (a new one unless the same device comes back).
  protected void Open(string device, bool sameFolder = false)
  {
    string dir = Path.Combine(Path.GetTempPath(), "soundapp-tests", device);
    if (!sameFolder && Directory.Exists(dir)) Directory.Delete(dir, true);
    Environment.SetEnvironmentVariable("UNITY_DATA_DIR", dir);
    Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", device);
    Settings.AppState = TheSoundAppState.Idle;
    Settings.SocialPostState = SocialState.None;
    Settings.Pool = "EN";
    Settings.IsStartedListening = Settings.IsStartedRecording = Settings.OpenedFavoriteScreen = false;
    Settings.ListenTokenCount = Settings.RecordTokenCount = 0;
    Prime31.StandIn.Reset();
    Scene.Build();
  }

  // Opens the app past the terms and the first-run help, synced with the server.
  protected void OpenAccepted(string device)
  {
    Open(device);
    // The first network check ends while the terms are up, so its offline popup cannot come
    // later and swallow the taps on the help.
    Until(() => Shows("Eula_Popup") && InternetReachabilityVerifier.Instance.status != InternetReachabilityVerifier.Status.PendingVerification);
    Tap("Eula_Popup/PopupBackground/BtnLeft");
    Until(() => Shows("FirstHelpScreen1") && (TheSoundApp.Instance.IsAppInitialized || TheSoundApp.Instance.DidInitialisationFail));
    Tap("FirstHelpScreen1");
    Until(() => Shows("FirstHelpScreen2"));
    Tap("FirstHelpScreen2");
    Until(() => !Shows("FirstHelpScreen2"));
  }

  protected static void Wait(float seconds) { EngineLoop.Run(seconds); }

  protected static void Until(Func<bool> condition, float seconds = 10f)
  {
    Assert.True(EngineLoop.RunUntil(condition, seconds), "timed out; screen:\n" + Scene.Screen());
  }

  protected static bool Shows(string text) { return Scene.Screen().Contains(text); }

  protected static void Tap(string path)
  {
    Assert.NotNull(Scene.Tap(path));
    Wait(0.1f);
  }

  // The app has synced and sees the network.
  protected static void Synced()
  {
    Until(() => TheSoundApp.Instance.IsAppInitialized && Shows("ConnectionIndicators/LocalConnection"));
  }

  // A request straight to the server stand-in, as another device would make it.
  protected static byte[] Call(string pathAndQuery, byte[] file = null)
  {
    var form = new MultipartFormDataContent();
    if (file != null) form.Add(new ByteArrayContent(file), "file", "test.wav");
    using (var http = new HttpClient(new HttpClientHandler { UseProxy = false }))
      return http.PostAsync(Environment.GetEnvironmentVariable("http_proxy") + "/" + pathAndQuery, form).Result.Content.ReadAsByteArrayAsync().Result;
  }

  protected static int FreePort()
  {
    var probe = new TcpListener(IPAddress.Loopback, 0);
    probe.Start();
    int port = ((IPEndPoint)probe.LocalEndpoint).Port;
    probe.Stop();
    return port;
  }
}
