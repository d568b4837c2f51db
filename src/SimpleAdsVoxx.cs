/*
 * Slides an ad panel that already exists in the scene up into view and back down. Initialize wires
 * the two buttons and parks the panel low; Start finds the slide and tap sounds that the animation
 * plays. ShowAd sets the chosen image and slides up, the ad button opens the platform's link and
 * hides, and HideAd slides down and deactivates the panel.
 */
using System;
using System.Collections;
using UnityEngine;

public class SimpleAdsVoxx : Singleton<SimpleAdsVoxx> {
  public AdInfo[] Ads;
  public float DownYPos = -4;
  public GameObject CompleteObject;
  public SimpleButton AdBtn;
  public SimpleButton CloseBtn;
  public float UpYPos;
  public float PopupSpeed = 20f;
  private bool _IsInitialized;
  private AdInfo _CurrentAd;
  private AudioSource _SlideSource;
  private AudioSource _TapSource;

  protected SimpleAdsVoxx() {
  }

  public void Initialize() {
    if ( !_IsInitialized ) {
      AdBtn.OnMouseClicked += AdClicked;
      CloseBtn.OnMouseClicked += CloseClicked;
      // Starts at y -4, the default DownYPos.
      CompleteObject.transform.position = new Vector3( 0, -4f, -1 );

      _IsInitialized = true;
    }
  }

  private void Start() {
    _SlideSource = GameObject.Find( "sound_slide" ).GetComponent<AudioSource>();
    // Both sounds play at a fifth of full volume.
    _SlideSource.volume = .2f;

    _TapSource = GameObject.Find( "sound_tap" ).GetComponent<AudioSource>();
    _TapSource.volume = .2f;
  }

  private void AdClicked() {
    string url = string.Empty;

    if ( Application.platform == RuntimePlatform.IPhonePlayer )
      url = _CurrentAd.iOS_Url;
    else if ( Application.platform == RuntimePlatform.Android )
      url = _CurrentAd.Android_Url;
    else
      url = "http://www.adhost.example";

    HideAd();

    Application.OpenURL( url );
  }

  private void CloseClicked() {
    HideAd();
  }

  public void ShowAd() {
    int index = UnityEngine.Random.Range( 0, Ads.Length );
    ShowAd( index );
  }

  public void ShowAd( int pIndex ) {
    if ( !_IsInitialized )
      return;

    _CurrentAd = Ads[pIndex];

    AdBtn.renderer.material.mainTexture = _CurrentAd.Image;

    // A hide still sliding would end after this show and take the panel away.
    StopAllCoroutines();
    StartCoroutine( PopupAnim( true ) );
  }

  /// <summary>
  /// Moves y by PopupSpeed units per second each frame until it passes the target, then snaps to
  /// it. At 20 units per second and 60 frames per second a rise from -4 to 0 steps 0.33 a frame and
  /// takes 12 frames.
  /// </summary>
  private IEnumerator PopupAnim( bool pShow ) {
    _SlideSource.Play();

    yield return new WaitForSeconds( 0.1f );

    // Activated before rising so it is visible while moving.
    if ( pShow )
      CompleteObject.gameObject.SetActive( true );

    Vector3 pos = CompleteObject.transform.position;

    if ( pShow ) {
      while ( pos.y < UpYPos ) {
        pos.y += Time.deltaTime * PopupSpeed;
        CompleteObject.transform.position = pos;
        yield return null;
      }

      pos.y = UpYPos;
      CompleteObject.transform.position = pos;
    } else {
      while ( pos.y > DownYPos ) {
        pos.y -= Time.deltaTime * PopupSpeed;
        CompleteObject.transform.position = pos;
        yield return null;
      }

      pos.y = DownYPos;
      CompleteObject.transform.position = pos;
    }

    // Deactivated only after a hide has reached DownYPos.
    if ( !pShow )
      CompleteObject.gameObject.SetActive( false );

    yield return null;
  }

  public void HideAd() {
    _TapSource.Play();
    // Does not stop a running show, so the two slides can overlap.
    StartCoroutine( PopupAnim( false ) );
  }
}
