/*
 * Drives the app end to end as several devices sharing one server and checks the favourites list.
 * One device records and sends a sound, and another listens and rates it five stars, which adds it
 * to that device's list. The tests then rename, replay, restart, use the newest and reply buttons,
 * and confirm a delete. Each step waits on the app state or on text in Scene.Screen, so the order
 * of taps matters. RecordAndSend is also used by ShareTests.
 */
using UnityEngine;
using Xunit;

public class FavoritesTests : Harness
{
  [Fact]
  public void FiveStarRatingKeepsAFavouriteThatPlaysRenamesAndSurvivesARestart()
  {
    // A limit of one means the first rating fills the list, so the near-limit warning shows at
    // once and the later rating of sound 2 cannot add a second entry.
    Options.MaxFavorites = 1;
    Device("fav-a");
    RecordAndSend(false);
    Device("fav-b");
    ListenAndRate5();
    Assert.Contains("LimitisAlmostReached", Scene.Screen());
    Until(() => Shows("VOXX01/PlayButton/Button") && Shows("FavoritesAmount: (1/1)"));
    Assert.DoesNotContain("VOXX01/NewestVoxxButton", Scene.Screen());  // the server: nothing new from fav-a
    Wait(1f);
    Tap("CloseFavoritesBtn");
    Until(() => !Shows("VOXX01"));
    Tap("UI Root/MainScreen/FavoritesBtn");
    Until(() => Shows("VOXX01/PlayButton/Button"));
    // The typed name becomes the row's label, which is why the paths after the restart start with
    // NEWNAME.
    Assert.True(Scene.Type("VOXX01/VoxxName", "NEWNAME"));
    Tap("VOXX01/PlayButton/Button");
    Until(() => Settings.AppState == TheSoundAppState.Playing);
    // fav-b has now spent two listen tokens, one in ListenAndRate5 and one for this replay.
    Assert.Contains("ListenCounter/4: 8", Scene.Screen());  // served again by the server
    Until(() => Settings.AppState == TheSoundAppState.Idle);
    // Without this save, the renamed entry would not come back when fav-b reopens its folder
    // below.
    EngineLoop.Pause(true);  // saves the list

    Device("fav-a");
    // fav-a's second upload becomes sound 2, the newest sound from the favourite's owner.
    RecordAndSend(false);
    Device("fav-b", true);
    Tap("UI Root/MainScreen/FavoritesBtn");
    Until(() => Shows("NEWNAME/NewestVoxxButton"));
    Tap("NEWNAME/NewestVoxxButton");
    Until(() => Settings.AppState == TheSoundAppState.Playing);
    // The newest button plays sound 2, not the saved sound 1.
    Assert.Equal("2", TheSoundApp.Instance.CurrentClipVoxxId);
    Until(() => Settings.AppState == TheSoundAppState.Idle);
    // Once the newest sound has been heard, its button is gone.
    Assert.DoesNotContain("NewestVoxxButton", Scene.Screen());
    Rate5();
    Until(() => Shows("LimitsReached"));
    // The list is full, so rating sound 2 leaves the count at one.
    Assert.Contains("FavoritesAmount: (1/1)", Scene.Screen());
  }

  [Fact]
  public void AReplyFromTheListComesBackAsRandomReplyAndDeleteAsksFirst()
  {
    Device("fav-a");
    RecordAndSend(false);
    Device("fav-b");
    ListenAndRate5();
    // Saves fav-b's list before the switch to fav-c, because fav-b reopens its own folder later.
    EngineLoop.Pause(true);
    Device("fav-c");
    ListenAndRate5();
    // fav-c has not replied yet, so no reply button shows.
    Assert.DoesNotContain("GetRandomReplyButton", Scene.Screen());
    Tap("VOXX01/ReplyButton/Button");
    RecordAndSend(true);  // uploaded as a reply to sound 1

    Device("fav-b", true);
    Tap("UI Root/MainScreen/FavoritesBtn");
    Until(() => Shows("VOXX01/GetRandomReplyButton"));
    Tap("VOXX01/GetRandomReplyButton");
    Until(() => Settings.AppState == TheSoundAppState.Playing);
    // The random reply is fav-c's upload, the second sound on the server.
    Assert.Equal("fav-c", TheSoundApp.Instance.CurrentClipUserId);
    Assert.Equal("2", TheSoundApp.Instance.CurrentClipVoxxId);
    Until(() => Settings.AppState == TheSoundAppState.Idle);

    Tap("UI Root/MainScreen/FavoritesBtn");
    Wait(1f);
    Tap("VOXX01/DeleteButton/Button");
    Until(() => Shows("DeletePopup"));
    // BtnRight cancels and the entry stays; BtnLeft, tapped below, confirms the delete.
    Tap("DeletePopup/PopupBackground/BtnRight");
    Until(() => !Shows("DeletePopup"));
    Assert.Contains("VOXX01/PlayButton/Button", Scene.Screen());
    Tap("VOXX01/DeleteButton/Button");
    Until(() => Shows("DeletePopup"));
    Tap("DeletePopup/PopupBackground/BtnLeft");
    Until(() => Shows("NoFavoritesHelp") && !Shows("VOXX01"));
    Assert.Contains("FavoritesAmount: (0/10)", Scene.Screen());
  }

  // A device opens the app (new, or again with its data) and waits for the sync; a returning
  // device taps away the sync popup.
  void Device(string name, bool again = false)
  {
    if (again)
      Open(name, true);
    else
      OpenAccepted(name);
    // A new device has no sync popup, so it returns here.
    Synced();
    if (!again)
      return;
    Wait(0.5f);
    Scene.Tap(null);
    Until(() => !Shows("Initializing"));
  }


  void ListenAndRate5()
  {
    Tap("ListenBtn");
    // Waiting for Playing first matters, because the app starts Idle and waiting for Idle alone
    // would pass at once.
    Until(() => Settings.AppState == TheSoundAppState.Playing);
    Until(() => Settings.AppState == TheSoundAppState.Idle);
    Rate5();
    // The rated sound shows up as the first row of the favourites list.
    Until(() => Shows("VOXX01/VoxxName"));
  }

  void Rate5()
  {
    Tap("RateBtn");
    Until(() => Shows("RatingPanel/Star5"));
    Tap("BottomSlideplate/RatingPanel/Star5");
  }

  // Records a short sound and sends it (a reply: its recording was started from the list; also
  // used by ShareTests).
  internal static void RecordAndSend(bool reply)
  {
    if (!reply)
      Tap("RecordBtn");
    // In a reply, the reply button has already started the recording, so only the stop and submit
    // taps follow.
    Until(() => Settings.AppState == (reply ? TheSoundAppState.RecordingReply : TheSoundAppState.Recording));
    // Leaves the recording some length before the stop tap.
    Wait(0.3f);
    Tap("RecordBtn");
    Until(() => Settings.AppState == (reply ? TheSoundAppState.ReplyReady : TheSoundAppState.Ready));
    Tap("RecordBtn");
    Until(() => Settings.AppState == TheSoundAppState.Idle);
  }
}
