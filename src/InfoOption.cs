/*
 * Shows the info panel text and version label, and each of its three buttons plays a tap sound and
 * opens a web page. The info text is reloaded each time the panel becomes visible, detected in
 * Update by comparing the first button's active state with the last value seen.
 */
using UnityEngine;

public class InfoOption : MonoBehaviour
{
  public SimpleButton NeuroBtn;
  public SimpleButton NewsBtn;
  public SimpleButton SupportBtn;
  public TextMesh Text;
  public TextMesh Version;

  private bool _IsCurrentyEnabled = false;
  
  void Start()
  {
    NeuroBtn.OnMouseClicked += OnNeuroClicked;
    NewsBtn.OnMouseClicked += OnNewsClicked;
    SupportBtn.OnMouseClicked += OnSupportClicked;
    
    Version.text = "VERSION "+Settings.Version;
  }
  
  void Update()
  {
    // The stored flag limits this load to the frame the button turns active, not every frame it
    // stays active.
    if(NeuroBtn.gameObject.activeInHierarchy && _IsCurrentyEnabled != NeuroBtn.gameObject.activeInHierarchy)
    {
      // Load options info text
      Text.text = Data.GetOptionsInfo();
      _IsCurrentyEnabled = true;
    }
    else if(!NeuroBtn.gameObject.activeInHierarchy && _IsCurrentyEnabled != NeuroBtn.gameObject.activeInHierarchy)
    {
      _IsCurrentyEnabled = false;
    }
  }
  
  private void OnNeuroClicked()
  {
    SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
    Application.OpenURL("http://app.example");
  }
  
  private void OnNewsClicked()
  {
    SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
    Application.OpenURL("http://app.example/news/");
  }
  
  private void OnSupportClicked()
  {
    SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
    Application.OpenURL("http://app.example/support/");
  }
}
