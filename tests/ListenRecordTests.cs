/*
 * Tests listening and recording with the engine's speaker and microphone redirected. The
 * constructor empties a speaker folder, where played clips are written as WAV files, and points
 * the microphone at a prepared WAV. Tests put another device's sound straight onto the server
 * through UploadAs and then inspect what was played. Other tests record and check what the server
 * stored, including an upload that failed, stayed in the queue file and was sent after a restart.
 * RecordAndStop and UploadAs are shared with other test classes.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

public class ListenRecordTests : Harness
{
  static readonly string Speaker = Path.Combine(Path.GetTempPath(), "soundapp-tests", "speaker");

  public ListenRecordTests()
  {
    // xUnit builds a new instance for each test, so every test starts with an empty speaker
    // folder, and Single below finds just one file.
    if (Directory.Exists(Speaker)) Directory.Delete(Speaker, true);
    Environment.SetEnvironmentVariable("UNITY_SPEAKER_DIR", Speaker);
    Environment.SetEnvironmentVariable("UNITY_MICROPHONE_WAV", Path.Combine(AppContext.BaseDirectory, "Data", "sox_pcm.wav"));
  }

  [Fact]
  public void ListenPlaysAnotherDevicesSoundAndSpendsAToken()
  {
    UploadAs("listen-a");
    OpenAccepted("listen-b");
    Tap("ListenBtn");
    Until(() => Shows("TextPlay: PLAYING") && Shows("LightGreen"));
    Until(() => Shows("TextPlay: LISTEN"));
    string played = Directory.GetFiles(Speaker, "*_voxx.wav").Single();
    byte[] wav = File.ReadAllBytes(played);
    // The file is 16-bit PCM after the 44-byte WAV header, so each sample takes two bytes. The
    // sample rate at offset 24 turns the sample count into seconds.
    int samples = (wav.Length - 44) / 2, peak = 0;
    for (int i = 44; i < wav.Length; i += 2)
      peak = Math.Max(peak, Math.Abs((int)BitConverter.ToInt16(wav, i)));
    Assert.InRange(samples / (float)BitConverter.ToInt32(wav, 24), 0.24f, 0.27f);  // the 0.25 s tone
    // The peak must pass roughly half of the 16-bit full scale.
    Assert.True(peak > 16000, "silent: " + peak);
    Assert.Equal(9, Settings.ListenTokenCount);
    Assert.Contains("ListenCounter/4: 9", Scene.Screen());
  }

  [Fact]
  public void ListenWithoutSoundOrTokenExplains()
  {
    // With one token, the first listen finds no sound and spends nothing. The second listen spends
    // the only token, and the third asks to download tokens.
    Options.ListenMax = 1;
    OpenAccepted("listen-c");
    Tap("ListenBtn");
    Until(() => Shows("No sound found"));
    Assert.Equal(1, Settings.ListenTokenCount);
    Dismiss("No sound found");
    UploadAs("listen-a");
    Tap("ListenBtn");
    Until(() => Shows("TextPlay: PLAYING"));
    Until(() => Shows("TextPlay: LISTEN") && Shows("TextCountDown2: 2"));  // 0299 s to the next token
    Tap("ListenBtn");
    Until(() => Shows("Download Tokens_Popup"));
    Assert.Equal(0, Settings.ListenTokenCount);
  }

  [Fact]
  public void RecordedSoundReachesServerAsImaAdpcm()
  {
    OpenAccepted("record-a");
    Server.BusyUploads = 1;  // the first try finds the database busy: the sound stays queued
    RecordAndStop();
    Tap("RecordBtn");
    Until(() => Shows("DatabaseBusy"));
    Until(() => Shows("RecordCounter/4: 4"));
    // Offset 20 of the stored WAV holds the format code.
    byte[] wav = Call("sound/1");
    Assert.Equal(0x11, BitConverter.ToInt16(wav, 20));  // IMA ADPCM
    // Decodes with the app's own ADPCM decoder and checks that the tone survived and the length
    // fits a half-second recording.
    AudioClip clip = new AudioWidget().CreateAudioClipFromADPCMData(wav, 0);
    var data = new float[clip.samples];
    clip.GetData(data, 0);
    Assert.True(data.Max() > 0.5f, "the tone is missing");
    Assert.InRange(clip.length, 0.3f, 2f);
  }

  [Fact]
  public void PendingRecordingAsksAndQueuedSoundIsSentAfterRestart()
  {
    // The queued sound spends the single record token, so the count is 0 after the restart and the
    // second recording never reaches the server.
    Options.RecordMax = 1;
    OpenAccepted("queue-a");
    RecordAndStop();
    Tap("ListenBtn");
    Until(() => Shows("DeletePopup"));
    Dismiss("DeletePopup");
    string server = Environment.GetEnvironmentVariable("http_proxy");
    // Takes a free port and closes it, so the proxy points at nothing and the upload fails into
    // the queue file.
    var probe = new TcpListener(IPAddress.Loopback, 0);
    probe.Start();
    Environment.SetEnvironmentVariable("http_proxy", "http://" + probe.LocalEndpoint);
    probe.Stop();
    Tap("RecordBtn");
    string queue = Path.Combine(Application.persistentDataPath, "soundqueue.vx");
    Until(() => Queued(queue) == 1);
    Environment.SetEnvironmentVariable("http_proxy", server);
    // Reopening with the same folder and the real server sends the queued sound at start, so the
    // count drops to 0.
    Open("queue-a", sameFolder: true);
    Until(() => Queued(queue) == 0);
    Assert.Equal(0x11, BitConverter.ToInt16(Call("sound/1"), 20));
    Assert.Equal(0, Settings.RecordTokenCount);
    Dismiss("Initializing");  // the sync popup of a returning user
    RecordAndStop();
    Tap("RecordBtn");
    Until(() => Shows("Upload Tokens_Popup"));
    Assert.Equal("not found", Encoding.ASCII.GetString(Call("sound/2")));
  }

  // The count at the head of the queue file (-1 while absent or being written).
  static int Queued(string file)
  {
    byte[] b = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
    // Under four bytes gives -1, so the waits for 1 or 0 keep going while the file is missing or
    // half-written.
    return b.Length < 4 ? -1 : BitConverter.ToInt32(b, 0);
  }

  static void Dismiss(string popup)
  {
    Wait(0.3f);  // until it has slid in
    // A tap on no element taps the popup away.
    Scene.Tap(null);
    Until(() => !Shows(popup));
  }

  // Records about half a second from the microphone and stops by a tap.
  internal static void RecordAndStop()
  {
    Tap("RecordBtn");
    Until(() => Shows("TextRecord: RECORDING"));
    Wait(0.5f);
    Tap("RecordBtn");
    // SUBMIT shows once the recording has stopped and waits to be sent.
    Until(() => Shows("TextRecord: SUBMIT"));
  }

  // Another device's sound (made by sox) straight into the server.
  internal static void UploadAs(string device)
  {
    // The uid credits the sound to the named device, and pool EN matches the pool that Open gives
    // the app.
    Call("upload?pool=EN&uid=" + device, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "sox_ima.wav")));
  }
}
