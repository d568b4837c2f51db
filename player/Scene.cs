// Stand-in for the Unity scene and its loading: builds in code the one scene the scripts expect
// (every object, component and inspector value), registers the prefabs that Resources.Load returns,
// and wires what the scene's inspector would wire. It also gives player/ and the tests the same
// taps and the same view of the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Build keeps no references in fields. Tap, Type and Screen later reach the scene only through
/// GameObject.Find, GetComponent and the scene's object list, so they act on whatever is active
/// when they are called.
/// </summary>
public static class Scene
{
  // Names that TheSoundApp.Update compares after a raycast; these objects carry a collider only.
  static readonly string[] RaycastNames = { "ListenBtn", "RecordBtn", "1.Record_Replay", "1.Record_Delete", "Autoplay" };

  /// <summary>
  /// All objects are made first and the inspector references are assigned after them.
  /// EngineLoop.StartScene comes last, so every field a script reads is set before it runs. Most
  /// builders return what they made, so one expression can create, hide and configure an object.
  /// </summary>
  public static void Build()
  {
    // Reset runs and Loading is set before any object of the scene or of the prefabs is created.
    EngineLoop.Reset();
    EngineLoop.Loading = true;

    // The prefab roots are created here, ahead of the camera and every scene object.
    RegisterPrefabs();

    GameObject cam = Obj(null, "Main Camera", typeof(Camera));
    // Unity's Camera.main looks for this tag. At z = -8 the camera sits in front of the objects
    // left at the origin.
    cam.tag = "MainCamera";
    cam.transform.position = new Vector3(0f, 0f, -8f);
    // A disabled tween holds still until a script enables it.
    Add<TweenPosition>(cam, t => t.enabled = false);

    // These objects are looked up later by name: sound_slide and sound_tap are found with
    // GameObject.Find when OptionsManager and HelpOption are wired, so they must exist and be
    // active by then.
    foreach (string s in new[] { "sound_key", "sound_bip", "sound_slide", "sound_tap", "sound_paper", "intro_sound" })
      Obj(null, s, typeof(AudioSource));

    // TheSoundApp comes first: its Start loads the texts that the other scripts' Start show.
    TheSoundApp app = Add<TheSoundApp>(Obj(null, "TheSoundApp", typeof(AudioSource)));
    // Each manager's object is named after its type and carries that type, e.g. an object
    // "SoundManager" with a SoundManager component.
    foreach (Type t in new[] { typeof(Translator), typeof(SocialManager), typeof(SoundManager), typeof(AudioQueue) })
      Obj(null, t.Name, t);
    Obj(null, "InternetReachabilityVerifier", typeof(InternetReachabilityVerifier));
    // Three popup scripts share one object; the wiring below gets each one back with GetComponent.
    GameObject popups = Obj(null, "Popups", typeof(EulaPopup), typeof(BannedPopup), typeof(ReportPopup));
    GameObject post = Obj(null, "1.PostManager", typeof(PostReport), typeof(PostRating), typeof(PostShare),
      typeof(PostSocialListen), typeof(PostSocialSound), typeof(ReplaySound));
    GameObject options = Obj(null, "OptionsManager", typeof(OptionsManager), typeof(InfoOption), typeof(SharingOption),
      typeof(HelpOption), typeof(ThemeOption), typeof(MoreOption), typeof(LanguageManager));
    Obj(null, "2.Title");

    // ---- NGUI: main screen buttons, favourites screen, popup panel
    UIRoot uiRoot = Add<UIRoot>(Obj(null, "UI Root"), r => r.activeHeight = 800);
    GameObject mainScreen = Obj(uiRoot.gameObject, "MainScreen");
    GameObject indicators = Obj(mainScreen, "ConnectionIndicators");
    GameObject favScreen = Obj(uiRoot.gameObject, "FavoritesScreen");
    // Grid sits under the scroll view, which sits under FavoritesScreen; the grid object is later
    // handed to FavoritesManager as _gridGO.
    GameObject grid = Obj(Obj(favScreen, "Favorites Scroll View", typeof(UIScrollView)), "Grid", typeof(UIGrid));
    Obj(favScreen, "FavoritesBackground");
    GameObject panels = Obj(favScreen, "Panels");
    GameObject top = Obj(panels, "BackgroundTopPart");
    // When enabled, the top part slides from one unit above to the origin in 0.3 s; the bottom
    // part below does the same from one unit below.
    Add<TweenPosition>(top, t => { t.enabled = false; t.from = new Vector3(0f, 1f, 0f); t.to = Vector3.zero; t.duration = 0.3f; });
    Obj(top, "FavoritesAmount", typeof(UILabel));
    GameObject bottom = Obj(panels, "BackgroundBottomPart");
    Add<TweenPosition>(bottom, t => { t.enabled = false; t.from = new Vector3(0f, -1f, 0f); t.to = Vector3.zero; t.duration = 0.3f; });
    // Hidden returns the same object, so it can be created, deactivated and passed on in one
    // expression. The help text is attached while the object is inactive.
    GameObject noFavorites = Hidden(Obj(favScreen, "NoFavoritesHelp", typeof(SimpleButton)));
    Help(noFavorites, "favhelp#", Text(noFavorites, "Text1"), Text(noFavorites, "Text2"));
    GameObject popupPanel = Obj(uiRoot.gameObject, "PopupPanel");
    Add<TweenAlpha>(Obj(popupPanel, "BlackBackground", typeof(UISprite)), t => t.enabled = false);

    // ---- the device: buttons, lights, texts and counters
    GameObject box = Obj(null, "Box");
    // These two have a collider for the raycast but no SimpleButton, so Screen lists them only
    // through RaycastNames.
    GameObject listen = Obj(box, "ListenBtn", typeof(MeshRenderer), typeof(BoxCollider));
    GameObject record = Obj(box, "RecordBtn", typeof(MeshRenderer), typeof(BoxCollider));
    foreach (string s in new[] { "TextPlay", "TextRecord", "TextCountDown", "TextCountDown1", "TextCountDown2", "TextCountDown3", "TextCountDown4" })
      Text(box, s);
    foreach (string s in new[] { "QuadLinePlay", "QuadLineRecord", "QuadLineReport", "QuadLineFacebook", "QuadCounter" })
      Obj(box, s, typeof(MeshRenderer));
    Add<Light>(Obj(box, "LightGreen"), l => l.intensity = 0f);
    Add<Light>(Obj(box, "LightRed"), l => l.intensity = 0f);
    Obj(box, "VuMeterHandle");
    GameObject speakerRing = Obj(box, "SpeakerRing");
    GameObject replayAction = Obj(box, "1.Record_Replay", typeof(BoxCollider));
    GameObject deleteAction = Obj(box, "1.Record_Delete", typeof(BoxCollider));
    Obj(box, "Autoplay", typeof(BoxCollider));
    GameObject background = Obj(box, "Background", typeof(MeshRenderer));
    GameObject recordCounter = Obj(box, "RecordCounter");
    GameObject listenCounter = Obj(box, "ListenCounter");
    // Each counter gets four TextMesh children named "1" to "4", e.g. Box/RecordCounter/3;
    // CounterManager is given the two parent transforms.
    foreach (GameObject counter in new[] { recordCounter, listenCounter })
      for (int i = 1; i <= 4; i++)
        Text(counter, i.ToString());
    GameObject smallRating = Obj(box, "SmallRating");
    // Index 0 holds SmallStar1 and index 4 holds SmallStar5; PostRating receives this array and
    // the overlays in the same order.
    Renderer[] smallStars = Enumerable.Range(1, 5).Select(i => Obj(smallRating, "SmallStar" + i, typeof(MeshRenderer)).GetComponent<Renderer>()).ToArray();
    GameObject[] starOverlays = Enumerable.Range(1, 5).Select(i => Obj(smallRating, "StarOverlay" + i, typeof(MeshRenderer))).ToArray();
    SimpleButton rateBtn = Btn(box, "RateBtn");
    SimpleButton reportBtn = Btn(box, "ReportBtn");
    // Only the report button starts inactive; the same button is given to both ReportPopup and
    // PostReport.
    reportBtn.gameObject.SetActive(false);
    // The extra name adds a MeshRenderer child called "Button" under the button.
    SimpleButton replayBtn = Btn(box, "ReplayBtn", "Button");
    SimpleButton shareListenBtn = Btn(box, "ShareListenBtn", "Button");
    SimpleButton shareRecordBtn = Btn(box, "ShareRecordBtn", "Button");
    SimpleButton optionsBtn = Btn(box, "OptionsBtn", "Button");

    // ---- the plates of OptionsManager: options or rating below, the chosen panel above
    GameObject bottomPlate = Hidden(Obj(null, "BottomSlideplate"));
    SimpleButton bottomSlideBtn = Btn(bottomPlate, "BottomSlideBtn");
    GameObject optionsObj = Obj(bottomPlate, "OptionsObj");
    // The order matters: indices 0 to 4 are assigned to Info, Sharing, Help, Theme and More on
    // OptionsManager further down.
    SimpleButton[] optionButtons = new[] { "InfoBtn", "SharingBtn", "HelpBtn", "ThemeBtn", "MoreBtn" }.Select(s => Btn(optionsObj, s, "Glow")).ToArray();
    GameObject ratingPanel = Hidden(Obj(bottomPlate, "RatingPanel"));
    // ButtonID runs 1 to 5 to match the names Star1 to Star5, so Star3 gets ID 3.
    RatingButton[] stars = Enumerable.Range(1, 5).Select(i => Add<RatingButton>(Obj(ratingPanel, "Star" + i, typeof(MeshRenderer)), b => b.ButtonID = i)).ToArray();
    SimpleButton confirmBtn = Btn(ratingPanel, "ConfirmRatingBtn");
    TextMesh ratingText = Text(ratingPanel, "RatingText");

    GameObject topPlate = Hidden(Obj(null, "TopSlideplate"));
    SimpleButton topSlideBtn = Btn(topPlate, "TopSlideBtn");
    GameObject infoObj = Hidden(Obj(topPlate, "InfoObj"));
    GameObject sharingObj = Hidden(Obj(topPlate, "SharingObj"));
    GameObject helpObj = Hidden(Obj(topPlate, "HelpObj"));
    GameObject themeObj = Hidden(Obj(topPlate, "ThemeObj"));
    GameObject moreObj = Hidden(Obj(topPlate, "MoreObj"));
    string[] themes = { "FineWood", "Submarine", "Diva", "Hacker" };
    // Five buttons: the four themes and then RandomBtn at index 4. ThemeResourceNames receives the
    // themes array alone, without "Random".
    SimpleButton[] themeButtons = themes.Concat(new[] { "Random" }).Select(s => Btn(themeObj, s + "Btn", "Led")).ToArray();

    // ---- help overlays
    GameObject firstHelp = Obj(null, "FirstHelp");
    GameObject firstScreen1 = Hidden(Obj(firstHelp, "FirstHelpScreen1", typeof(SimpleButton)));
    GameObject firstScreen2 = Hidden(Obj(firstHelp, "FirstHelpScreen2", typeof(SimpleButton)));
    // Text3 lives on the second screen but is given to the HelpText on the first, so that one
    // HelpText fills texts on both screens.
    Help(firstScreen1, "firsthelp#", Text(firstScreen1, "Text1"), Text(firstScreen1, "Text2"), Text(firstScreen2, "Text3"));
    GameObject shareHelp = Obj(null, "ShareHelp");
    GameObject shareScreen = Hidden(Obj(shareHelp, "ShareHelpScreen", typeof(SimpleButton)));
    Help(shareScreen, "sharehelp#", Text(shareScreen, "Text1"), Text(shareScreen, "Text2"));
    GameObject rateHelp = Hidden(Obj(null, "RateHelpScreen", typeof(SimpleButton)));
    Help(rateHelp, "ratehelp#", Text(rateHelp, "Text1"), Text(rateHelp, "Text2"));

    // ---- ads
    GameObject adsVoxxPanel = Hidden(Obj(null, "AdsVoxxPanel"));
    SimpleAds ads = Add<SimpleAds>(Obj(null, "SimpleAds"), a =>
    {
      a.Ads = new[] { Ad("ad1") };
      a.AdCamera = cam.GetComponent<Camera>();
      // The 1x1 textures only carry a name, here "close".
      a.CloseImage = Tex("close");
      a.BgOpacity = 0.8f;
    });
    SimpleAdsVoxx adsVoxx = Add<SimpleAdsVoxx>(Obj(null, "SimpleAdsVoxx"), a =>
    {
      a.Ads = new[] { Ad("advoxx1") };
      a.CompleteObject = adsVoxxPanel;
      a.AdBtn = Btn(adsVoxxPanel, "AdVoxxBtn");
      // Btn with no child names gives the button object no renderer of its own, so one is added
      // here.
      a.AdBtn.gameObject.AddComponent<MeshRenderer>();
      a.CloseBtn = Btn(adsVoxxPanel, "CloseVoxxBtn");
    });

    // ---- the inspector values
    PostShare share = post.GetComponent<PostShare>();
    PostRating rating = post.GetComponent<PostRating>();
    PostReport report = post.GetComponent<PostReport>();
    ReplaySound replay = post.GetComponent<ReplaySound>();
    OptionsManager optionsManager = options.GetComponent<OptionsManager>();
    EulaPopup eula = popups.GetComponent<EulaPopup>();

    // These assignments take the place of the inspector links; each target was created above.
    app.EulaPop = eula;
    app.BannedPop = popups.GetComponent<BannedPopup>();
    app.Social = post.GetComponent<PostSocialSound>();
    app.Rating = rating;
    app.Report = report;
    app.Replay = replay;
    app.Share = share;
    app.RatingObj = smallRating;
    app.SpeakerRing = speakerRing.transform;
    app.ListenTextures = Texs("listen");
    app.ListenObject = listen;
    app.RecordTextures = Texs("record");
    app.RecordObject = record;
    app.RecordReplayObject = replayAction;
    app.RecordDeleteObject = deleteAction;
    app.RecordShareObject = shareRecordBtn.gameObject;
    app.RateToFollowHelpScreen = rateHelp;

    // ButtonInfo pairs a button name with its caption.
    eula.AcceptButton = new ButtonInfo { Name = "AcceptBtn", Text = "ACCEPT" };
    eula.ReadButton = new ButtonInfo { Name = "ReadBtn", Text = "READ" };
    ReportPopup reportPopup = popups.GetComponent<ReportPopup>();
    reportPopup.ReportBtn = reportBtn;
    reportPopup.AcceptButton = new ButtonInfo { Name = "ReportBtn", Text = "REPORT" };
    reportPopup.CancelButton = new ButtonInfo { Name = "CancelBtn", Text = "CANCEL" };

    Add<SimpleHelp>(firstHelp, h =>
    {
      h.EulaPop = eula;
      h.HelpScreen = new[] { firstScreen1, firstScreen2 };
      // ScreenBtn is built from HelpScreen, so index i of both arrays refers to the same object.
      h.ScreenBtn = h.HelpScreen.Select(s => s.GetComponent<SimpleButton>()).ToArray();
      h.ArrowTemp1 = Hidden(Obj(firstHelp, "Arrow1"));
      h.ArrowTemp2 = Hidden(Obj(firstHelp, "Arrow2"));
    });
    SimpleHelp_Share helpShare = Add<SimpleHelp_Share>(shareHelp, h =>
    {
      h.HelpScreen = shareScreen;
      h.ScreenBtn = shareScreen.GetComponent<SimpleButton>();
    });

    Add<PopupManager>(Obj(null, "PopupManager"), p => p._uiRoot = uiRoot);
    FavoritesManager favorites = Add<FavoritesManager>(Obj(null, "FavoritesManager"), f =>
    {
      f._gridGO = grid;
      f._noFavoritesHelpScreen = noFavorites;
    });
    // UIBtn wires the click first; the disabled tween is then added to the same button object.
    Add<TweenPosition>(UIBtn(mainScreen, "FavoritesBtn", favorites, "OnShowFavoritesClicked").gameObject, t => t.enabled = false);
    UIBtn(bottom, "CloseFavoritesBtn", favorites, "OnQuitFavoritesClicked");

    // The initializer sets _theSoundApp right after AddComponent, before the indicator fields are
    // assigned on the following lines.
    ConnectionRate connection = Add<ConnectionRate>(Obj(null, "ConnectionRate"), c => c._theSoundApp = app);
    // Only NoConnection starts active, so at first Screen lists it alone under the connection
    // icon.
    connection.NoConnection = Obj(indicators, "NoConnection");
    connection.CarrierConnection = Hidden(Obj(indicators, "CarrierConnection"));
    connection.LocalConnection = Hidden(Obj(indicators, "LocalConnection"));

    Add<CounterManager>(Obj(null, "CounterManager"), c =>
    {
      c.RecordCounter = recordCounter.transform;
      c.ListenCounter = listenCounter.transform;
    });

    report.Report = reportPopup;
    report.ReportBtn = reportBtn;

    rating.RateBtn = rateBtn;
    rating.Options = optionsManager;
    rating.Text = ratingText;
    rating.StarButtons = stars;
    rating.StarOverlayButtons = starOverlays;
    rating.SmallStars = smallStars;
    rating.StarTextures = Texs("star");
    rating.ConfirmBtn = confirmBtn.gameObject;

    share.ShareListenBtn = shareListenBtn;
    share.ShareRecordBtn = shareRecordBtn;
    share.Options = optionsManager;

    PostSocialListen socialListen = post.GetComponent<PostSocialListen>();
    socialListen.FacebookBtn = Btn(box, "ListenFacebookBtn");
    socialListen.TwitterBtn = Btn(box, "ListenTwitterBtn");
    PostSocialSound socialSound = post.GetComponent<PostSocialSound>();
    socialSound.FacebookBtn = Btn(box, "SoundFacebookBtn", "Button");
    socialSound.TwitterBtn = Btn(box, "SoundTwitterBtn", "Button");
    socialSound._Textures = Texs("social");

    replay.Source = app.GetComponent<AudioSource>();
    replay.ReplayButton = replayBtn;

    optionsManager.SlideSource = GameObject.Find("sound_slide").GetComponent<AudioSource>();
    optionsManager.OptionsBtn = optionsBtn;
    optionsManager.OptionsObj = optionsObj;
    optionsManager.InfoBtn = optionButtons[0];
    optionsManager.InfoObj = infoObj;
    optionsManager.SharingBtn = optionButtons[1];
    optionsManager.SharingObj = sharingObj;
    optionsManager.HelpBtn = optionButtons[2];
    optionsManager.HelpObj = helpObj;
    optionsManager.ThemeBtn = optionButtons[3];
    optionsManager.ThemeObj = themeObj;
    optionsManager.MoreBtn = optionButtons[4];
    optionsManager.MoreObj = moreObj;
    optionsManager.RatingObj = ratingPanel;
    optionsManager.TopSlideplate = topPlate.transform;
    optionsManager.TopSlideBtn = topSlideBtn;
    // Both plates slide by 2 units.
    optionsManager.TopSlideDistance = 2f;
    optionsManager.BottomSlideplate = bottomPlate.transform;
    optionsManager.BottomSlideBtn = bottomSlideBtn;
    optionsManager.BottomSlideDistance = 2f;
    optionsManager.Share = share;

    InfoOption info = options.GetComponent<InfoOption>();
    info.NeuroBtn = Btn(infoObj, "NeuroBtn");
    info.NewsBtn = Btn(infoObj, "NewsBtn");
    info.SupportBtn = Btn(infoObj, "SupportBtn");
    info.Text = Text(infoObj, "InfoText");
    info.Version = Text(infoObj, "VersionText");

    SharingOption sharing = options.GetComponent<SharingOption>();
    sharing.FacebookBtn = Btn(sharingObj, "SharingFacebookBtn");
    sharing.FacebookBtn.gameObject.AddComponent<MeshRenderer>();
    sharing.FacebookTextures = Texs("facebook");
    sharing.TwitterBtn = Btn(sharingObj, "SharingTwitterBtn");
    sharing.TwitterBtn.gameObject.AddComponent<MeshRenderer>();
    sharing.TwitterTextures = Texs("twitter");
    sharing.Text = Text(sharingObj, "SharingText");
    sharing.Share = share;
    sharing.HelpShare = helpShare;
    sharing.ClickBlocker = Obj(sharingObj, "ClickBlocker");

    HelpOption help = options.GetComponent<HelpOption>();
    help.Options = optionsManager;
    help.TapBtn = Btn(helpObj, "HelpTapBtn");
    help.TapSource = GameObject.Find("sound_tap").GetComponent<AudioSource>();
    help.Text = Text(helpObj, "HelpOptionText");
    help.HelpObj = helpObj.transform;
    // Three slides and three dots, named Slide1 to Slide3 and Dot1 to Dot3, sharing the same
    // index.
    help.Slides = Enumerable.Range(1, 3).Select(i => Obj(helpObj, "Slide" + i)).ToArray();
    help.Dots = Enumerable.Range(1, 3).Select(i => Obj(helpObj, "Dot" + i, typeof(MeshRenderer))).ToArray();
    help.DotTextures = Texs("dot");

    ThemeOption theme = options.GetComponent<ThemeOption>();
    theme.FineWoodBtn = themeButtons[0];
    theme.SubmarineBtn = themeButtons[1];
    theme.DivaBtn = themeButtons[2];
    theme.HackerBtn = themeButtons[3];
    theme.RandomBtn = themeButtons[4];
    theme.ThemeResourceNames = themes;
    theme.LedTextures = Texs("led");
    theme.Background = background.GetComponent<Renderer>();
    // The material is made with a null shader, cast so the Shader constructor is the one chosen.
    theme.FavoriteBackgroundMaterial = new Material((Shader)null);
    theme.Text = Text(themeObj, "ThemeText");

    MoreOption more = options.GetComponent<MoreOption>();
    more.iOSStoreUrl = "http://store.example/ios";
    more.AndroidStoreUrl = "http://store.example/android";
    more.AdBtn = Btn(moreObj, "MoreAdBtn");
    more.Text = Text(moreObj, "MoreText");

    LanguageManager language = options.GetComponent<LanguageManager>();
    language.DutchButton = Btn(box, "DutchBtn", "Button");
    language.EnglishButton = Btn(box, "EnglishBtn", "Button");

    // Nothing in the scripts starts the ads; these two buttons show them.
    UIBtn(mainScreen, "AdsBtn", ads, "Initialize", "ShowAd");
    UIBtn(mainScreen, "AdsVoxxBtn", adsVoxx, "Initialize", "ShowAd");

    // Called only after every reference above is set.
    EngineLoop.StartScene();
  }

  // The popup of PopupManager and the two favourite cells of FavoritesManager (the first cell
  // uses the dummy).
  static void RegisterPrefabs()
  {
    // PopupLine in Screen reads this layout: a PopupBackground child holding a Message label, and
    // buttons that each have a UILabel in their children.
    GameObject popup = Obj(null, "PopupNGUI");
    GameObject background = Obj(popup, "PopupBackground", typeof(BoxCollider));
    Add<UISprite>(background, b => b.height = 200);
    Obj(background, "Message", typeof(UILabel));
    foreach (string s in new[] { "BtnLeft", "BtnRight", "BtnMiddle" })
      Obj(UIBtn(background, s, null).gameObject, "Label", typeof(UILabel));
    // The key is the path that Resources.Load is asked for.
    EngineLoop.RegisterPrefab("Prefabs/PopupNGUI", popup);

    EngineLoop.RegisterPrefab("Prefabs/FavoriteVoxx", FavoriteCell("FavoriteVoxx"));
    EngineLoop.RegisterPrefab("Prefabs/FavoriteVoxxDummy", FavoriteCell("FavoriteVoxxDummy"));
  }

  static GameObject FavoriteCell(string name)
  {
    GameObject cell = Obj(null, name, typeof(Favorite));
    // Background carries a UITexture 160 high and a UIDragScrollView.
    Add<UITexture>(Obj(cell, "Background", typeof(UIDragScrollView)), t => t.height = 160);
    foreach (string s in new[] { "PlayButton", "DeleteButton", "ReplyButton" })
      UIBtn(Obj(cell, s), "Button", null);
    Obj(UIBtn(cell, "NewestVoxxButton", null).gameObject, "NewestTxt", typeof(UISprite));
    Obj(UIBtn(cell, "GetRandomReplyButton", null).gameObject, "ReVoxxTxt", typeof(UISprite));
    UIBtn(cell, "RemoveCellBtn", null).gameObject.AddComponent<UISprite>();
    // VoxxName carries a UIInput, so it is the cell object that Scene.Type can fill by path.
    Obj(cell, "VoxxName", typeof(BoxCollider), typeof(UILabel), typeof(UIInput));
    Hidden(Obj(cell, "HelpScreenSprites"));
    return cell;
  }

  // ---- small builders

  static GameObject Obj(GameObject parent, string name, params Type[] components)
  {
    // GameObject's constructor adds each listed component type. A null parent leaves the object as
    // a root.
    var go = new GameObject(name, components);
    if (parent != null)
      go.transform.parent = parent.transform;
    return go;
  }

  static T Add<T>(GameObject go, Action<T> init = null) where T : Component
  {
    // The initializer runs at once on the new component, before the caller's next statement.
    T c = go.AddComponent<T>();
    if (init != null)
      init(c);
    return c;
  }

  static GameObject Hidden(GameObject go)
  {
    go.SetActive(false);
    return go;
  }

  // A SimpleButton (its collider comes with it) with child renderers such as "Button", "Glow", "Led".
  static SimpleButton Btn(GameObject parent, string name, params string[] rendererChildren)
  {
    // Each name in rendererChildren becomes a child with a MeshRenderer. The component is
    // returned, so callers use .gameObject to reach the object.
    GameObject go = Obj(parent, name, typeof(SimpleButton));
    foreach (string child in rendererChildren)
      Obj(go, child, typeof(MeshRenderer));
    return go.GetComponent<SimpleButton>();
  }

  // An NGUI button whose onClick calls the target's methods in turn.
  static UIButton UIBtn(GameObject parent, string name, MonoBehaviour target, params string[] methods)
  {
    UIButton button = Obj(parent, name, typeof(BoxCollider), typeof(UIButton)).GetComponent<UIButton>();
    foreach (string method in methods)
      button.onClick.Add(new EventDelegate(target, method));
    return button;
  }

  static TextMesh Text(GameObject parent, string name)
  {
    return Obj(parent, name, typeof(MeshRenderer), typeof(TextMesh)).GetComponent<TextMesh>();
  }

  static void Help(GameObject screen, string xmlTag, params TextMesh[] texts)
  {
    Add<HelpText>(screen, h =>
    {
      h.HelpXmlTag = xmlTag;
      h.HelpTexts = texts;
    });
  }

  static Texture Tex(string name)
  {
    // For example, Texs("star") gives star_off at index 0 and star_on at index 1.
    return new Texture2D(1, 1) { name = name };
  }

  // [0] off, [1] on.
  static Texture[] Texs(string name)
  {
    return new[] { Tex(name + "_off"), Tex(name + "_on") };
  }

  static AdInfo Ad(string name)
  {
    // Both platform links are built from the same name.
    return new AdInfo { Image = Tex(name), Android_Url = "http://ads.example/" + name, iOS_Url = "http://ads.example/" + name };
  }

  // ---- what player/ and the tests do with the scene

  // A tap on the active object found by name or path (null or empty: a tap on empty space); an
  // NGUI button on it gets its click. Returns the object, or null when there is none.
  public static GameObject Tap(string path)
  {
    // A null or empty path sends a tap on empty space and returns null; Program reports "no active
    // object" only for a non-empty name, so a bare "tap" prints nothing.
    if (string.IsNullOrEmpty(path))
    {
      EngineLoop.Tap(null);
      return null;
    }
    // GameObject.Find returns only active objects, and a name containing "/" is taken as a path,
    // so a hidden object counts as missing.
    GameObject go = GameObject.Find(path);
    if (go == null)
      return null;
    EngineLoop.Tap(go);
    UIButton button = go.GetComponent<UIButton>();
    // The tap goes to EngineLoop first. The NGUI OnClick follows only when the object has an
    // enabled UIButton.
    if (button != null && button.enabled)
      UICamera.Notify(go, "OnClick", null);
    return go;
  }

  // Types the text into the UIInput of the object and submits it; false when there is none.
  public static bool Type(string path, string text)
  {
    GameObject go = GameObject.Find(path);
    UIInput input = go != null ? go.GetComponent<UIInput>() : null;
    if (input == null)
      return false;
    // The value is set before Submit, so the submit sees the new text.
    input.value = text;
    input.Submit();
    return true;
  }

  // What a person would see: the texts, the popups (bottom to top), the buttons, the lit lights
  // and the connection icon.
  public static string Screen()
  {
    // One list per section, printed in this order.
    var texts = new List<string>();
    var popups = new List<string>();
    var buttons = new List<string>();
    var lights = new List<string>();
    var icons = new List<string>();
    foreach (GameObject go in ActiveObjects())
    {
      string path = PathOf(go);
      Transform parent = go.transform.parent;
      // Only direct children of PopupPanel, except BlackBackground, become popup lines. Anything
      // whose path contains "PopupPanel/" is then skipped, so popup contents never appear as texts
      // or buttons; PopupPanel itself still passes, since its path ends at its own name.
      if (parent != null && parent.name == "PopupPanel" && go.name != "BlackBackground")
        popups.Add(PopupLine(go));
      if (path.Contains("PopupPanel/"))
        continue;
      TextMesh mesh = go.GetComponent<TextMesh>();
      UILabel label = go.GetComponent<UILabel>();
      // A TextMesh is read before a UILabel; an object whose text is null or empty is not listed.
      string text = mesh != null ? mesh.text : label != null ? label.text : null;
      if (!string.IsNullOrEmpty(text))
        texts.Add(path + ": " + OneLine(text));
      SimpleButton simple = go.GetComponent<SimpleButton>();
      UIButton button = go.GetComponent<UIButton>();
      UIWidget widget = go.GetComponent<UIWidget>();
      // An object with no UIWidget counts as seen; a widget counts only while its colour alpha is
      // above zero.
      bool seen = widget == null || widget.color.a > 0f;
      // An object is listed if it has an enabled SimpleButton, or an enabled, clickable and seen
      // UIButton, or one of the raycast names together with a collider, such as Box/ListenBtn.
      if ((simple != null && simple.enabled) || (button != null && button.enabled && button.isEnabled && seen)
          || (RaycastNames.Contains(go.name) && go.GetComponent<Collider>() != null))
        buttons.Add(path);
      if (parent != null && parent.name == "ConnectionIndicators")
        icons.Add(path);
      Light light = go.GetComponent<Light>();
      // Only lit lights count, printed with two decimals in the invariant culture, e.g. 0.5
      // becomes "0.50".
      if (light != null && light.enabled && light.intensity > 0f)
        lights.Add(path + " " + light.intensity.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
    }
    // Every section prints its title line even when it has no entries.
    var sb = new StringBuilder();
    Section(sb, "texts", texts);
    Section(sb, "popups", popups);
    Section(sb, "buttons", buttons);
    Section(sb, "lights", lights);
    Section(sb, "connection icon", icons);
    return sb.ToString();
  }

  static string PopupLine(GameObject popup)
  {
    var sb = new StringBuilder(popup.name);
    // FindChild looks only at direct children.
    Transform background = popup.transform.FindChild("PopupBackground");
    Transform message = background != null ? background.FindChild("Message") : null;
    if (message != null)
      sb.Append(": " + OneLine(message.GetComponent<UILabel>().text));
    if (background != null)
      foreach (Transform child in background)
      {
        // Inactive children and children without a UIButton are skipped. A kept button is written
        // as [path: caption], the caption coming from a UILabel found in its children.
        if (!child.gameObject.activeInHierarchy || child.GetComponent<UIButton>() == null)
          continue;
        UILabel label = child.GetComponentInChildren<UILabel>();
        sb.Append("  [" + PathOf(child.gameObject) + (label != null ? ": " + OneLine(label.text) : "") + "]");
      }
    return sb.ToString();
  }

  static void Section(StringBuilder sb, string title, List<string> lines)
  {
    sb.AppendLine(title + ":");
    foreach (string line in lines)
      sb.AppendLine("  " + line);
  }

  static string OneLine(string text)
  {
    // CR is dropped and LF becomes a backslash and an n, so "a\r\nb" prints as a\nb on one line.
    return text.Replace("\r", "").Replace("\n", "\\n");
  }

  // Active scene objects, each root in turn, parents before their children.
  static IEnumerable<GameObject> ActiveObjects()
  {
    var stack = new Stack<GameObject>();
    // FindObjectsOfType returns only active objects, so hidden roots such as BottomSlideplate are
    // left out. The roots are pushed in reverse so the first one found is popped first.
    foreach (GameObject root in Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().Where(g => g.transform.parent == null).Reverse())
      stack.Push(root);
    while (stack.Count > 0)
    {
      GameObject go = stack.Pop();
      yield return go;
      // Transform enumerates its children only as a non-generic IEnumerable, hence the Cast. They
      // are pushed in reverse so they come out in sibling order. A child whose activeSelf is true,
      // under a parent that was yielded, is active in the hierarchy.
      foreach (Transform child in go.transform.Cast<Transform>().Reverse())
        if (child.gameObject.activeSelf)
          stack.Push(child.gameObject);
    }
  }

  static string PathOf(GameObject go)
  {
    // The path grows toward the root, e.g. "1" becomes "RecordCounter/1" and then
    // "Box/RecordCounter/1".
    string path = go.name;
    for (Transform t = go.transform.parent; t != null; t = t.parent)
      path = t.name + "/" + path;
    return path;
  }
}
