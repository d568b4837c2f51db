/*
 * Shows or hides the report button for PostRating. When the button is tapped after listening has
 * started, it opens the report popup half a second later.
 */
using UnityEngine;
using System.Collections;

public class PostReport : MonoBehaviour
{
	public ReportPopup Report;
	public SimpleButton ReportBtn;
	
	void Start()
	{
		ReportBtn.OnMouseClicked += OnReportClicked;
	}
	
	public void ShowButton()
	{
		ReportBtn.gameObject.SetActive(true);
	}
	
	public void HideButton()
	{
		ReportBtn.gameObject.SetActive(false);
	}
	
	void OnReportClicked()
	{
		Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0);
		
		// Taps before Settings.IsStartedListening only play the sound.
		if (Settings.IsStartedListening)
		{
			StartCoroutine(BlinkButton());
		}
	}
	
	private IEnumerator BlinkButton()
	{
		yield return new WaitForSeconds(0.5f);
		
		Report.ShowReportPopup(true);
	}
}
