/*
 * Each test opens the app through the harness, sets server options or writes files into the
 * device's data folder, then runs the engine loop until a condition holds and checks Settings, the
 * clips, the files and the screen. Settings and the singletons are static and shared, which is why
 * the harness turns off parallel test runs. The helpers at the end read the fixed WAV files from
 * the Data folder and measure how far a decoded clip is from its reference samples.
 */
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using UnityEngine;
using Xunit;

// The rules the jobs rest on: the server's replies as the app reads them, the token gain, the
// ADPCM codec, the favourites file, the upload queue file and the popup stack.
public class RuleTests : Harness
{

  [Fact]
  public void InitReplySetsLimitsTokensTimersAndBanFlagOrFailsTheSync()
  {
    // A device without an id gets "init failed": the sync fails and nothing is taken from the text.
    Open("t4-noid");
    // The id is taken away after Open set it, and a blank device_id.txt is written, so the app
    // starts its sync with no id.
    Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", null);
    Directory.CreateDirectory(Application.persistentDataPath);
    File.WriteAllText(Path.Combine(Application.persistentDataPath, "device_id.txt"), " ");
    Until(() => TheSoundApp.Instance.DidInitialisationFail);
    Assert.False(TheSoundApp.Instance.IsAppInitialized);
    Assert.Equal(0, Settings.ListenTokenCount);

    // Every field of the 27-byte block differs: the device has spent 3 listens and 1 upload, one
    // listen interval has passed (+2, timer 1 s) and another device's report banned it.
    Options.MaxFavorites = 13;
    // Options is the object the harness gave to the server, so these values are set before this
    // device's sync.
    Options.ListenInterval = 3;
    Options.RecordInterval = 40;
    Options.ListenGain = 2;
    Options.RecordGain = 5;
    Options.ListenMax = 12;
    Options.RecordMax = 7;
    Options.BanAfter = 1;
    byte[] wav = DataFile("sox_ima.wav");
    // t4-other's upload becomes sound 1 and t4-init's becomes sound 2, which is the sound reported
    // below. One upload leaves 7 - 1 = 6 record tokens.
    Call("upload?pool=EN&uid=t4-other", wav);
    Call("upload?pool=EN&uid=t4-init", wav);
    var since = Stopwatch.StartNew();
    // Three listens take 12 down to 9. One 3 s gain of 2 then gives the 11 checked below.
    for (int i = 0; i < 3; i++) Call("next?pool=EN&uid=t4-init");
    Call("report?uid=t4-other&voxx_id=2");
    Open("t4-init");
    // The wait reaches 4.4 s from the stopwatch. Listen: one 3 s interval has passed and 1.4 s
    // remains, inside 1 to 1.5. Record: 4.4 s is short of 40 s, so nothing is gained and the timer
    // stays at 4 to 4.5.
    Thread.Sleep((int)Math.Max(0, 4400 - since.ElapsedMilliseconds));
    Until(() => TheSoundApp.Instance.IsAppInitialized);
    // The expected values follow the order of the Settings read on the right: limits, intervals,
    // gains, maxima, then the two counts.
    Assert.Equal(new[] { 13, 3, 40, 2, 5, 12, 7, 11, 6 }, new[] { Settings.MaxFavorites,
      Settings.ListenTokenGainInterval, Settings.RecordTokenGainInterval, Settings.ListenTokenGainAmount,
      Settings.RecordTokenGainAmount, Settings.ListenTokenCountMax, Settings.RecordTokenCountMax,
      Settings.ListenTokenCount, Settings.RecordTokenCount });
    Assert.InRange(Settings.ListenTokenTimer, 1f, 1.5f);
    Assert.InRange(Settings.RecordTokenTimer, 4f, 4.5f);
    Assert.True(Singleton<BannedPopup>.Instance.IsPlayerBanned);
    Assert.False(TheSoundApp.Instance.DidInitialisationFail);
  }

  [Fact]
  public void ListenReplyGivesIdsRatingClipAndTokensOrTellsWhyNot()
  {
    // With a max of 3 and an empty server, the listen finds no sound and the count stays at 3.
    Options.ListenMax = 3;
    OpenAccepted("t4-listen");
    Tap("ListenBtn");
    Until(() => Shows("No sound found"));
    Assert.Equal(3, Settings.ListenTokenCount);
    Wait(0.5f);
    // A tap off any button clears the popup. The wait also needs buttons to be usable again.
    EngineLoop.Tap(null);
    Until(() => !Shows("No sound found") && TheSoundApp.Instance.CanPressButtons);

    // Sound 1 comes from another device and is rated 4 by this one, so its id, owner and rating
    // can be checked.
    Call("upload?pool=EN&uid=t4-other", DataFile("sox_ima.wav"));
    Call("rate?voxx_id=1&uid=t4-listen&rating=4");
    Tap("ListenBtn");
    Until(() => Settings.AppState == TheSoundAppState.Playing);
    TheSoundApp app = TheSoundApp.Instance;
    Assert.Equal("1", app.CurrentClipVoxxId);
    Assert.Equal("t4-other", app.CurrentClipUserId);
    Assert.Equal(4, app.CurrentClipRating);
    // 2756 samples is the decoded length of sox_ima.wav, the same length the ADPCM test finds.
    Assert.Equal(2756, app.audio.clip.samples);
    Assert.Null(app.CachedClipData);
    // One listen out of 3 leaves 2.
    Assert.Equal(2, Settings.ListenTokenCount);
    Until(() => Settings.AppState == TheSoundAppState.Idle);

    // The server is out of tokens while the app still counts 2: its token block is taken anyway.
    Call("next?pool=EN&uid=t4-listen");
    Call("next?pool=EN&uid=t4-listen");
    Tap("ListenBtn");
    Until(() => Shows("Download Tokens_Popup"));
    Assert.Equal(0, Settings.ListenTokenCount);
  }

  [Fact]
  public void TokensGrowPerIntervalUpToTheMaximumAndKeepTheRemainder()
  {
    // Timer 25 s with interval 10 s holds two intervals: 0 + 2 + 2 = 4, and 5 s is kept. Then 19 s
    // holds one interval: 4 + 2 is capped at 5, and 9 s is still kept.
    Settings.ListenTokenGainInterval = 10;
    Settings.ListenTokenGainAmount = 2;
    Settings.ListenTokenCountMax = 5;
    Settings.ListenTokenCount = 0;
    Settings.ListenTokenTimer = 25f;
    Settings.UpdateListenTokenCount();
    Assert.Equal(4, Settings.ListenTokenCount);
    Assert.Equal(5f, Settings.ListenTokenTimer);
    Settings.ListenTokenTimer = 19f;
    Settings.UpdateListenTokenCount();
    Assert.Equal(5, Settings.ListenTokenCount);
    Assert.Equal(9f, Settings.ListenTokenTimer);

    // Timer 9.5 s with interval 4 s holds two gains: 2 + 2 = 4, leaving 1.5 s.
    Settings.RecordTokenGainInterval = 4;
    Settings.RecordTokenGainAmount = 1;
    Settings.RecordTokenCountMax = 9;
    Settings.RecordTokenCount = 2;
    Settings.RecordTokenTimer = 9.5f;
    Settings.UpdateRecordTokenCount();
    Assert.Equal(4, Settings.RecordTokenCount);
    Assert.Equal(1.5f, Settings.RecordTokenTimer);

    // Not synced yet (interval 0): no gain.
    Settings.RecordTokenGainInterval = 0;
    Settings.UpdateRecordTokenCount();
    Assert.Equal(4, Settings.RecordTokenCount);

    // One frame adds Time.deltaTime to both timers. Both stay below a full interval, so no token
    // is gained.
    EngineLoop.Frame();
    Settings.ProcessDeltaTime();
    Assert.Equal(9f + Time.deltaTime, Settings.ListenTokenTimer);
    Assert.Equal(1.5f + Time.deltaTime, Settings.RecordTokenTimer);
  }

  [Fact]
  public void AdpcmDecodesSoxOutputRoundTripsARecordingAndRejectsOtherData()
  {
    var aw = new AudioWidget();
    short[] pcm = Pcm(DataFile("sox_pcm.wav"));
    // The last argument is where the WAV starts: three stray bytes come first, and decoding begins
    // at offset 3.
    AudioClip clip = aw.CreateAudioClipFromADPCMData(new byte[] { 1, 2, 3 }.Concat(DataFile("sox_ima.wav")).ToArray(), 3);
    Assert.Equal(11025, clip.frequency);
    Assert.Equal(2756, clip.samples);
    Assert.InRange(RmsError(Samples(clip), pcm, 2756), 0, 0.03);

    Environment.SetEnvironmentVariable("UNITY_MICROPHONE_WAV", DataPath("sox_pcm.wav"));
    aw.Record();
    Wait(0.3f);
    aw.Stop();
    Environment.SetEnvironmentVariable("UNITY_MICROPHONE_WAV", null);
    int n = aw.GetCurrentLenInSamples();
    Assert.True(n > 1000);
    float[] recorded = Samples(aw.GetRecordAudioClip());
    // The first n recorded samples are encoded and then decoded from offset 0, so length and rate
    // must come back unchanged.
    AudioClip back = aw.CreateAudioClipFromADPCMData(aw.GetADPCMWAVData(n), 0);
    Assert.Equal(n, back.samples);
    Assert.Equal(Settings.SampleRate, back.frequency);
    short[] want = Array.ConvertAll(recorded, f => (short)(f * 32767f));
    // The microphone stand-in holds samples, so the encoder starts on a flat step: a short ramp.
    Assert.InRange(RmsError(Samples(back), want, n), 0, 0.04);

    // Plain text and 16-bit PCM both give null instead of a clip.
    Assert.Null(aw.CreateAudioClipFromADPCMData(Encoding.ASCII.GetBytes("no sound in this reply"), 0));
    Assert.Null(aw.CreateAudioClipFromADPCMData(DataFile("sox_pcm.wav"), 0));  // PCM, not IMA ADPCM
  }

  [Fact]
  public void FavouritesFileGivesOnlyOwnSoundsTheirLocalClipAndIsSavedOnPause()
  {
    // favorites.dat: count, then one VoxxData each; <VoxxId>.vx holds an own sound's WAV bytes.
    Open("t4-fav");
    Directory.CreateDirectory(Application.persistentDataPath);
    var bf = new BinaryFormatter();
    string dir = Application.persistentDataPath;
    using (var f = File.Create(Path.Combine(dir, "favorites.dat")))
    {
      // The format is a serialized int count, then that many VoxxData objects in order.
      bf.Serialize(f, 2);
      bf.Serialize(f, new VoxxData { UserId = "t4-fav", VoxxId = "7", Name = "mine" });
      bf.Serialize(f, new VoxxData { UserId = "t4-other", VoxxId = "8", Name = "theirs", RevoxxEnabled = true });
    }
    // Both ids get a .vx file, but only the sound whose UserId matches the device gets a clip.
    foreach (string id in new[] { "7", "8" })
      using (var f = File.Create(Path.Combine(dir, id + ".vx")))
        bf.Serialize(f, DataFile("sox_ima.wav"));
    Open("t4-fav", true);
    // Names come back upper-cased, so the dictionary is keyed by "MINE" and "THEIRS".
    var favs = UnityEngine.Object.FindObjectsOfType(typeof(Favorite)).Cast<Favorite>().ToDictionary(x => x.VoxxData.Name);
    Assert.Equal(2756, favs["MINE"].VoxxData.clip.samples);
    Assert.Null(favs["THEIRS"].VoxxData.clip);

    // Pausing writes the file again: the count, the records in the same order, and the fields of
    // the other device's favourite.
    EngineLoop.Pause(true);
    using (var f = File.OpenRead(Path.Combine(dir, "favorites.dat")))
    {
      Assert.Equal(2, (int)bf.Deserialize(f));
      Assert.Equal("7", ((VoxxData)bf.Deserialize(f)).VoxxId);
      var theirs = (VoxxData)bf.Deserialize(f);
      Assert.Equal(("8", "t4-other", "THEIRS", true), (theirs.VoxxId, theirs.UserId, theirs.Name, theirs.RevoxxEnabled));
    }

    // A file cut short in a record keeps the favourites before it and ends the load.
    byte[] whole = File.ReadAllBytes(Path.Combine(dir, "favorites.dat"));
    // Dropping the last 10 bytes breaks the second record. Only the first favourite loads, and
    // loading finishes.
    File.WriteAllBytes(Path.Combine(dir, "favorites.dat"), whole.Take(whole.Length - 10).ToArray());
    Open("t4-fav", true);
    Assert.False(FavoritesManager.Instance.IsLoading);
    Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(Favorite)));
  }

  [Fact]
  public void SavedUploadQueueIsLoadedAtStartAndSentInOrder()
  {
    Open("t4-queue");
    byte[] first = DataFile("sox_ima.wav"), second = Encoding.ASCII.GetBytes("second clip");
    Directory.CreateDirectory(Application.persistentDataPath);
    string file = Path.Combine(Application.persistentDataPath, "soundqueue.vx");
    // The format is an int count, then each clip as an int length followed by its bytes.
    using (var w = new BinaryWriter(File.Create(file)))
    {
      w.Write(2);
      foreach (byte[] clip in new[] { first, second })
      {
        w.Write(clip.Length);
        w.Write(clip);
      }
    }
    // Sending ends when the count at the head of the file is 0. The file is then only those 4
    // bytes.
    Until(() => BitConverter.ToInt32(File.ReadAllBytes(file), 0) == 0, 15f);
    Assert.Equal(4, new FileInfo(file).Length);
    // The server numbers the clips in queue order, and sound/n returns the bytes it stored.
    Assert.Equal(first, Call("sound/1"));
    Assert.Equal(second, Call("sound/2"));
    // Each sent clip uses one record token.
    Assert.Equal(Options.RecordMax - 2, Settings.RecordTokenCount);

    // A file cut short in a length still sends the clips before the cut.
    using (var w = new BinaryWriter(File.Create(file)))
    {
      w.Write(2);
      w.Write(first.Length);
      w.Write(first);
      // A 2-byte value stands where the second clip's 4-byte length should be, though the count
      // says 2.
      w.Write((short)0);
    }
    // Reopening with the same folder loads the queue again at start. The first clip becomes sound
    // 3.
    Open("t4-queue", true);
    Until(() => BitConverter.ToInt32(File.ReadAllBytes(file), 0) == 0, 15f);
    Assert.Equal(first, Call("sound/3"));
  }

  [Fact]
  public void PopupStackReplacesSameNameHidesTopOnTapAndByLifetime()
  {
    OpenAccepted("t4-popup");
    PopupManager pm = PopupManager.Instance;
    // Each show completes before the next starts, as the app's popups do.
    pm.ShowPopup("T4A", "FIRST");
    Wait(0.4f);
    pm.ShowPopup("T4B", "OTHER");
    Wait(0.4f);
    pm.ShowPopup("T4A", "SECOND");
    Wait(0.4f);
    string screen = Scene.Screen();
    Assert.DoesNotContain("T4A: FIRST", screen);
    Assert.Contains("T4B: OTHER", screen);
    Assert.Contains("T4A: SECOND", screen);
    // Buttons stay locked while any popup is shown.
    Assert.False(TheSoundApp.Instance.CanPressButtons);

    // One tap hides only the top popup (T4A). The hide takes longer than one frame, so buttons
    // stay locked until it ends.
    EngineLoop.Tap(null);
    EngineLoop.Frame();
    Assert.False(TheSoundApp.Instance.CanPressButtons);
    Until(() => TheSoundApp.Instance.CanPressButtons);
    Assert.DoesNotContain("T4A", Scene.Screen());
    Assert.Contains("T4B: OTHER", Scene.Screen());

    // A lifetime of 0.5 s hides T4C with no tap and leaves T4B below it.
    pm.ShowPopup("T4C", "BRIEF", 0, 0.5f);
    Wait(0.3f);
    Assert.Contains("T4C: BRIEF", Scene.Screen());
    Until(() => !Shows("T4C"), 2f);
    Assert.Contains("T4B: OTHER", Scene.Screen());

    // A newer popup of a name replaces one whose lifetime still runs; that lifetime leaves it be.
    string printed = AppTests.Printed(() =>
    {
      pm.ShowPopup("T4D", "OLD", 0, 1f);
      Wait(0.4f);
      pm.ShowPopup("T4D", "NEW");
      Wait(1f);
    });
    Assert.DoesNotContain("Error", printed);
    Assert.Contains("T4D: NEW", Scene.Screen());
    EngineLoop.Tap(null);
    Until(() => !Shows("T4D"), 2f);
    Assert.Contains("T4B: OTHER", Scene.Screen());
  }


  /// <summary>
  /// The reference files are copied into a Data folder beside the test assembly.
  /// </summary>
  static string DataPath(string name) { return Path.Combine(AppContext.BaseDirectory, "Data", name); }

  static byte[] DataFile(string name) { return File.ReadAllBytes(DataPath(name)); }

  // The samples of a 16-bit PCM WAV with a 44-byte header.
  static short[] Pcm(byte[] wav)
  {
    // Bytes after the 44-byte header are read as shorts. An odd last byte is dropped by the
    // integer division.
    var pcm = new short[(wav.Length - 44) / 2];
    Buffer.BlockCopy(wav, 44, pcm, 0, pcm.Length * 2);
    return pcm;
  }

  static float[] Samples(AudioClip clip)
  {
    var samples = new float[clip.samples];
    clip.GetData(samples, 0);
    return samples;
  }

  // Root mean square difference over n samples, in full scale.
  static double RmsError(float[] got, short[] want, int n)
  {
    double sum = 0;
    // Reference shorts are divided by 32768 to match the full-scale floats of the clip.
    for (int i = 0; i < n; i++) sum += Math.Pow(got[i] - want[i] / 32768.0, 2);
    return Math.Sqrt(sum / n);
  }
}
