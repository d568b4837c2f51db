using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class ButtonInfo {
  public Vector3 Position;
  public string Name;
  public string Text;
  public MouseHandler Callback;
}

[Serializable]
public class TextInfo {
  public Vector3 Position;
  public string Text;
}

/// <summary>
/// Handle for one popup GameObject. Equality compares GameObject names, which CreatePopup sets from
/// pName.
/// </summary>
public class Popup : IDisposable, IEquatable<Popup> {
  public static int s_IDCounter = 0;
  public bool CanTapHide = false;
  public bool IsAnimating = false;
  public Vector3 UpPos;
  public GameObject PopupGO;
  public int ID;
  private float _lifeTime = 0f;
  public bool IsRemoved = false;

  /// <summary>
  /// In seconds; 0 means the popup stays until it is hidden.
  /// </summary>
  public float LifeTime { get; set; }

  public Popup( float lifeTime ) {
    LifeTime = lifeTime;
  }

  /// <summary>
  /// Destroys only the GameObject; the Popup object lives on wherever it is still referenced.
  /// </summary>
  public void Dispose() {
    Object.Destroy( PopupGO );

    GC.SuppressFinalize( this );
  }

  public bool Equals( Popup other ) {
    if ( other.PopupGO.name == PopupGO.name )
      return true;

    return false;
  }
}

/// <summary>
/// The last entry in _popupStack is the popup on top, the one hidden by taps and by HideTopPopup.
/// </summary>
public class PopupManager : Singleton<PopupManager> {
  private Transform _uiPopupPanel;
  public UIRoot _uiRoot;
  private List<Popup> _popupStack = new List<Popup>();
  /// <summary>
  /// Off-screen resting point. New popups also start at y = -1 and slide up to their UpPos.
  /// </summary>
  private Vector3 _downPos = new Vector3( 0, -1f, 0 );
  private bool _IsAnimating;
  private GameObject _popupPrefab;
  private GameObject _buttonPrefab;
  public float _defaultSlideTime = 0.22f;
  private GameObject _fullscreenBackground;
  private bool _IsPopupShown;

  protected PopupManager() {
    //proper singleton
  }

  /// <summary>
  /// Toggles the dim background only when the value changes, pushing it behind the other widgets.
  /// </summary>
  public bool IsPopupShown {
    get { return _IsPopupShown; }
    private set {
      if ( value != _IsPopupShown ) {
        _IsPopupShown = value;

        _fullscreenBackground.SetActive( value );
        NGUITools.PushBack( _fullscreenBackground );
      }
    }
  }

  public bool IsAnimating {
    get { return _IsAnimating; }
  }

  private void Awake() {
    _popupPrefab = Resources.Load<GameObject>( "Prefabs/PopupNGUI" );
    _buttonPrefab = Resources.Load<GameObject>( "Prefabs/PopupButtonNGUI" );
    _uiPopupPanel = GameObject.Find( "PopupPanel" ).transform;
    _fullscreenBackground = _uiPopupPanel.transform.FindChild( "BlackBackground" ).gameObject;
    _fullscreenBackground.SetActive( false );
    IsPopupShown = false;
  }

  private void Start() {
  }

  /// <summary>
  /// Keeps the background in step with the stack. A tap anywhere hides the top popup only if it has
  /// no buttons and isn't sliding.
  /// </summary>
  private void Update() {
    if ( _popupStack.Count > 0 ) {
      IsPopupShown = true;

      Popup popup = _popupStack[_popupStack.Count - 1];

      if ( popup != null && popup.CanTapHide && !popup.IsAnimating ) {
        if ( ( Input.touches.Length > 0 && Input.touches[0].phase == TouchPhase.Began ) || Input.GetMouseButtonDown( 0 ) ) {
          HideTopPopup();
        }
      }
    } else {
      IsPopupShown = false;
    }
  }

  /// <summary>
  /// IsRemoved stops a second hide when the popup was already hidden, is sliding out, or was
  /// replaced by a newer popup of its name before its lifetime ran out.
  /// </summary>
  private IEnumerator HidePopupAfterLifeTime( Popup popup ) {
    yield return new WaitForSeconds( popup.LifeTime );

    if ( popup != null && !popup.IsRemoved )
      HidePopup( popup );
  }

  private void CreatePopup( string pName, TextInfo pMessage, ButtonInfo[] pButtons, float lifeTime = 0f ) {
    Popup popup = new Popup( lifeTime );

    // The timer starts before the popup is built. A lifeTime of 0 never starts it.
    if ( lifeTime != 0f )
      StartCoroutine( HidePopupAfterLifeTime( popup ) );

    GameObject go = Instantiate( _popupPrefab ) as GameObject;

    if ( popup == null || go == null )
      return;

    popup.PopupGO = go;
    NGUITools.BringForward( go );
    go.transform.position = _downPos;
    go.transform.parent = _uiPopupPanel.transform;
    go.transform.localScale = Vector3.one;

    go.name = pName;

    // IDs are unique per popup while names may repeat; OnShowComplete uses the ID to keep only the
    // newest popup of a name.
    popup.ID = Popup.s_IDCounter++;

    _popupStack.Add( popup );

    // multiple button support here
    int buttonCount = ( pButtons != null ? pButtons.Length : 0 );

    //Container - collider is attached..important to stop clickthrough 
    GameObject popupBackground = go.transform.FindChild( "PopupBackground" ).gameObject;

    if ( popupBackground != null ) {
      UISprite background = popupBackground.GetComponent<UISprite>();

      //force the popup to stay within camera bounds
      //had to hard code this, because for some reason we need to set the the left and right anchors of the sprite to NULL then reset it, AND forcefully call updateAnchor(), YOU MUST DO THIS
      background.leftAnchor.target = UICamera.mainCamera.transform;
      background.leftAnchor.relative = 0f;
      background.rightAnchor.target = UICamera.mainCamera.transform;
      background.rightAnchor.relative = 1f;
      background.UpdateAnchors();

      //get our popups pixel height. We need this to determin how much to pad the top of the popup under the soundwaves.
      var bgHeight = background.height;

      //now we need to get the height of the popup in NGUI  scale
      var heightScale = ( bgHeight * 2f ) / _uiRoot.activeHeight;

      //now set the position up a little over half its height
      var upPos = -1f + heightScale;

      // Example: a background 200 px high with activeHeight 800 gives heightScale 0.5, so the
      // popup slides from y = -1 to y = -0.5.
      popup.UpPos = new Vector3( 0f, upPos, 0f );

      //Message label
      UILabel message = popupBackground.transform.FindChild( "Message" ).GetComponent<UILabel>();

      if ( message ) {
        message.text = pMessage.Text;

        // With no buttons the message stretches down to 10% above the background's bottom edge.
        if ( buttonCount == 0 ) {
          message.bottomAnchor.target = popupBackground.transform;
          message.bottomAnchor.relative = 0.1f;
        }
      }
    }

    //to display no buttons, we want to disable all the transforms..this allows the popup to manage itself
    if ( buttonCount == 0 || buttonCount > 2 ) {
      // Like zero buttons, more than two get no button slots at all, and the popup becomes
      // tap-to-hide.
      if ( buttonCount > 2 )
        Debug.LogError( "PopupManager class was not made to handle more than 2 buttons, sorry" );

      Transform tranMiddle = popupBackground.transform.FindChild( "BtnMiddle" );
      if ( tranMiddle )
        tranMiddle.gameObject.SetActive( false );

      Transform tranLeft = popupBackground.transform.FindChild( "BtnLeft" );
      if ( tranLeft )
        tranLeft.gameObject.SetActive( false );

      Transform tranRight = popupBackground.transform.FindChild( "BtnRight" );
      if ( tranRight )
        tranRight.gameObject.SetActive( false );

      popup.CanTapHide = true;
      return;
    }

    // Two buttons use the left and right slots, with pButtons[0] on the left. One button uses the
    // middle slot.
    if ( pButtons.Length == 2 ) {
      //disable center button
      Transform tranMiddle = popupBackground.transform.FindChild( "BtnMiddle" );
      if ( tranMiddle )
        tranMiddle.gameObject.SetActive( false );

      //LEFT button (new)
      Transform tranNewLeft = popupBackground.transform.FindChild( "BtnLeft" );
      if ( tranNewLeft ) {
        UILabel lblCon = tranNewLeft.GetComponentInChildren<UILabel>();
        if ( lblCon != null ) {
          lblCon.text = pButtons[0].Text;
        }

        UIButton btn = tranNewLeft.GetComponent<UIButton>();
        if ( btn != null && pButtons[0].Callback != null ) {
          // Bound by target and method name, so Target must be a MonoBehaviour with a method of
          // that name.
          EventDelegate e = new EventDelegate( pButtons[0].Callback.Target as MonoBehaviour, pButtons[0].Callback.Method.Name );
          btn.onClick.Add( e );
        }
      }

      //RIGHT button (confirm)
      Transform tranNewRight = popupBackground.transform.FindChild( "BtnRight" );
      if ( tranNewRight ) {
        UILabel lblCon = tranNewRight.GetComponentInChildren<UILabel>();
        if ( lblCon != null ) {
          lblCon.text = pButtons[1].Text;
        }

        UIButton btn = tranNewRight.GetComponent<UIButton>();
        if ( btn != null && pButtons[1].Callback != null ) {
          EventDelegate e = new EventDelegate( pButtons[1].Callback.Target as MonoBehaviour, pButtons[1].Callback.Method.Name );
          btn.onClick.Add( e );
        }
      }
    } else if ( pButtons.Length == 1 ) {
      //disable left button
      Transform tranLeft = popupBackground.transform.FindChild( "BtnLeft" );
      if ( tranLeft )
        tranLeft.gameObject.SetActive( false );

      //disable right button
      Transform tranRight = popupBackground.transform.FindChild( "BtnRight" );
      if ( tranRight )
        tranRight.gameObject.SetActive( false );

      //CENTER button 
      Transform tranMiddle = popupBackground.transform.FindChild( "BtnMiddle" );

      if ( tranMiddle ) {
        UILabel lblCon = tranMiddle.GetComponentInChildren<UILabel>();
        if ( lblCon != null ) {
          lblCon.text = pButtons[0].Text;
        }

        UIButton btn = tranMiddle.GetComponent<UIButton>();
        if ( btn != null && pButtons[0].Callback != null ) {
          EventDelegate e = new EventDelegate( pButtons[0].Callback.Target as MonoBehaviour, pButtons[0].Callback.Method.Name );
          btn.onClick.Add( e );
        }
      }
    }
  }

  public void ShowPopup( string pName, string pText, float slidingTime = 0, float lifeTime = 0 ) {
    var info = new TextInfo();
    info.Position = Settings.MessagePosition;
    info.Text = pText;

    ShowPopup( pName, info, null, slidingTime, lifeTime );
  }

  /// <summary>
  /// Does nothing while favorites are loading. App buttons stay disabled until a hide animation
  /// completes.
  /// </summary>
  public void ShowPopup( string pName, TextInfo pMessage, ButtonInfo[] pButtons, float time = 0f, float lifeTime = 0 ) {
    if ( FavoritesManager.Instance.IsLoading )
      return;

    TheSoundApp.Instance.CanPressButtons = false;

    CreatePopup( pName, pMessage, pButtons, lifeTime );
    PopupAnim( true, time, null );
  }

  public void HidePopup( Popup popup ) {
    PopupAnim( false, _defaultSlideTime, popup );
  }

  public void HideTopPopup() {
    PopupAnim( false, _defaultSlideTime, null );
  }

  /// <summary>
  /// A time of 0 means _defaultSlideTime. Hiding removes the popup from the stack at once, before
  /// the slide ends, so Update no longer treats it as the top.
  /// </summary>
  private void PopupAnim( bool pShow, float time, Popup popupToAnimate ) {
    SoundManager.Instance.PlaySound( SoundManager.SoundType.Slide, 0f );
    if ( time == 0f )
      time = _defaultSlideTime;

    if ( pShow ) {
      Popup popup = popupToAnimate;

      // When showing, the last entry is the popup CreatePopup just pushed.
      if ( popup == null )
        popup = _popupStack[_popupStack.Count - 1];

      if ( popup != null ) {
        popup.IsAnimating = true;

        popup.PopupGO.SetActive( true );

        iTween.MoveTo( popup.PopupGO,
          iTween.Hash( "position", popup.UpPos, "time", time, "easeType", "easeOutQuad", "oncomplete",
            "OnShowComplete", "oncompletetarget", this.gameObject, "oncompleteparams", popup ) );

        //also, animate our fullscreen background
        TweenAlpha tween = _fullscreenBackground.GetComponent<TweenAlpha>();
        tween.from = 0f;
        tween.to = 1f;
        tween.duration = time;
        tween.PlayForward();
      }
    } else {
      Popup popup = popupToAnimate;

      if ( popupToAnimate != null )
        _popupStack.RemoveAll( p => p == popupToAnimate );
      else {
        if ( _popupStack.Count > 0 ) {
          popup = _popupStack[_popupStack.Count - 1];
          _popupStack.RemoveAt( _popupStack.Count - 1 );
        }
      }

      if ( popup != null ) {
        popup.IsAnimating = true;
        popup.IsRemoved = true;

        iTween.MoveTo( popup.PopupGO,
          iTween.Hash( "position", _downPos, "time", time, "easeType", "easeOutQuad", "oncomplete",
            "OnHideComplete", "oncompletetarget", this.gameObject, "oncompleteparams", popup ) );

        //also, animate our fullscreen background when no other popup stays
        if ( _popupStack.Count == 0 ) {
          TweenAlpha tween = _fullscreenBackground.GetComponent<TweenAlpha>();
          tween.from = 1f;
          tween.to = 0f;
          tween.duration = time;
          tween.PlayForward();
        }
      }
    }
  }

  /// <summary>
  /// Keeps only this popup among those that share its name; older ones are destroyed without an
  /// animation.
  /// </summary>
  private void OnShowComplete( Popup topPopup ) {
    //Destroy the older popups in the stack that have the same name as this one
    for ( int i = 0; i < _popupStack.Count; ) {
      var popup = _popupStack[i];

      if ( popup.ID < topPopup.ID && popup.PopupGO.name == topPopup.PopupGO.name ) {
        _popupStack.RemoveAt( i );
        popup.IsRemoved = true;
        popup.Dispose();
      } else {
        ++i;
      }
    }

    topPopup.PopupGO.SetActive( true );
    topPopup.IsAnimating = false;
  }

  /// <summary>
  /// IsRemoved stops the lifetime coroutine from hiding this popup again.
  /// </summary>
  private void OnHideComplete( Popup popupToHide ) {
    popupToHide.IsAnimating = false;
    popupToHide.IsRemoved = true;

    popupToHide.Dispose();
    popupToHide = null;

    TheSoundApp.Instance.CanPressButtons = true;
  }


  //Makes passed string wrap at maxCharsBetweenLF characters in a line OR at first space after maxChar...
  private string WrapText( string pInput, int pMaxLength ) {
    int numberOfCharsSinceLastLF = 0;
    char[] pInputArray = pInput.ToCharArray();

    // Only characters other than spaces and LFs count toward the limit, and only a space is
    // replaced, so a word is never split. Example: with pMaxLength 3, "abcd ef" becomes
    // "abcd\nef".
    for ( int i = 0; i < pInput.Length; ++i ) {
      char currentChar = pInputArray[i];

      if ( currentChar == '\n' ) {
        //user entered LF..good..reset counter, continue
        numberOfCharsSinceLastLF = 0;
      } else if ( currentChar == ' ' ) {
        //we have a space - can we break?
        if ( numberOfCharsSinceLastLF > pMaxLength ) {
          //ok, we have a space and the max number of chars has passed - put an LF
          pInputArray[i] = '\n';
          numberOfCharsSinceLastLF = 0;
        }
      } else {
        //normal char
        ++numberOfCharsSinceLastLF;
      }
    }

    return new string( pInputArray );
  }
}
