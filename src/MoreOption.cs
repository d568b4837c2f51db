/*
 * Shows the "more" panel text, reloading it whenever the ad button becomes visible, and on a tap
 * opens the store address chosen for the running platform. As a singleton, its inspector-set store
 * addresses are also read by the options manager.
 */
using UnityEngine;

public class MoreOption : Singleton<MoreOption>
{
  public string iOSStoreUrl;
  public string AndroidStoreUrl;
  public SimpleButton AdBtn;
  public TextMesh Text;
  
  private bool _IsCurrentyEnabled = false;
  
  void Start()
  {
    AdBtn.OnMouseClicked += OnAdClicked;
  }
  
  void Update()
  {
    if(AdBtn.gameObject.activeInHierarchy && _IsCurrentyEnabled != AdBtn.gameObject.activeInHierarchy)
    {
      // Load options more
      Text.text = Data.GetOptionsMore();
      _IsCurrentyEnabled = true;
    }
    else if(!AdBtn.gameObject.activeInHierarchy && _IsCurrentyEnabled != AdBtn.gameObject.activeInHierarchy)
    {
      _IsCurrentyEnabled = false;
    }
  }
  
  void OnAdClicked()
  {
    SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
    string storeUrl = string.Empty;
    // Platforms other than iPhone and Android fall back to a fixed web address.
    if(Application.platform == RuntimePlatform.IPhonePlayer)
    {
		  storeUrl = iOSStoreUrl;
    }
    else if(Application.platform == RuntimePlatform.Android)
    {
      storeUrl = AndroidStoreUrl;
    }
    else
    {
      storeUrl = "http://www.studio.example";
    }
    Application.OpenURL(storeUrl);
  }
}
