/*
 * Walks the player through a sequence of help slides, with one dot per slide marking the current
 * one. Update watches the help panel's active state each frame: on the frame the panel appears,
 * the help text is reloaded, and on the frame it disappears, the slides rewind to the first. Each
 * tap advances one slide, and a tap past the last slide asks the options manager to close help,
 * which then triggers that rewind.
 */
using UnityEngine;
using System.Collections.Generic;

public class HelpOption : MonoBehaviour
{
  public OptionsManager Options;
  public SimpleButton TapBtn;
  public AudioSource TapSource;
  public TextMesh Text;
  public Transform HelpObj;
  
  public GameObject[] Slides;
  public GameObject[] Dots;
  public Texture[] DotTextures;
  
  public float SlideSpeed = 10f;
  public float SlideDistance = 0f;
 
  /// <summary>
  /// Last panel visibility seen by Update; comparing against it makes each branch run once per
  /// change instead of every frame.
  /// </summary>
  private bool _IsCurrentyEnabled = false;
  private List<Material> _DotMaterials = new List<Material>();
  private Vector3 _StartPosition = Vector3.zero;
  private int _CurrentIndex = 0;
  private bool _IsAnimating = false;
  
  public bool IsAnimating
  {
    get { return _IsAnimating; }
  }
  
  void Start()
  {
    TapBtn.OnMouseClicked += OnTapClicked;
    
    // Setup dot materials
    for(int i=0; i<Dots.Length; i++)
    {
      _DotMaterials.Add(Dots[i].renderer.material);
    }
    
    ResetHelp();
    
    TapSource.volume = 0.2f;
  }
  
  void Update()
  {
    if(HelpObj.gameObject.activeInHierarchy && _IsCurrentyEnabled != HelpObj.gameObject.activeInHierarchy)
    {
      // Load options help text
      Text.text = Data.GetOptionsHelp();
      _IsCurrentyEnabled = true;
    }
    else if(!HelpObj.gameObject.activeInHierarchy && _IsCurrentyEnabled != HelpObj.gameObject.activeInHierarchy)
    {
      _IsCurrentyEnabled = false;
      ResetHelp();
    }
  }
  
  /// <summary>
  /// Dot texture index 1 is the highlighted look and index 0 the dimmed one, so DotTextures needs
  /// at least two entries and Slides at least one.
  /// </summary>
  private void ResetHelp()
  {
    DisableAll();
    Slides[0].SetActive(true);
    _DotMaterials[0].mainTexture = DotTextures[1];
    _CurrentIndex = 0;
  }
  
  private void DisableAll()
  {
    // Dot materials are indexed by slide index here, so Dots needs at least as many entries as
    // Slides.
    for(int i=0; i<Slides.Length; i++)
    {
      Slides[i].SetActive(false);
      _DotMaterials[i].mainTexture = DotTextures[0];
    }
  }
  
  private void OnTapClicked()
  {
    SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
    if(!_IsAnimating)
    {
      // Go to next slide
      _CurrentIndex++;
      // With three slides, the third tap makes the index 3 and closes help; the index stays at 3
      // until ResetHelp runs when the panel deactivates.
      if(_CurrentIndex >= Slides.Length)
      {
        Options.HideHelpOptions();
      }
      else
      {
        DisableAll();
        Slides[_CurrentIndex].SetActive(true);
        _DotMaterials[_CurrentIndex].mainTexture = DotTextures[1];
      }
    }
  }
}
