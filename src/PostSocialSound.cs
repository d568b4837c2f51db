/*
 * Lets the user turn Facebook and Twitter on and off as targets, stored in
 * Settings.SocialPostState as None, Facebook, Twitter or All. Turning a platform on requests its
 * login and swaps the button texture. PostToFacebook and PostToTwitter post a given audio link,
 * with the message built when SocialManager's name or short-link event arrives. With All, a
 * Facebook success chains into the Twitter post, so one popup reports both.
 */
using System;
using UnityEngine;

public class PostSocialSound : MonoBehaviour
{
	public SimpleButton FacebookBtn, TwitterBtn;
	/// <summary>
	/// Index 0 is the "off" texture and index 1 the "on" one, so at least two are needed.
	/// </summary>
	public Texture[] _Textures;

	private Material FacebookMaterial, TwitterMaterial;

	/// <summary>
	/// Kept for OnGetMe's link and for the Twitter post chained after a Facebook success.
	/// </summary>
	private string _AudioUrl = string.Empty;

	private void Start()
	{
		FacebookBtn.OnMouseClicked += OnFacebookClicked;
		TwitterBtn.OnMouseClicked += OnTwitterClicked;
		FacebookMaterial  = FacebookBtn.transform.FindChild("Button").GetComponent<Renderer>().material;
		TwitterMaterial   = TwitterBtn.transform.FindChild("Button").GetComponent<Renderer>().material;
		
		FacebookMaterial.mainTexture = _Textures[0];
		TwitterMaterial.mainTexture = _Textures[0];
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

	/// <summary>
	/// Works like a bit toggle. Turning on moves None to Facebook and Twitter to All, and then
	/// requests login. Turning off moves All to Twitter and Facebook to None. Only this button's
	/// texture changes.
	/// </summary>
	private void OnFacebookClicked()
	{
		Debug.Log("FB CLICKED");
		if (Settings.SocialPostState == SocialState.None || Settings.SocialPostState == SocialState.Twitter) {
			
			// CHECKING THIS BECAUSE OF CONTINOUS CLICKING WIHTOUT GOING BACK TO THE MENU
			if (Settings.SocialPostState == SocialState.Twitter) {
				Settings.SocialPostState = SocialState.All;
			} else {
				Settings.SocialPostState = SocialState.Facebook;
			}
			
			SocialManager.Instance.LoginFacebook(Settings.FacebookPermisions);
			FacebookMaterial.mainTexture = _Textures[1];
		}
		else {
			// CHECKING THIS BECAUSE OF CONTINOUS CLICKING WIHTOUT GOING BACK TO THE MENU
			if (Settings.SocialPostState == SocialState.All) {
				Settings.SocialPostState = SocialState.Twitter;
			} else {
				Settings.SocialPostState = SocialState.None;
			}
			FacebookMaterial.mainTexture = _Textures[0];
		}
	}

	/// <summary>
	/// Mirror of the Facebook toggle: None to Twitter and Facebook to All when turning on, All to
	/// Facebook and Twitter to None when turning off.
	/// </summary>
	private void OnTwitterClicked()
	{
		Debug.Log("TWT CLICKED");
		if (Settings.SocialPostState == SocialState.None || Settings.SocialPostState == SocialState.Facebook) {

			// CHECKING THIS BECAUSE OF CONTINOUS CLICKING WIHTOUT GOING BACK TO THE MENU
			if (Settings.SocialPostState == SocialState.Facebook) {
				Settings.SocialPostState = SocialState.All;
			} else {
				Settings.SocialPostState = SocialState.Twitter;
			}

			SocialManager.Instance.LoginTwitter();
			TwitterMaterial.mainTexture = _Textures[1];
		}
		else {
			// CHECKING THIS BECAUSE OF CONTINOUS CLICKING WIHTOUT GOING BACK TO THE MENU
			if (Settings.SocialPostState == SocialState.All) {
				Settings.SocialPostState = SocialState.Facebook;
			} else {
				Settings.SocialPostState = SocialState.None;
			}

			TwitterMaterial.mainTexture = _Textures[0];
		}
	}
	
	/// <summary>
	/// The post itself is built in OnGetMe once SocialManager returns the user's name.
	/// </summary>
	public void PostToFacebook(string pAudioUrl)
	{
		_AudioUrl = pAudioUrl;
		SocialManager.Instance.GetMeFacebook();
	}
	
	private void OnGetMe(string pFirstName, string pLastName)
	{
		string message = string.Empty;
		string title = string.Empty;

		if (Settings.Pool == "NL") 
		{
			message = pFirstName + " heeft een Voxx opgenomen. Klik op de link om hem te beluisteren.";
			title = "Luister naar mijn Voxx";
		} 
		else 
		{
			message = pFirstName + " has recorded a Voxx. Click on the link to hear it.";
			title = "Listen to my Voxx";
		}
		
		string postName = "VoxxBoxx";
		string image = "http://images.example/icon.png?v=" + Settings.Version;
		string link = _AudioUrl;
		
		SocialManager.Instance.PostWithLinkToFacebook(postName, title, message, image, link);
	}

	/// <summary>
	/// Stores the link as well, then the tweet is built in OnGetTinyUrl once the short link
	/// arrives.
	/// </summary>
	public void PostToTwitter(string pAudioUrl)
	{
		_AudioUrl = pAudioUrl;

		SocialManager.Instance.ConvertToTinyUrl(pAudioUrl);
	}

	private void OnGetTinyUrl(string pUrl) 
	{
		var message = string.Empty;

		if (Settings.Pool == "NL") 
		{
			message = "Luister nu naar mijn Voxx, opgenomen met #VoxxBoxx " + pUrl;
		} 
		else 
		{
			message = "Listen to my Voxx now, recorded with #VoxxBoxx " + pUrl;
		}
		
		SocialManager.Instance.PostToTwitter(message);
	}
	
	/// <summary>
	/// With All, a Facebook success starts the Twitter post instead of showing a popup, and the
	/// later Twitter success shows one popup naming both platforms.
	/// </summary>
	private void OnPostSuccess(SocialState pState)
	{
		if (pState == SocialState.Facebook) {

			if (Settings.SocialPostState == SocialState.All) {
				PostToTwitter(_AudioUrl);
			}
			else {
				TextInfo textInfo = new TextInfo();
				textInfo.Position = Settings.MessagePosition;
				textInfo.Text = Data.GetShareSuccess("Facebook");
				PopupManager.Instance.ShowPopup("Report Sent_Popup", textInfo, null);
			}
		}
		else if (pState == SocialState.Twitter) {
			TextInfo textInfo = new TextInfo();
			textInfo.Position = Settings.MessagePosition;
			if (Settings.SocialPostState == SocialState.All) {
				textInfo.Text = Data.GetShareSuccess("Facebook & Twitter");
			} else {
				textInfo.Text = Data.GetShareSuccess("Twitter");
			}
			PopupManager.Instance.ShowPopup("Report Sent_Popup", textInfo, null);
		}
	}

	/// <summary>
	/// A Facebook failure under All ends the chain, because Twitter is only posted after a Facebook
	/// success.
	/// </summary>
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
