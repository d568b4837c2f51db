using UnityEngine;
using Xunit;

public class ShareTests : Harness, IDisposable
{
  const string Sound1 = "http://server.app.example/sound/1";
  readonly TextWriter _console = Console.Out;
  readonly StringWriter _log = new StringWriter();

  // What the app, the plug-ins and the server print (posts, tweets, requests) is kept to be read.
  public ShareTests()
  {
    Console.SetOut(TextWriter.Synchronized(_log));
  }

  void IDisposable.Dispose()
  {
    Console.SetOut(_console);
    Dispose();
  }

  [Fact]
  public void ShareAfterListeningLogsInFromThePanelAndTheServerPosts()
  {
    Sound("share-a");
    OpenAccepted("share-b");
    Synced();
    Tap("ListenBtn");
    Until(() => Settings.AppState == TheSoundAppState.Playing);
    Until(() => Settings.AppState == TheSoundAppState.Idle);
    Tap("ShareListenBtn");  // no network chosen yet: the sharing panel opens
    Until(() => Shows("SharingFacebookBtn"));
    Wait(0.5f);

    Prime31.StandIn.FailNextLogin = true;
    Tap("SharingFacebookBtn");  // the login fails: the toggle goes back off
    Until(() => Log().Contains("Facebook login failed"));
    Wait(0.1f);
    Assert.Equal(SocialState.None, Settings.SocialPostState);
    Assert.DoesNotContain("/share?", Log());

    Tap("SharingFacebookBtn");  // logs in, gets the publish permission, then the server posts
    Until(() => Shows("Shared on Facebook."));
    Assert.Contains("FACEBOOK post for share-b: " + Sound1, Log());
    Assert.Equal(SocialState.Facebook, Settings.SocialPostState);

    TapAwayPopups();
    Tap("TopSlideBtn");
    Until(() => !Shows("SharingFacebookBtn"));
    Prime31.StandIn.FailNextGetMe = true;  // the profile request fails: so does the post
    Tap("ListenFacebookBtn");
    Until(() => Shows("Sharing on Facebook failed."));
    TapAwayPopups();
    Tap("ListenFacebookBtn");  // the last sound heard, through the share dialog
    Until(() => Log().Contains("description: Test has listened to this Voxx."));
    Assert.Contains("Facebook share (stand-in) link: " + Sound1, Log());
  }

  [Fact]
  public void NewSoundIsPostedAfterItsUploadAndFromTheShareButton()
  {
    OpenAccepted("share-a");
    Synced();
    Tap("SoundFacebookBtn");  // both toggles log in
    Tap("SoundTwitterBtn");
    Until(() => Log().Contains("Twitter login success") && Log().Contains("Facebook reauthorization success"));
    Assert.Equal(SocialState.All, Settings.SocialPostState);

    FavoritesTests.RecordAndSend(false);  // the upload posts the new sound: Facebook, then Twitter
    Tap("ShareRecordBtn");  // and the share button shares it again through the server
    Until(() => Shows("Shared on Facebook & Twitter."));
    Assert.Contains("description: Test has recorded a Voxx. Click on the link to hear it.", Log());
    Assert.Contains("Facebook share (stand-in) link: " + Sound1, Log());
    Assert.Contains("api-create.php?url=" + WWW.EscapeURL(Sound1), Log());
    Assert.Contains("Listen to my Voxx now, recorded with #VoxxBoxx http://tinyurl.com/s", Log());
    Until(() => Log().Contains("FACEBOOK post for share-a: " + Sound1));
    Until(() => Log().Contains("Listen to my Voxx! Share a spoken selfie/secret/music/joke #Voxxboxx #siyfs http://tinyurl.com/s"));
  }

  [Fact]
  public async Task ShortLinkLeadsToTheWholeAddress()
  {
    Open("share-c");
    string shortLink = null;
    SocialManager.Instance.OnGetTinyUrl += url => shortLink = url;
    SocialManager.Instance.ConvertToTinyUrl("server.app.example/sound?id=1&pool=EN");
    Until(() => shortLink != null);
    var handler = new HttpClientHandler { Proxy = new System.Net.WebProxy(Environment.GetEnvironmentVariable("http_proxy")), AllowAutoRedirect = false };
    using (var http = new HttpClient(handler))
      Assert.Equal("http://server.app.example/sound?id=1&pool=EN", (await http.GetAsync(shortLink)).Headers.Location.ToString());
  }

  [Fact]
  public void RecordShareWindowIsNotClosedByTheListenWindowBefore()
  {
    ListenRecordTests.UploadAs("share-x");
    OpenAccepted("share-d");
    Synced();
    Tap("ListenBtn");
    Until(() => Settings.AppState == TheSoundAppState.Playing);
    Until(() => Settings.AppState == TheSoundAppState.Idle);  // the listen share window opens
    float closes = Time.time + PostShare.SHARE_TIME;
    FavoritesTests.RecordAndSend(false);  // the record share window opens after the upload
    Until(() => Time.time > closes + 0.5f, PostShare.SHARE_TIME + 2f);
    Tap("ShareRecordBtn");  // still open, with no network chosen: the panel opens for it
    Assert.True(TheSoundApp.Instance.Share.ShowSharingOptionsDuringRecordShare);
  }

  // A device records and sends a sound (sound 1 on a fresh server).
  void Sound(string device)
  {
    OpenAccepted(device);
    Synced();
    FavoritesTests.RecordAndSend(false);
  }

  string Log()
  {
    lock (Console.Out)
      return _log.ToString();
  }

  static bool PopupShown()
  {
    string s = Scene.Screen();
    int at = s.IndexOf("popups:");
    return s.IndexOf("  ", at) < s.IndexOf("buttons:");
  }

  // Taps the popups away, one a tap, until none has come for a second.
  static void TapAwayPopups()
  {
    int quiet = 0;
    Until(() =>
    {
      if (PopupShown())
      {
        quiet = 0;
        Scene.Tap(null);
        Wait(0.3f);
      }
      else
      {
        quiet++;
        Wait(0.2f);
      }
      return quiet >= 5;
    });
  }
}
