/*
 * Builds a full-screen ad overlay in code from three planes, a tinted background, the ad image and
 * a close button, grouped under one object that rides on AdCamera. Initialize creates them hidden
 * once and marks the class ready only if the shader was found. ShowAd chooses an entry from Ads,
 * puts its image on the ad plane and shows all three; tapping the ad hides the overlay and opens
 * the platform's link, and tapping close only hides it.
 */
using System;
using UnityEngine;

[Serializable]
public class AdInfo {
  public Texture Image;
  public string Android_Url;
  public string iOS_Url;
}

public class SimpleAds : Singleton<SimpleAds> {
  public Vector3 AdScale = Vector3.one;
  public AdInfo[] Ads;
  public Camera AdCamera;
  public float CloseSize = 1f;
  public Texture CloseImage;
  public float BgOpacity = 1f;
  private GameObject _CompleteObject;
  private GameObject _AdObject;
  private GameObject _BgObject;
  private GameObject _CloseObject;
  private bool _IsInitialized;
  private AdInfo _CurrentAd;
  /// <summary>
  /// Replaced by the Shader.Find result in CreateAdObject.
  /// </summary>
  private Shader _Shader = new Shader();

  protected SimpleAds() {
    //proper singleton.
  }

  public void Start() {
  }

  public void Initialize() {
    if ( !_IsInitialized ) {
      CreateAdObject();
      // Without the shader CreateAdObject builds nothing, and the ads stay off.
      _IsInitialized = _CompleteObject != null;
    }
  }

  private void CreateAdObject() {
    _Shader = Shader.Find( "Transparent/VertexLit" );

    if ( _Shader == null ) {
      Debug.LogError( "MATERIAL NOT FOUND" );
      return;
    }

    _CompleteObject = new GameObject( "Ads" );

    // Placed at the camera's pose and parented to it at the end, so the overlay follows the
    // camera.
    _CompleteObject.transform.position = AdCamera.transform.position;
    _CompleteObject.transform.rotation = AdCamera.transform.rotation;

    //Background ---------------------------------------------------------------------
    _BgObject = GameObject.CreatePrimitive( PrimitiveType.Plane );
    _BgObject.name = "AdBackground";
    // The plane's MeshCollider is swapped for a BoxCollider with a chosen size.
    Destroy( _BgObject.GetComponent<MeshCollider>() );
    var bgCollider = _BgObject.AddComponent<BoxCollider>();
    bgCollider.size = new Vector3( 1f, 1f, 1f );
    _BgObject.transform.parent = _CompleteObject.transform;
    // Local z orders the layers from the camera: close at 0.75, ad at 1, background at 2.
    _BgObject.transform.localPosition = new Vector3( 0f, 0f, 2f );
    _BgObject.transform.localScale = new Vector3( 15f, 15f, 0.1f );
    var bgMat = new Material( _Shader );
    // Black with alpha BgOpacity, which the transparent shader uses to dim what lies behind.
    bgMat.color = new Color( Color.black.r, Color.black.g, Color.black.b, BgOpacity );
    _BgObject.renderer.material = bgMat;

    //Add-------------------------------------------------------
    _AdObject = GameObject.CreatePrimitive( PrimitiveType.Plane );
    _AdObject.name = "AdObject";
    Destroy( _AdObject.GetComponent<MeshCollider>() );
    var boxCollider = _AdObject.AddComponent<BoxCollider>();
    boxCollider.size = new Vector3( 1f, 1f, 0.1f );

    var adBtn = _AdObject.AddComponent<SimpleButton>();
    adBtn.OnMouseClicked += AdClicked;

    _AdObject.transform.parent = _CompleteObject.transform;
    _AdObject.transform.localPosition = new Vector3( 0f, 0f, 1f );
    _AdObject.transform.localScale = AdScale;
    _AdObject.renderer.material = new Material( _Shader );

    //Close Button-----------------------------------------------------
    _CloseObject = GameObject.CreatePrimitive( PrimitiveType.Plane );
    _CloseObject.name = "CloseBtn";
    Destroy( _CloseObject.GetComponent<MeshCollider>() );
    var closeCollider = _CloseObject.AddComponent<BoxCollider>();
    closeCollider.size = new Vector3( 1.5f, 1.5f, 0.1f );
    var closeBtn = _CloseObject.AddComponent<SimpleButton>();
    closeBtn.OnMouseClicked += CloseClicked;
    _CloseObject.transform.parent = _CompleteObject.transform;
    // Offset by half the ad scale; with AdScale (2, 1, 1) the button sits at (1, 0.5, 0.75).
    _CloseObject.transform.localPosition = new Vector3( AdScale.x * 0.5f, AdScale.y * 0.5f, 0.75f );
    _CloseObject.transform.localScale = new Vector3( CloseSize, CloseSize, CloseSize );
    var closeMat = new Material( _Shader );
    closeMat.mainTexture = CloseImage;
    _CloseObject.renderer.material = closeMat;

    _CompleteObject.transform.parent = AdCamera.transform;

    // Built hidden; only ShowAd turns the objects on.
    SetObjectsActive( false );
  }

  private void SetObjectsActive( bool pActive ) {
    _AdObject.SetActive( pActive );
    _BgObject.SetActive( pActive );
    _CloseObject.SetActive( pActive );
  }

  private void AdClicked() {
    string url = string.Empty;

    // Platforms other than iPhone and Android get a fixed fallback address.
    if ( Application.platform == RuntimePlatform.IPhonePlayer )
      url = _CurrentAd.iOS_Url;
    else if ( Application.platform == RuntimePlatform.Android )
      url = _CurrentAd.Android_Url;
    else
      url = "http://www.adhost.example";

    // Hidden before the link opens.
    HideAd();

    Application.OpenURL( url );
  }

  private void CloseClicked() {
    HideAd();
  }

  public void ShowAd() {
    // Integer Random.Range excludes its upper bound, so the index runs from 0 to Ads.Length - 1;
    // Ads needs at least one entry.
    int index = UnityEngine.Random.Range( 0, Ads.Length );
    ShowAd( index );
  }

  public void ShowAd( int pIndex ) {
    // Does nothing until Initialize has built the objects.
    if ( !_IsInitialized )
      return;

    _CurrentAd = Ads[pIndex];

    _AdObject.renderer.material.mainTexture = _CurrentAd.Image;
    SetObjectsActive( true );
  }

  public void HideAd() {
    SetObjectsActive( false );
  }
}
