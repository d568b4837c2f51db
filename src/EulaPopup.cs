/*
 * Shows the EULA popup until the user accepts it, and saves acceptance in PlayerPrefs under
 * "eula_accepted". Awake loads the flag, or stores 0 if the key is missing. Start shows the popup
 * if the EULA is not accepted, and AcceptClicked hides it and stores 1. IsEulaActive stays true
 * while the popup is up and for one second after acceptance; the help screen polls this flag
 * before it shows itself.
 */
using UnityEngine;
using System.Collections;

public class EulaPopup : MonoBehaviour
{
	private const string EULA_URL = "http://www.soundapp-terms.example/terms-and-conditions/";
	
	public ButtonInfo AcceptButton;
	public ButtonInfo ReadButton;

	private bool _IsEulaAccepted;
	
	public bool IsEulaAccepted
	{
		get {return _IsEulaAccepted; }
	}
	
	/// <summary>
	/// Starts true so anything polling it waits until Start decides whether the popup is needed.
	/// </summary>
	private bool _IsEulaActive = true;
	
	public bool IsEulaActive
	{get {return _IsEulaActive; }}
	
	void Awake()
	{
		if (PlayerPrefs.HasKey("eula_accepted"))
		{
			_IsEulaAccepted = PlayerPrefs.GetInt("eula_accepted") == 1;
		}
		else
		{
			PlayerPrefs.SetInt("eula_accepted", 0);
			PlayerPrefs.Save();
		}
	}
	
	void Start()
	{
		if (!_IsEulaAccepted)
		{
			ShowPopup(true);
		}	
		else
		{
			_IsEulaActive = false;
		}
	}
	
	void AcceptClicked()
	{
		Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0);
		
		ShowPopup(false);
		
		_IsEulaAccepted = true;
		
		PlayerPrefs.SetInt("eula_accepted", 1);	
		PlayerPrefs.Save();
	}
	
	void ReadClicked()
	{
		Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0);
		Application.OpenURL(EULA_URL);
	}
	
	private void ShowPopup(bool pShow)
	{
		if (pShow)
		{
			_IsEulaActive = true;

			AcceptButton.Text = Data.GetAcceptButton();
			ReadButton.Text = Data.GetReadButton();
			
			ButtonInfo[] aButtonInfo = new ButtonInfo[2]{AcceptButton, ReadButton};
			
			TextInfo aInfo = new TextInfo();
			aInfo.Position = Settings.MessagePosition;
			aInfo.Text = Data.GetEulaMessage();
			
			// The callbacks are set each time the popup opens, so the ButtonInfo objects passed to
			// the popup manager point at this instance.
			AcceptButton.Callback = AcceptClicked;
			ReadButton.Callback = ReadClicked;
			
			Singleton<PopupManager>.Instance.ShowPopup("Eula_Popup", aInfo, aButtonInfo, 0f, 0f);
		}
		else
		{
			Singleton<PopupManager>.Instance.HideTopPopup();
			
			StartCoroutine(DelayInactive());
		}		
	}	
	
	private IEnumerator DelayInactive()
	{
		yield return new WaitForSeconds(1f);
		
		_IsEulaActive = false;
	}
}
