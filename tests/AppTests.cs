/*
 * Drives the app end to end through its scene: each test opens it, taps objects by name, waits on
 * conditions with Until, then asserts on what the scene shows, on stored prefs and settings, and
 * on the console text an action printed. Network states come from the http_proxy environment
 * variable, which the WWW stub reads at each request. A proxy on a port from FreePort, with no
 * listener started on it, stands for being offline. A local HttpListener that answers every
 * request with a login page stands for a network that wants a sign-in. Printed swaps Console.Out
 * so OpenURL and movie lines can be counted afterwards.
 */
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class AppTests : Harness
{
  [Fact]
  public void OptionsOpenInfoHelpThemesMoreAndClose()
  {
    OpenAccepted("opt");
    Synced();
    Wait(1f);
    // Everything the block prints is collected, so the OpenURL, movie and store lines checked
    // after it come only from these taps.
    string printed = Printed(() =>
    {
      Renderer blink = GameObject.Find("OptionsBtn/Button").GetComponent<Renderer>();
      // The condition is rechecked until it holds and the button may blink off again, so lit
      // remembers whether the renderer was enabled at any check; the |= runs before &&
      // short-circuits, so it updates even while the slides still move.
      bool lit = false;
      Tap("OptionsBtn");
      Until(() => (lit |= blink.enabled) && Settled() && Shows("OptionsObj/InfoBtn"));
      Assert.Equal(2f, GameObject.Find("BottomSlideplate").transform.position.y);

      Panel("InfoBtn", "News and support for the app.");
      Assert.Contains("InfoObj/VersionText: VERSION 1.0", Scene.Screen());
      // Each link button only has to print its OpenURL line, which the assertions after the block
      // look for.
      foreach (string link in new[] { "NeuroBtn", "NewsBtn", "SupportBtn" })
        Tap(link);

      Panel("HelpBtn", "Tap for the next tip.");
      Assert.NotNull(GameObject.Find("HelpObj/Slide1"));
      Tap("HelpTapBtn");
      Assert.Null(GameObject.Find("HelpObj/Slide1"));
      Assert.NotNull(GameObject.Find("HelpObj/Slide2"));

      Panel("ThemeBtn", "Choose a theme.");
      foreach (string theme in new[] { "Submarine", "Diva", "Hacker", "FineWood" })
      {
        // Every theme tap must switch the background texture to one named after the theme and
        // light that theme's own LED.
        Tap(theme + "Btn");
        Assert.Equal(theme, Background());
        Assert.Equal("led_on", GameObject.Find(theme + "Btn/Led").GetComponent<Renderer>().material.mainTexture.name);
      }
      Tap("RandomBtn");
      // Random is stored in prefs as its enum value under theme_state.
      Assert.Equal((int)ThemeState.Random, PlayerPrefs.GetInt("theme_state"));
      // FineWood was the last theme chosen, so the random draw must land on another one.
      Assert.NotEqual("FineWood", Background());

      Panel("MoreBtn", "Watch the movie and find more apps.");
      EngineLoop.Pause(true);  // no movie on a desktop: no store on resume
      EngineLoop.Pause(false);
      Application.platform = RuntimePlatform.Android;
      Tap("MoreBtn");
      // Two pause and resume rounds, yet the store link must open exactly once, so a second resume
      // may not open it again.
      for (int i = 0; i < 2; i++)
      {
        EngineLoop.Pause(true);
        EngineLoop.Pause(false);
      }
      Application.platform = RuntimePlatform.LinuxPlayer;
      Tap("TopSlideBtn");
      Until(() => Settled() && !Shows("Slideplate") && Shows("UI Root/MainScreen/FavoritesBtn"));
    });
    // The trailing newline keeps this from matching the news and support URLs, which start the
    // same way.
    Assert.Contains("OpenURL: http://app.example\n", printed);
    Assert.Contains("OpenURL: http://app.example/news/", printed);
    Assert.Contains("OpenURL: http://app.example/support/", printed);
    Assert.Equal(0, Count(printed, "OpenURL: http://www.studio.example"));
    Assert.Equal(1, Count(printed, "PlayFullScreenMovie: SSpromoSDAndroid.mp4"));
    Assert.Equal(1, Count(printed, "OpenURL: http://store.example/android"));

    // The random theme is kept: the next start draws another of the four.
    string random = Background();
    // Only the in-memory setting changes, so getting Random back after reopening shows it was
    // taken from what was stored.
    Settings.MyThemeState = ThemeState.FineWood;
    Open("opt", true);
    Wait(0.1f);
    Assert.Equal(ThemeState.Random, Settings.MyThemeState);
    Assert.NotEqual(random, Background());
  }

  [Fact]
  public void LanguageButtonsSwitchPoolAndTextsAndWarnOutsideNaturalPool()
  {
    OpenAccepted("lang");
    Synced();
    Tap("DutchBtn");
    // Choosing Dutch must raise the warning popup and still switch the pool to NL.
    Until(() => Shows("Warning Pool_Popup: DEZE TAAL IS NIET DIE VAN JE TOESTEL"));
    Assert.Equal("NL", Settings.Pool);
    Wait(0.3f);
    // After a short wait, a tap on no object is expected to close the popup.
    Scene.Tap(null);
    Until(() => !Shows("Warning Pool_Popup"));
    Tap("EnglishBtn");
    // The English choice must be written to prefs at once, with no wait.
    Assert.Equal("EN", PlayerPrefs.GetString("pool"));
    Wait(0.5f);
    Assert.DoesNotContain("Warning Pool_Popup", Scene.Screen());
    Tap("DutchBtn");

    // Dutch, chosen again just before reopening, must survive the restart and show its button lit.
    Open("lang", true);
    Until(() => GameObject.Find("DutchBtn/Button").GetComponent<Renderer>().enabled);
    Assert.Equal("NL", Settings.Pool);
  }

  [Fact]
  public void OfflineAndNotLoggedInShowTheirIconAndPopupOnListen()
  {
    Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + FreePort());
    OpenAccepted("offline");
    Tap("ListenBtn");
    Until(() => Shows("Network Error_Popup"));
    Assert.Contains("ConnectionIndicators/NoConnection", Scene.Screen());

    // A network that answers with its own login page instead of the check text.
    int port = FreePort();
    var portal = new HttpListener();
    portal.Prefixes.Add("http://*:" + port + "/");
    portal.Start();
    Task.Run(async () =>
    {
      while (portal.IsListening)
      {
        var c = await portal.GetContextAsync();
        c.Response.OutputStream.Write("please log in"u8);
        c.Response.Close();
      }
    });
    try
    {
      // Through the proxy every request, whatever its URL, reaches this listener and gets the
      // login text with the default success status.
      Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
      Open("offline", true);
      Until(() => !ConnectionRate.Instance.IsConnected() && ConnectionRate.Instance.HasNetworkButNotLoggedIn());
      // The login page also answers the sync, which then never completes: tap its popup away.
      Until(() => Shows("Initializing"));
      Wait(0.5f);
      Scene.Tap(null);
      Until(() => !Shows("Initializing"));
      Tap("ListenBtn");
      Until(() => Shows("Network NotLoggedIn_Popup"));
      Assert.Contains("ConnectionIndicators/NoConnection", Scene.Screen());
    }
    finally
    {
      // Closed in finally so the listener stops even when an assertion fails.
      portal.Close();
    }
  }

  [Fact]
  public void AdsShowCloseAndOpenTheirLink()
  {
    OpenAccepted("ads");
    Synced();
    string printed = Printed(() =>
    {
      Tap("UI Root/MainScreen/AdsBtn");
      Assert.Contains("Main Camera/Ads/AdObject", Scene.Screen());
      Tap("Main Camera/Ads/CloseBtn");
      Assert.DoesNotContain("Main Camera/Ads/AdObject", Scene.Screen());
      Tap("UI Root/MainScreen/AdsBtn");
      Tap("Main Camera/Ads/AdObject");
      Assert.DoesNotContain("Main Camera/Ads/AdObject", Scene.Screen());

      Tap("UI Root/MainScreen/AdsVoxxBtn");
      Until(() => Shows("AdsVoxxPanel/CloseVoxxBtn"));
      Tap("CloseVoxxBtn");
      Until(() => !Shows("AdsVoxxPanel"));
      Tap("UI Root/MainScreen/AdsVoxxBtn");
      Until(() => Shows("AdsVoxxPanel/AdVoxxBtn"));
      Tap("AdVoxxBtn");
      Until(() => !Shows("AdsVoxxPanel"));
    });
    // Only the ad itself and AdVoxxBtn open the link; the close buttons must not.
    Assert.Equal(2, Count(printed, "OpenURL: http://www.adhost.example"));
  }

  [Fact]
  public void PauseSavesResumeResyncsAndEscapeQuits()
  {
    Options.ListenMax = 7;
    OpenAccepted("pause");
    // The proxy the app was opened with is kept to restore later; the port with no listener then
    // makes the next start fail to sync, leaving no listen tokens.
    string server = Environment.GetEnvironmentVariable("http_proxy");
    Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + FreePort());
    Open("pause", true);
    Until(() => Shows("SYNCING DATA FAILED"));
    Assert.Equal(0, Settings.ListenTokenCount);

    string prefs = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
    string favorites = Path.Combine(Application.persistentDataPath, "favorites.dat");
    // Both files are deleted first so the checks below prove that pausing wrote them again.
    File.Delete(prefs);
    File.Delete(favorites);
    EngineLoop.Pause(true);
    Assert.Contains("s pool EN", File.ReadAllText(prefs));
    Assert.True(File.Exists(favorites));

    // With the working proxy back, resuming must resync and show the counter, whose text ends in
    // the ListenMax set above.
    Environment.SetEnvironmentVariable("http_proxy", server);
    EngineLoop.Pause(false);
    Until(() => Shows("ListenCounter/4: 7"));

    // Deleted again so the check proves that quitting with Escape saves prefs too.
    File.Delete(prefs);
    EngineLoop.Key(KeyCode.Escape);
    Until(() => EngineLoop.QuitRequested);
    Assert.Contains("s pool EN", File.ReadAllText(prefs));
  }


  // Opens an option panel and waits for its text and the end of the slides.
  static void Panel(string button, string text)
  {
    Tap(button);
    Until(() => Shows(text) && Settled());
  }

  static bool Settled()
  {
    return !GameObject.Find("OptionsManager").GetComponent<OptionsManager>().IsAnimating;
  }

  static string Background()
  {
    // The background texture's name, which each theme sets to the theme's own name.
    return GameObject.Find("Box/Background").GetComponent<Renderer>().material.mainTexture.name;
  }

  // What the app printed (Application.OpenURL) while the action ran.
  internal static string Printed(Action action)
  {
    TextWriter console = Console.Out;
    var output = new StringWriter();
    Console.SetOut(TextWriter.Synchronized(output));
    try
    {
      action();
    }
    finally
    {
      // Put back in finally, so an assertion failing inside the action does not leave the console
      // captured.
      Console.SetOut(console);
    }
    return output.ToString();
  }

  static int Count(string text, string part)
  {
    // Split leaves one more piece than there are matches: "a X b X c" split on "X" gives three
    // pieces, so 2; text without the part gives one piece, so 0.
    return text.Split(part).Length - 1;
  }

}
