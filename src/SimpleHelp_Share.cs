/*
 * Shows the sharing help overlay only on the first ShowSharingHelp call, which is recorded by the
 * "firsttime_sharing" PlayerPrefs key. The overlay's button or HideSharingHelp closes it.
 */
using UnityEngine;

public class SimpleHelp_Share : MonoBehaviour
{
	public SimpleButton ScreenBtn;
	public GameObject HelpScreen;
	
	
	void Awake()
	{
		HelpScreen.SetActive(false);
	}
	
	void Start()
	{
		ScreenBtn.OnMouseClicked += OnScreenClicked;
	}
	
	void OnScreenClicked()
	{
		HelpScreen.SetActive(false);
	}
	
	public void ShowSharingHelp()
	{
		if (!PlayerPrefs.HasKey("firsttime_sharing"))
		{	
			HelpScreen.SetActive(true);			
			
			PlayerPrefs.SetInt("firsttime_sharing", 0);
			PlayerPrefs.Save();
		}
	}	

	public void HideSharingHelp()
	{
		HelpScreen.SetActive(false);			
		
	}
	

	
}
