/*
 * Posts the most recently played sound to Facebook or Twitter when a button is clicked. Each click
 * first fetches the sound's link from the server through GetSoundURL, with a limited number of
 * attempts. Facebook then asks SocialManager for the user's name and builds the post in OnGetMe,
 * while Twitter asks for a short link and builds the tweet in OnGetTinyUrl. Results come back
 * through SocialManager events and show a popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PostSocialListen : MonoBehaviour
{
	/// <summary>
	/// At 3, the link fetch runs at most twice: tries 1 and 2 fetch, and try 3 breaks out as a
	/// failure.
	/// </summary>
	private const int MAXTRYCOUNT = 3;

	public SimpleButton FacebookBtn, TwitterBtn;

	/// <summary>
	/// Written by GetSoundURL and read by the Delay coroutines; OnGetMe puts _ListenAudioUrl into
	/// the Facebook post as its link.
	/// </summary>
	private bool _ReceivedSoundUrl;
	private string _ListenAudioUrl = string.Empty;

	private void Start()
	{
		FacebookBtn.OnMouseClicked += OnFacebookClicked;
		TwitterBtn.OnMouseClicked += OnTwitterClicked;
	}
	
	/// <summary>
	/// A body containing "exist" means there is no sound; any other successful body is taken whole
	/// as the link.
	/// </summary>
	private IEnumerator GetSoundURL()
	{
		_ReceivedSoundUrl = false;
		WWW listen = new WWW(Settings.GetURLGetLast());
		while (!listen.isDone) { yield return null; }

		if (listen.error == null) {
				Debug.Log("SERVER RESPONSE: " + listen.text);
			if (!listen.text.Contains("exist")) {
				_ReceivedSoundUrl = true;
				_ListenAudioUrl = listen.text;
			}
			else _ReceivedSoundUrl = false;
		}
		else {
			Debug.Log("SERVER RESPONSE: " + listen.error);
			_ReceivedSoundUrl = false;
		}
		listen.Dispose();
	}
	
	#region Social 
	private void OnEnable()
	{
		if (SocialManager.Instance != null)
		{
			SocialManager.Instance.OnPostSuccess += OnPostSuccess;
			SocialManager.Instance.OnPostFailed += OnPostFailed;
			SocialManager.Instance.OnGetMe += OnGetMe;
			SocialManager.Instance.OnGetTinyUrl += OnGetTinyUrl;
		}
	}

	private void OnDisable()
	{
		if (SocialManager.Instance != null)
		{
			SocialManager.Instance.OnPostSuccess -= OnPostSuccess;
			SocialManager.Instance.OnPostFailed -= OnPostFailed;
			SocialManager.Instance.OnGetMe -= OnGetMe;
			SocialManager.Instance.OnGetTinyUrl -= OnGetTinyUrl;
		}
	}
	
	private void OnFacebookClicked()
	{
		Debug.Log("FB CLICKED_LISTEN");
		PostToFacebook ();	
	}

	private void OnTwitterClicked()
	{
		Debug.Log("TWT CLICKED_LISTEN");
		PostToTwitter();	
	}
	
	public void PostToFacebook()
	{
		StartCoroutine("DelayFacebookPost");
	}
	
	/// <summary>
	/// Only the first name goes into the message. The text is Dutch when Settings.Pool is "NL" and
	/// English otherwise.
	/// </summary>
	private void OnGetMe(string pFirstName, string pLastName)
	{
		string message = string.Empty;
		string title = string.Empty;
		
		if (Settings.Pool == "NL") 
		{
			message = pFirstName + " heeft deze Voxx beluisterd. Klik op de link om hem zelf te beluisteren.";
			title = "Luister naar deze Voxx";
		} 
		else 
		{
			message = pFirstName + " has listened to this Voxx. Click on the link to listen to it yourself.";
			title = "Listen to this Voxx";
		}
		
		// Passed as the post's name, while the sound link goes in the link argument.
		string postName = "VoxxBoxx";
		string image = "http://images.example/icon.png?v=" + Settings.Version;
		string link = _ListenAudioUrl;
		
		SocialManager.Instance.PostWithLinkToFacebook(postName, title, message, image, link);
	}
	
	/// <summary>
	/// Starts from an empty link and runs the fetch by name, yielding until each attempt finishes
	/// before checking the flag.
	/// </summary>
	private IEnumerator DelayFacebookPost()
	{
		_ListenAudioUrl = string.Empty;
		_ReceivedSoundUrl = false;
		var tryCount = 0;
		while (!_ReceivedSoundUrl) {
			tryCount++;
			if (tryCount < MAXTRYCOUNT) yield return StartCoroutine("GetSoundURL");
			else break;
		}
		
		// This is reached only when every fetch failed; a successful fetch leaves the loop with
		// tryCount at most 2.
		if (tryCount >= MAXTRYCOUNT) {
			TextInfo textInfo = new TextInfo();
			textInfo.Position = Settings.MessagePosition;
			textInfo.Text = Data.GetShareFailed("Facebook");
			PopupManager.Instance.ShowPopup("Report Sent_Popup", textInfo, null);
		}
		else SocialManager.Instance.GetMeFacebook();
	}

	public void PostToTwitter()
	{
		StartCoroutine("DelayTwitterPost");
	}

	/// <summary>
	/// Runs for every short-link event while this component is enabled, not only for the ones
	/// requested here.
	/// </summary>
	private void OnGetTinyUrl(string pUrl) 
	{
		var message = string.Empty;
		if (Settings.Pool == "NL") 
		{
			message = "Ik heb net deze Voxx beluisterd, opgenomen met #VoxxBoxx " + pUrl;
		} 
		else 
		{
			message = "I just listened to this Voxx, recorded with #VoxxBoxx " + pUrl;
		}
		SocialManager.Instance.PostToTwitter(message);
	}
	
	private IEnumerator DelayTwitterPost()
	{
		_ListenAudioUrl = string.Empty;
		_ReceivedSoundUrl = false;
		
		var tryCount = 0;
		while (!_ReceivedSoundUrl) {
			tryCount++;
			if (tryCount < MAXTRYCOUNT) yield return StartCoroutine("GetSoundURL");
			else break;
		}
		
		if (tryCount >= MAXTRYCOUNT) {
			TextInfo textInfo = new TextInfo();
			textInfo.Position = Settings.MessagePosition;
			textInfo.Text = Data.GetShareFailed("Twitter");
			PopupManager.Instance.ShowPopup("Report Sent_Popup", textInfo, null);
		}
		else SocialManager.Instance.ConvertToTinyUrl(_ListenAudioUrl);
	}
	
	/// <summary>
	/// Only shows the result popup, since posting here keeps no state.
	/// </summary>
	private void OnPostSuccess(SocialState pState)
	{
		if (pState == SocialState.Facebook) {
			TextInfo textInfo = new TextInfo();
			textInfo.Position = Settings.MessagePosition;
			textInfo.Text = Data.GetShareSuccess("Facebook");
			PopupManager.Instance.ShowPopup("Report Sent_Popup", textInfo, null);
		}
		else if (pState == SocialState.Twitter) {
			TextInfo textInfo = new TextInfo();
			textInfo.Position = Settings.MessagePosition;
			textInfo.Text = Data.GetShareSuccess("Twitter");
			PopupManager.Instance.ShowPopup("Report Sent_Popup", textInfo, null);
		}
	}

	private void OnPostFailed(SocialState pState)
	{
		if (pState == SocialState.Facebook) {
				TextInfo textInfo = new TextInfo();
				textInfo.Position = Settings.MessagePosition;
				textInfo.Text = Data.GetShareFailed("Facebook");
				PopupManager.Instance.ShowPopup("Report Sent_Popup", textInfo, null);
		}
		else if (pState == SocialState.Twitter) {
				TextInfo textInfo = new TextInfo();
				textInfo.Position = Settings.MessagePosition;
				textInfo.Text = Data.GetShareFailed("Twitter");
				PopupManager.Instance.ShowPopup("Report Sent_Popup", textInfo, null);
		}
	}
	#endregion
}
