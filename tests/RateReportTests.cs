/*
 * Tests rating and reporting a sound uploaded by another device. The first listen shows the rating
 * help, a five-star rating is confirmed and adds a favourite, and the server's reply for that
 * sound carries the owner and the rating. Two reports ban the owner. A queue file written by hand
 * is then emptied instead of sent, and a new recording is refused.
 */
using System.Text;
using UnityEngine;
using Xunit;

public class RateReportTests : Harness
{
  [Fact]
  public void FirstListenHelpsAndFiveStarsAreStoredAndKept()
  {
    ListenRecordTests.UploadAs("rate-a");
    OpenAccepted("rate-b");
    Listen();
    Tap("RateHelpScreen");
    Until(() => !Shows("RateHelpScreen"));
    Tap("RateBtn");
    Until(() => Shows("RatingPanel/Star5"));
    Tap("BottomSlideplate/RatingPanel/Star5");
    Until(() => Shows("RatingText: " + Data.GetRatingSuccess()));
    Until(() => Shows("FavoritesAmount: (1/10)") && Shows("VOXX01"));
    // the server keeps the rating: it comes back with the sound
    byte[] reply = Call("voxx?uid=rate-b&voxx_id=1");
    // Skips the field whose length byte sits at offset 14, then reads the owner as a
    // length-prefixed string, followed by the rating digit. For example, reply[14] = 3 gives at =
    // 18.
    int at = 14 + 1 + reply[14];
    Assert.Equal("rate-a", Encoding.ASCII.GetString(reply, at + 1, reply[at]));
    Assert.Equal((byte)'5', reply[at + 1 + reply[at]]);
  }

  [Fact]
  public void ReportsBanTheOwnerWhoseQueueIsClearedAndSendRefused()
  {
    // The app's report counts once and the direct call below counts twice, which reaches the ban.
    Options.BanAfter = 2;
    ListenRecordTests.UploadAs("ban-a");
    OpenAccepted("ban-r1");
    Listen();
    Tap("ReportBtn");
    Until(() => Shows("Eula_Popup"));
    Tap("Eula_Popup/PopupBackground/BtnLeft");
    Until(() => Shows("Report Sent_Popup"));
    // After a report, the button is gone for this sound.
    Assert.DoesNotContain("ReportBtn", Scene.Screen());
    Assert.Equal("OK", Encoding.ASCII.GetString(Call("report?uid=ban-r2&voxx_id=1")));
    // the owner comes back with a sound still queued from before the ban
    Open("ban-a");
    string queue = Path.Combine(Application.persistentDataPath, "soundqueue.vx");
    byte[] wav = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "sox_ima.wav"));
    Directory.CreateDirectory(Application.persistentDataPath);
    // Writes a count of one, then the length, then the WAV bytes, the layout whose head Queued
    // reads.
    File.WriteAllBytes(queue, BitConverter.GetBytes(1).Concat(BitConverter.GetBytes(wav.Length)).Concat(wav).ToArray());
    Until(() => Shows("Eula_Popup"));
    Tap("Eula_Popup/PopupBackground/BtnLeft");
    Until(() => Shows("FirstHelpScreen1"));
    Tap("FirstHelpScreen1");
    Until(() => Shows("FirstHelpScreen2"));
    Tap("FirstHelpScreen2");
    // Only the four-byte count is left, so the queued sound was dropped, and sound 2 below was
    // never stored.
    Until(() => AudioQueue.Instance.SoundQueue.Count == 0 && File.ReadAllBytes(queue).Length == 4);
    ListenRecordTests.RecordAndStop();
    Tap("RecordBtn");
    Until(() => Shows("Banned_Popup"));
    Assert.Equal("not found", Encoding.ASCII.GetString(Call("sound/2")));
  }

  static void Listen()
  {
    Tap("ListenBtn");
    Until(() => Shows("TextPlay: PLAYING"));
    // The help screen comes only after this first listen.
    Until(() => Shows("TextPlay: LISTEN") && Shows("RateHelpScreen"));
  }
}
