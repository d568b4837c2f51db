/*
 * Runs the options menu: a bottom plate that slides up with the options buttons or a rating
 * prompt, and a top plate that slides down with one content panel such as info, sharing, help,
 * theme or more. Every slide goes through PopupAnim, which sets a shared animating flag that most
 * entry points check, so taps are ignored while a plate moves. The current top panel and whether
 * the top plate is out are tracked so that switching panels first slides the old one away, then
 * brings the new one in. The selected button's glow pulses until a later action clears the fade
 * flag.
 */
using UnityEngine;
using System.Collections;

public class OptionsManager : MonoBehaviour
{
  public AudioSource SlideSource;
  
  public SimpleButton OptionsBtn;
  public GameObject OptionsObj;
  
  public SimpleButton InfoBtn;
  public GameObject InfoObj;
  
  public SimpleButton SharingBtn;
  public GameObject SharingObj;
  
  public SimpleButton HelpBtn;
  public GameObject HelpObj;
  
  public SimpleButton ThemeBtn;
  public GameObject ThemeObj;
  
  public SimpleButton MoreBtn;
  public GameObject MoreObj;
  
  public GameObject RatingObj;
  
  public Transform TopSlideplate;
  public SimpleButton TopSlideBtn;
  public float TopSlideDistance = 0;
  
  public Transform BottomSlideplate;
  public SimpleButton BottomSlideBtn;
  public float BottomSlideDistance = 0;
  
  public PostShare Share;
  
  public float SlideSpeed = 10f;
  public float FadeSpeed = 0.5f;
  
  /// <summary>
  /// Top panel shown or being brought in; null when none is open.
  /// </summary>
  private GameObject _CurrentActiveObj = null;
  /// <summary>
  /// Set when a top slide that keeps its content starts, and cleared when a top slide hides its
  /// content.
  /// </summary>
  private bool _TopPlateEnabled = false;
  
  /// <summary>
  /// Keeps the GlowFade loop running; clearing it ends the pulse and restores the glow's saved
  /// colour.
  /// </summary>
  private bool _CanFade = false;
  private bool _FadeIn = false;
  
  private Renderer _optionBtnRenderer;
  private GameObject _mainScreenUI;

  private bool _IsOptionsActive = false;
  private bool _IsAnimating = false;

  public bool IsOptionsActive
  {
    get { return _IsOptionsActive; }
  }

  public bool IsAnimating
  {
    get { return _IsAnimating; }
  }

  private bool _hasPlayedMovie = false;
    
  /// <summary>
  /// Hides the options button's visible child until the blink sequence toggles it, and caches the
  /// main screen UI that is hidden while a top panel is open.
  /// </summary>
  void Awake()
  {
    _optionBtnRenderer = OptionsBtn.transform.FindChild("Button").GetComponent<Renderer>();
    _optionBtnRenderer.enabled = false;
    _mainScreenUI = GameObject.Find("UI Root/MainScreen");
    _hasPlayedMovie = false;
  }
  
  /// <summary>
  /// Handlers are wired only after a one-second wait, so clicks in that first second do nothing.
  /// </summary>
  IEnumerator Start ()
  {
    yield return new WaitForSeconds(1f);
    OptionsObj.SetActive(false);
    
    SlideSource.volume = 0.2f;
    
    OptionsBtn.OnMouseClicked += OnOptionsClicked;
    InfoBtn.OnMouseClicked += OnInfoClicked;
    SharingBtn.OnMouseClicked += OnSharingClicked;
    HelpBtn.OnMouseClicked += OnHelpClicked;
    ThemeBtn.OnMouseClicked += OnThemeClicked;
    MoreBtn.OnMouseClicked += OnMoreClicked;
    TopSlideBtn.OnMouseClicked += OnTopClicked;
    BottomSlideBtn.OnMouseClicked += OnBottomClicked;
  }
  
  /// <summary>
  /// Skipped while a slide is running or when the rating content is already showing.
  /// </summary>
  public void ShowRating()
  {
    if(!_IsAnimating)
    {
      if(!RatingObj.activeInHierarchy)
      {
        StartCoroutine(PopupAnim(BottomSlideplate, RatingObj, BottomSlideDistance, SlideSpeed, true));
      }
    }
  }
  
  public void HideRating()
  {
    HidePlates();
  }
  
  /// <summary>
  /// Raises the bottom plate and lowers the top plate with the sharing panel at the same time; both
  /// coroutines set the shared animating flag.
  /// </summary>
  public void ShowSharingOptions()
  {
    if(!_IsAnimating)
    {
      StartCoroutine(PopupAnim(BottomSlideplate, OptionsObj, BottomSlideDistance, SlideSpeed, true));
      StartCoroutine(PopupAnim(TopSlideplate, SharingObj, TopSlideDistance, SlideSpeed, false, false, true));
      _CurrentActiveObj = SharingObj;
      _mainScreenUI.SetActive(false);
    }
  }
  
  public void ShowHelpOptions()
  {
    if(!_IsAnimating)
    {
      StartCoroutine(PopupAnim(BottomSlideplate, OptionsObj, BottomSlideDistance, SlideSpeed, true));
      StartCoroutine(PopupAnim(TopSlideplate, HelpObj, TopSlideDistance, SlideSpeed, false, false, true));
      _CurrentActiveObj = HelpObj;
      _mainScreenUI.SetActive(false);
    }
  }
  
  /// <summary>
  /// Only the top plate is slid up and hidden here; the bottom plate is left where it is.
  /// </summary>
  public void HideHelpOptions()
  {
    if(!_IsAnimating)
    {
      StartCoroutine(PopupAnim(TopSlideplate, HelpObj, TopSlideDistance, SlideSpeed, true, true, true));
      _CurrentActiveObj = null;
      _mainScreenUI.SetActive(true);
    }
  }
  
  #region Clicks
  private void OnTopClicked()
  {
    SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
    HidePlates();
  }
  
  private void OnBottomClicked()
  {
    SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
    HidePlates();
  }
  
  /// <summary>
  /// The bottom plate slides down with the options content if that is showing, otherwise with the
  /// rating content; the top panel is slid up and hidden; the sharing flags on Share are cleared
  /// even when a slide is running.
  /// </summary>
  private void HidePlates()
  {
    if(!_IsAnimating)
    {
      // Stops the selected button's glow pulse.
      _CanFade = false;

      if(OptionsObj != null && OptionsObj.activeSelf)
      {
        StartCoroutine(PopupAnim(BottomSlideplate, OptionsObj, BottomSlideDistance, SlideSpeed, false, true));
        _IsOptionsActive = false;
      }
      else if( RatingObj != null && RatingObj.activeSelf)
      {
        StartCoroutine(PopupAnim(BottomSlideplate, RatingObj, BottomSlideDistance, SlideSpeed, false, true));
      }
            
      if(_CurrentActiveObj != null && _CurrentActiveObj.activeSelf)
      {
        StartCoroutine(PopupAnim(TopSlideplate, _CurrentActiveObj, TopSlideDistance, SlideSpeed, true, true, true));
        // The main screen UI returns as soon as the top slide starts, not when it ends.
        _mainScreenUI.SetActive(true);
        
      }
      _CurrentActiveObj = null;
            
      if(Settings.SocialPostState == SocialState.Showing)
      {
      Share.ActivateListenShare(false);
      Share.ActivateRecordShare(false);
      }
          
    }
    Debug.Log("ShowSharingOptionsDuringListenShare false");
    Share.ShowSharingOptionsDuringListenShare = false;
    Share.ShowSharingOptionsDuringRecordShare = false;
  }

  private void OnOptionsClicked()
  {
    SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
  
    
    if(!_IsOptionsActive)
    {
      StartCoroutine(BlinkButton());
    }
  }
  /// <summary>
  /// Setting the flag first means repeat taps during the blink don't start a second sequence.
  /// </summary>
  private IEnumerator BlinkButton()
  {
    _IsOptionsActive = true;
    // With BlinkTime 0.6 and BlinkCount 3 this gives six toggles 0.1 s apart; an even count leaves
    // the renderer in its starting state.
    float blinkWaitTime = Settings.BlinkTime / (Settings.BlinkCount * 2f);

    int count = Settings.BlinkCount * 2;
    for(int i=0; i<count; i++)
    {
      if(_optionBtnRenderer.enabled)
      {
        _optionBtnRenderer.enabled = false;
      }
      else
      {
        _optionBtnRenderer.enabled = true;
      }
      
      // No wait after the final toggle, so the plate starts moving straight after the last blink.
      if(i < count -1)
        yield return new WaitForSeconds(blinkWaitTime);
    }
    
    yield return StartCoroutine(PopupAnim(BottomSlideplate, OptionsObj, BottomSlideDistance, SlideSpeed, true));
  }
  
  private void OnInfoClicked()
  {
    SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
    if(!_IsAnimating)
    {
      // If info isn't already being displayed
      if(_CurrentActiveObj == null || InfoObj != _CurrentActiveObj)
      {
        // The panel swap and the glow change run side by side as separate coroutines.
        StartCoroutine(DelayNextPopup(InfoObj, _CurrentActiveObj));
        StartCoroutine(DelayActiveButton(InfoBtn.transform));
      }
    }
  }
  
  private void OnSharingClicked()
  {
    SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
    if(!_IsAnimating)
    {
      if(_CurrentActiveObj == null || SharingObj != _CurrentActiveObj)
      {
        StartCoroutine(DelayNextPopup(SharingObj, _CurrentActiveObj));
        StartCoroutine(DelayActiveButton(SharingBtn.transform));
      }
    }
  }
  
  private void OnHelpClicked()
  {
    SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
    if(!_IsAnimating)
    {
      if(_CurrentActiveObj == null || HelpObj != _CurrentActiveObj)
      {
        StartCoroutine(DelayNextPopup(HelpObj, _CurrentActiveObj));
        StartCoroutine(DelayActiveButton(HelpBtn.transform));
      }
    }
  }
  
  private void OnThemeClicked()
  {
    SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
    if(!_IsAnimating)
    {
      if(_CurrentActiveObj == null || ThemeObj != _CurrentActiveObj)
      {
        StartCoroutine(DelayNextPopup(ThemeObj, _CurrentActiveObj));
        StartCoroutine(DelayActiveButton(ThemeBtn.transform));
      }
    }
  }
  
  /// <summary>
  /// The movie plays only on iPhone and Android, but the more panel opens on every platform, and
  /// portrait is restored two frames later.
  /// </summary>
  private void OnMoreClicked()
  {
    SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
    
    Debug.Log ("Started movie");
    
    // Marks that the store should open when the app resumes after the movie takes over the screen;
    // only iPhone and Android play it.
    _hasPlayedMovie = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;
    Screen.orientation = ScreenOrientation.LandscapeLeft;
    if(Application.platform == RuntimePlatform.IPhonePlayer ) {
    Handheld.PlayFullScreenMovie ("SSpromoSDiOS.mov", Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFit);
	}else if(Application.platform == RuntimePlatform.Android) {
    Handheld.PlayFullScreenMovie ("SSpromoSDAndroid.mp4", Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFit);
	}
	Debug.Log ("Movie finished");                             
    if(!_IsAnimating)
    {
      if(_CurrentActiveObj == null || MoreObj != _CurrentActiveObj)
      {
        StartCoroutine(DelayNextPopup(MoreObj, _CurrentActiveObj));
        StartCoroutine(DelayActiveButton(MoreBtn.transform));
      }
    }
    
    StartCoroutine(ResetOrientation());
  }
  
  private IEnumerator ResetOrientation()
  {
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();

    Screen.orientation = ScreenOrientation.Portrait;
  }

  /// <summary>
  /// Allows auto-rotation only between the two portrait orientations.
  /// </summary>
  private IEnumerator ResetAutoOrientation()
  {
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    
    Screen.orientation = ScreenOrientation.AutoRotation;
    Screen.autorotateToPortrait = true;
    Screen.autorotateToPortraitUpsideDown = true;
    Screen.autorotateToLandscapeLeft = false;
    Screen.autorotateToLandscapeRight = false;
  }
  
  /// <summary>
  /// Uses the same platform choice as MoreOption, reading the addresses from its singleton.
  /// </summary>
  private void GoToAppStore()
  {
    string storeUrl = string.Empty;
    if(Application.platform == RuntimePlatform.IPhonePlayer)
    {
		  storeUrl = MoreOption.Instance.iOSStoreUrl;
    }
    else if(Application.platform == RuntimePlatform.Android)
    {
      storeUrl = MoreOption.Instance.AndroidStoreUrl;
    }
    else
    {
      storeUrl = "http://www.studio.example";
    }
    Application.OpenURL(storeUrl);
  }
  
  /// <summary>
  /// Runs on resume, when pause is false; the flag is cleared before opening the store so it opens
  /// once per movie.
  /// </summary>
  void OnApplicationPause( bool pause )
  {
    Debug.Log("Movie has played" + (_hasPlayedMovie ? "true" : "false"));
    if(!pause && _hasPlayedMovie)
    {
      _hasPlayedMovie = false;
    	GoToAppStore();
    }
  }
  #endregion Clicks
  
  /// <summary>
  /// Stops the current glow and hides the main screen UI before the new panel arrives.
  /// </summary>
  private IEnumerator DelayActiveButton(Transform pActiveButton)
  {
    _mainScreenUI.SetActive(false);
    _CanFade = false;

    // The 0.2 s wait lets the previous GlowFade loop see the cleared flag and restore its colour
    // before the new loop sets it again.
    yield return new WaitForSeconds(0.2f);
    // Change active glow
    StartCoroutine(GlowFade(pActiveButton.Find("Glow").GetComponent<Renderer>().material));
  }
  
  /// <summary>
  /// The top plate slides up to hide and down to show; the old panel is slid away only if the top
  /// plate is currently out.
  /// </summary>
  private IEnumerator DelayNextPopup(GameObject pActiveObj, GameObject pDeactiveObj)
  {
    if(_TopPlateEnabled && pDeactiveObj != null)
    {
      yield return StartCoroutine(
        PopupAnim(TopSlideplate, 
        pDeactiveObj, 
        TopSlideDistance, 
        SlideSpeed, 
        true, 
        true, 
        true));
    }
    // Set before the new slide starts, so a HidePlates call during it targets the new panel.
    _CurrentActiveObj = pActiveObj;
    yield return StartCoroutine(
      PopupAnim(TopSlideplate, 
      pActiveObj, 
      TopSlideDistance, 
      SlideSpeed, 
      false, 
      false, 
      true));
  }
  
  /// <summary>
  /// Example: with pDistance 4, speed 10 and start y 0 going up, the target is 4, the plate rises
  /// 10 units per second for about 0.4 s and is then snapped to 4. When two slides run together,
  /// the first to finish clears the shared flag.
  /// </summary>
  private IEnumerator PopupAnim(Transform pObject, GameObject pContentObject, float pDistance, float pSlideSpeed = 1f, bool pUp = true, bool pHideAtEnd = false, bool pIsTop = false)
  {
    _IsAnimating = true;

    SlideSource.Play();
    yield return new WaitForSeconds(0.05f);
    
    // Plate and content are activated even for a hide, so the slide away is visible before they
    // are switched off.
    pObject.gameObject.SetActive(true);
    pContentObject.SetActive(true);
    
    if(pIsTop && !pHideAtEnd)
      _TopPlateEnabled = true;
    
    int direction = 1;
    if(!pUp)
      direction = -1;
    
    Vector3 pos = pObject.position;
    float yPos = pos.y + pDistance * direction;
    
    if(pUp)
    {
      while(pos.y < yPos)
      {
        pos.y += Time.deltaTime * pSlideSpeed;
        pObject.position = pos;
        yield return null;
      }
      // Snapping removes the overshoot from the last frame's step.
      pos.y = yPos;
      pObject.position = pos;
    }
    else
    {
      while(pos.y > yPos)
      {
        pos.y -= Time.deltaTime * pSlideSpeed;
        pObject.position = pos;
        yield return null;
      }
      pos.y = yPos;
      pObject.position = pos;
    }
    
    if(pHideAtEnd)
    {
      pObject.gameObject.SetActive(false);
      pContentObject.SetActive(false);
      
      if(pIsTop)
        _TopPlateEnabled = false;
    }
    
    // Keeps the flag set for a further 0.2 s so taps right after a slide are still ignored.
    yield return new WaitForSeconds(0.2f);

    _IsAnimating = false;
  }

  /// <summary>
  /// Pulses the _TintColor alpha between 0 and 0.35 at FadeSpeed per second; with FadeSpeed 0.5
  /// each rise or fall takes 0.7 s. When stopped, the colour captured at the start is put back.
  /// </summary>
  private IEnumerator GlowFade(Material pGlowMat)
  {
    _FadeIn = true;

    _CanFade = true;
    Color prevCol = pGlowMat.GetColor("_TintColor");
    while(_CanFade)
    {
      Color col = pGlowMat.GetColor("_TintColor");
      if(_FadeIn)
      {
        col.a += Time.deltaTime * FadeSpeed;
        if(col.a >= 0.35f)
        {
          _FadeIn = false;
          col.a = 0.35f;
        }
      }
      else
      {
        col.a -= Time.deltaTime * FadeSpeed;
        if(col.a <= 0)
        {
          _FadeIn = true;
          col.a = 0;
        }
      }
      pGlowMat.SetColor("_TintColor", col);
      yield return null;
    }
    pGlowMat.SetColor("_TintColor", prevCol);
    yield return null;
  }
}
