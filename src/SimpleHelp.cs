/*
 * On first run, tracked by the "firsttime_options" PlayerPrefs key, shows a two-step help overlay
 * once the EULA popup is no longer active. Screen 1's button moves to screen 2 and shows both
 * arrows; screen 2's button hides screen 2 and the arrows.
 */
using UnityEngine;
using System.Collections;

public class SimpleHelp : MonoBehaviour
{
	public SimpleButton[] ScreenBtn;
	public EulaPopup EulaPop;
	public GameObject[] HelpScreen;
	public GameObject ArrowTemp1;
	public GameObject ArrowTemp2;
	
	void Awake()
	{
		HelpScreen[0].SetActive(false);
		HelpScreen[1].SetActive(false);
		
		ArrowTemp1.SetActive(false);
		ArrowTemp2.SetActive(false);
	}
	
	void Start()
	{
		// The key is saved as soon as the wait starts, so if the app quits before the help
		// appears, the help is skipped on the next launch.
		if (!PlayerPrefs.HasKey("firsttime_options"))
		{		
			StartCoroutine(WaitForTerms());
			
			PlayerPrefs.SetInt("firsttime_options", 0);
			PlayerPrefs.Save();
		}		
		
		ScreenBtn[0].OnMouseClicked += OnScreen1Clicked;
		ScreenBtn[1].OnMouseClicked += OnScreen2Clicked;
	}
	
	void OnScreen1Clicked()
	{
		Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0);
		
		HelpScreen[0].SetActive(false);
		HelpScreen[1].SetActive(true);
		
		ArrowTemp1.SetActive(true);			
		ArrowTemp2.SetActive(true);	
	}
	
	void OnScreen2Clicked()
	{
		Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0);
		
		HelpScreen[1].SetActive(false);
		
		ArrowTemp1.SetActive(false);			
		ArrowTemp2.SetActive(false);	
	}
		
	IEnumerator WaitForTerms()
	{
		yield return new WaitForEndOfFrame();		
		
		while (EulaPop.IsEulaActive)
		{
			yield return null;
		}
		
		HelpScreen[0].SetActive(true);
	}
}
