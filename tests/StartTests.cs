/*
 * Checks a fresh first run: accepting the terms stores eula_accepted, the help appears, and seven
 * listen tokens sync from the server.
 */
using UnityEngine;
using Xunit;

public class StartTests : Harness
{
  [Fact]
  public void FirstRunShowsTermsThenHelpAndSyncsTokens()
  {
    Options.ListenMax = 7;
    Open("start-a");
    Until(() => Shows("Eula_Popup"));
    Tap("Eula_Popup/PopupBackground/BtnLeft");
    Until(() => Shows("FirstHelpScreen1"));
    Assert.Equal(1, PlayerPrefs.GetInt("eula_accepted"));
    Assert.Equal(7, Settings.ListenTokenCount);
    Assert.Contains("ListenCounter/4: 7", Scene.Screen());
  }
}
