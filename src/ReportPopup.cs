/*
 * Confirms and sends a report on the current sound. ShowReportPopup(true) sets the accept and
 * cancel callbacks and shows the confirmation through the popup manager. Accept runs the Report
 * coroutine, which requests the report URL. Whatever the result, it then hides the top popup and
 * shows a success or failure popup. A successful report also hides ReportBtn.
 */
using UnityEngine;
using System.Collections;

public class ReportPopup : MonoBehaviour
{
	public SimpleButton ReportBtn;
	
	public ButtonInfo AcceptButton;
	public ButtonInfo CancelButton;
	
	private bool _IsPopupShown;

	public bool IsPopupShown
	{
		get { return _IsPopupShown; }
	}
	
	void Start()
	{
		
	}
	
	void AcceptClicked()
	{
		Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0);
		
		ReportSound();
	}
	
	void CancelClicked()
	{
		Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0);
		
		ShowReportPopup(false);
	}
	
	public void ReportSound()
	{
		StartCoroutine(Report());
	}
	
	private IEnumerator Report()
	{
		bool success = false;
		string message = string.Empty;
		
		WWW report = new WWW(Settings.GetURLReport ());
		
		while (!report.isDone)
		{
			yield return null;
		}		
		
		if (report.error == null)
		{
			Debug.Log("SERVER RESPONSE: " + report.text);
			
			// Success means any reply containing "OK"; any other reply text becomes the failure
			// message passed to Data.GetReportFail.
			if (report.text.Contains("OK"))
			{
				success = true;
			}
			else
			{
				success = false;
				message = report.text;
			}
		}
		else
		{
			success = false;
			message = report.error;
		}
	
		report.Dispose();
		
		DelaySentStatus(success, message);
	}
	
	private void DelaySentStatus(bool pSuccess, string pMessage)
	{
		// Closes the confirmation first, so the result popup does not stack on top of it.
		ShowReportPopup(false);
		
		if (pSuccess)
		{
			ReportBtn.gameObject.SetActive(false);
			
			ShowSucces();
		}
		else
		{	
			ShowFailed(pMessage);
			
			Debug.LogError(pMessage);
		}
	}
	
	private void ShowSucces()
	{
		TextInfo aInfo = new TextInfo();
		aInfo.Position = Settings.MessagePosition;
		aInfo.Text = Data.GetReportSucces();
		
		Singleton<PopupManager>.Instance.ShowPopup("Report Sent_Popup", aInfo, null, 0f, 0f);
	}
	
	private void ShowFailed(string pError)
	{
		TextInfo aInfo = new TextInfo();
		aInfo.Position = Settings.MessagePosition;
		aInfo.Text = Data.GetReportFail(pError);
		
		Singleton<PopupManager>.Instance.ShowPopup("Report Failed_Popup", aInfo, null, 0f, 0f);
	}
	
	public void ShowReportPopup(bool pShow)
	{
		if(pShow)
		{
			AcceptButton.Callback = AcceptClicked;
			CancelButton.Callback = CancelClicked;
		
			ButtonInfo[] buttonInfo = new ButtonInfo[2]{AcceptButton, CancelButton};
			
			TextInfo textInfo = new TextInfo();
			textInfo.Position = Settings.MessagePosition;
			textInfo.Text = Data.GetReportMessage();
			
			// Reuses the "Eula_Popup" popup id, here with report text and accept and cancel
			// buttons.
			Singleton<PopupManager>.Instance.ShowPopup("Eula_Popup", textInfo, buttonInfo, 0f, 0f);
		}
		else
		{
			Singleton<PopupManager>.Instance.HideTopPopup();	
		}
	}
}
