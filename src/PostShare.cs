/*
 * Runs two share buttons, one for the sound being listened to and one for a newly recorded sound.
 * It lights, blinks and pulses each button's glow, and posts to Facebook, Twitter or both when a
 * button is clicked within a timed window. ActivateListenShare and ActivateRecordShare open that
 * window, and a named timer coroutine closes it. A click in the window starts ShareSound per
 * platform, which sets _IsSharing to block further clicks and asks the server for a share link.
 * SocialManager events and FacebookPost then report the outcome, clear _IsSharing and show a
 * popup. GlowFade runs for each button for the component's whole life.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PostShare : MonoBehaviour
{
	public SimpleButton ShareListenBtn, ShareRecordBtn;
	public OptionsManager Options;

	/// <summary>
	/// Found on each button's "Button" child in Start; the alpha of their material colour is the
	/// visible glow.
	/// </summary>
	private Renderer _GlowListen, _GlowRecord;
	/// <summary>
	/// Both GlowFade loops read the same _CanFade and _FadeIn, so the two buttons pulse, stop and
	/// change direction together. The last Activate call decides _CanFade.
	/// </summary>
	private bool _CanFade, _FadeIn;
	/// <summary>
	/// _IsBlinking pauses GlowFade. _IsSharing makes both click handlers ignore taps until a
	/// success or failure handler clears it.
	/// </summary>
	private bool _IsBlinking, _IsNewSound, _IsSharing;
	private bool _IsListenActive, _IsRecordActive;
	/// <summary>
	/// The share window for each button: true from a blinking Activate call until SHARE_TIME
	/// passes, a post succeeds or ResetState runs.
	/// </summary>
	private bool _CanShareListen, _CanShareRecord;

	/// <summary>
	/// Set when a click came in during the window but no platform was chosen yet; DoPostIfNecessary
	/// reads them once the user picks one.
	/// </summary>
	public bool ShowSharingOptionsDuringListenShare, ShowSharingOptionsDuringRecordShare;

	public float FadeSpeed = 0.5f, MinimumFade = 0.3f;
	/// <summary>
	/// Length of the share window and of a full blink: 40 steps of SHARE_TIME / 40, which is 0.2 s
	/// each at 8.
	/// </summary>
	public static float SHARE_TIME = 8f;

	/// <summary>
	/// Holds the tweet text between PostToTwitter and the later OnGetTinyUrl callback, which
	/// appends the short link.
	/// </summary>
	private string _TwitterMessage = string.Empty;

	/// <summary>
	/// Glows start at alpha 0. The two GlowFade coroutines started here never end on their own.
	/// </summary>
	private void Start()
	{
		ShareListenBtn.OnMouseClicked += OnShareListenClicked;
		ShareRecordBtn.OnMouseClicked += OnShareRecordClicked;

		_GlowListen = ShareListenBtn.transform.FindChild("Button").GetComponent<Renderer>();
		_GlowListen.material.color = new Color(1f, 1f, 1f, 0f);
		
		_GlowRecord = ShareRecordBtn.transform.FindChild("Button").GetComponent<Renderer>();
		_GlowRecord.material.color = new Color(1f, 1f, 1f, 0f);

		StartCoroutine(GlowFade(_GlowListen));
		StartCoroutine(GlowFade(_GlowRecord));
	}

	/// <summary>
	/// pActive takes effect only when a platform is chosen, and pForceDisable overrides it. For
	/// example, with SocialPostState None, pActive true and pBlink true, the glow stays off but the
	/// window still opens and the button blinks, ending dark. A click then shows the sharing
	/// options.
	/// </summary>
	public void ActivateRecordShare(bool pActive, bool pBlink = false, bool pForceDisable = false)
	{
		if (Settings.SocialPostState != SocialState.None) _IsRecordActive = pActive;
		else _IsRecordActive = false;

		if (pForceDisable) _IsRecordActive = false;
		
		if (_IsRecordActive) _GlowRecord.material.color = new Color(1f, 1f, 1f, 1f);
		else _GlowRecord.material.color = new Color(1f, 1f, 1f, 0f);

		if (pBlink) {
			_CanShareRecord = true;
			StartCoroutine(BlinkButtons(_GlowRecord.gameObject, !_IsRecordActive));	
		}
		else _CanShareRecord = false;

		// This also switches the listen button's pulse, because _CanFade is shared.
		_CanFade = (_IsRecordActive) ? true : false;

		// Closes the share window SHARE_TIME seconds later; a new window restarts the timer.
		if (_CanShareRecord) { StopCoroutine("disableShareButton"); StartCoroutine("disableShareButton"); }
	}

	/// <summary>
	/// Same rules as ActivateRecordShare, applied to the listen button and its window.
	/// </summary>
	public void ActivateListenShare(bool pActive, bool pBlink = false, bool pForceDisable = false)
	{
		if (Settings.SocialPostState != SocialState.None) _IsListenActive = pActive;
		else _IsListenActive = false;
		
		if (pForceDisable) _IsListenActive = false;
		
		if (_IsListenActive) _GlowListen.material.color = new Color(1f, 1f, 1f, 1f); 
		else _GlowListen.material.color = new Color(1f, 1f, 1f, 0f);
		
		if (pBlink) {
			_CanShareListen = true;
			StartCoroutine(BlinkButtons(_GlowListen.gameObject, !_IsListenActive));	
		}
		else _CanShareListen = false;

		_CanFade = (_IsListenActive) ? true : false;
		
		if (_CanShareListen) { StopCoroutine("disableShareButton"); StartCoroutine("disableShareButton"); }
	}

	#region SHARING
	/// <summary>
	/// Taps are ignored while sharing. In the window with a platform chosen, it shares only once
	/// listening has started. In the window with no platform, it shows the options and flags the
	/// listen share for DoPostIfNecessary. Outside the window it only shows the options.
	/// </summary>
	private void OnShareListenClicked()
	{
		SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
		if (!_IsSharing) {
			Debug.Log("CanShareListen: " + _CanShareListen + " " + Settings.SocialPostState);
			if (_CanShareListen) {
					if (Settings.SocialPostState != SocialState.None) {
						if(Settings.IsStartedListening){
							switch (Settings.SocialPostState) {
							case SocialState.Facebook:
								StartCoroutine(ShareSound(ShareListenBtn.transform, false, SocialState.Facebook));
							break;
							case SocialState.Twitter:
								StartCoroutine(ShareSound(ShareListenBtn.transform, false, SocialState.Twitter));
							break;
							case SocialState.All:
								// Both coroutines run at once and share _IsSharing, so whichever
								// result handler runs first clears it.
								StartCoroutine(ShareSound(ShareListenBtn.transform, false, SocialState.Twitter));
								StartCoroutine(ShareSound(ShareListenBtn.transform, false, SocialState.Facebook));
							break;
							}
						}
				} else {
					Options.ShowSharingOptions();
					ShowSharingOptionsDuringListenShare = true;
					Debug.Log("ShowSharingOptionsDuringListenShare true");
				}
			}
			else {
				Options.ShowSharingOptions();
			}
		}
	}

	/// <summary>
	/// Same as the listen click, but it requires recording to have started and passes true so the
	/// share counts as a new sound.
	/// </summary>
	private void OnShareRecordClicked()
	{
		SoundManager.Instance.PlaySound(SoundManager.SoundType.Tap);
		if (!_IsSharing) {
			if (_CanShareRecord) {
		    	if (Settings.SocialPostState != SocialState.None) {
					if(Settings.IsStartedRecording){
						switch (Settings.SocialPostState) {
							case SocialState.Facebook:
								StartCoroutine(ShareSound( ShareListenBtn.transform , true, SocialState.Facebook));
								break;
							case SocialState.Twitter:
								StartCoroutine(ShareSound( ShareListenBtn.transform , true, SocialState.Twitter));
								break;
							case SocialState.All:
								StartCoroutine(ShareSound(ShareListenBtn.transform, true, SocialState.Twitter));
								StartCoroutine(ShareSound(ShareListenBtn.transform, true, SocialState.Facebook));
								break;
						}
					}
		    	} else {
		    		Options.ShowSharingOptions();
		    		ShowSharingOptionsDuringRecordShare = true;
		    	}
	    	} else {
		    	Options.ShowSharingOptions();
		   }
	    }
	}
	
	private void ShowIsSharing()
	{
		TextInfo textInfo = new TextInfo();
		textInfo.Position = Settings.MessagePosition;
		textInfo.Text = Data.GetIsSharing();
		PopupManager.Instance.ShowPopup("Share", textInfo, null);
	}

	/// <summary>
	/// Toggles the button's active state 40 times. The count is even and there is no wait after the
	/// last toggle, so a full run ends in the starting state after about SHARE_TIME. If _IsBlinking
	/// is cleared meanwhile, it toggles once more, sets the final alpha from pDisableAfter and
	/// stops.
	/// </summary>
	private IEnumerator BlinkButtons(GameObject pButton, bool pDisableAfter)
	{
		_IsBlinking = true;

		float blinkWaitTime = SHARE_TIME / 40f;
		int count = 40;

		for (int i = 0; i < count; i++) {

			if (pButton.activeInHierarchy) { 
				pButton.renderer.material.color = new Color(1f, 1f, 1f, 0f);
				pButton.SetActive(false); 
			}
			else { 
				pButton.renderer.material.color = new Color(1f, 1f, 1f, 1f);
				pButton.SetActive(true);
			}
			if (_IsBlinking) {
				if (i < count - 1) yield return new WaitForSeconds(blinkWaitTime);
			} else {
				if (pDisableAfter) pButton.renderer.material.color = new Color(1f, 1f, 1f, 0f);
				else pButton.renderer.material.color = new Color(1f, 1f, 1f, 1f);
				break;
			}
		}
		// This is a shared flag, so it also stops any other blink that is still running, and it
		// releases GlowFade.
		_IsBlinking = false;
	}

	public void ResetState()
	{
		_CanShareRecord = false;
		_CanShareListen = false;
		_IsRecordActive = false;
		_IsBlinking = false;
		// The string overload only stops coroutines started by name, as the timer is; clearing
		// _IsBlinking ends a blink.
		StopCoroutine("disableShareButton");
		StopCoroutine("BlinkButtons");
	}

	/// <summary>
	/// Started and stopped by name so a new window, or ResetState, can cancel a pending timer.
	/// </summary>
	private IEnumerator disableShareButton()
	{
		yield return new WaitForSeconds(SHARE_TIME);

		_CanShareRecord = false;
		_CanShareListen = false;
		_IsRecordActive = false;
	}

	/// <summary>
	/// Shows the sharing popup first, then waits half a second before posting. canSend is read
	/// before the wait, so a platform change during the wait does not alter it.
	/// </summary>
	private IEnumerator ShareSound(Transform pButton, bool pIsNewSound, SocialState targetPlatform)
	{
		ShowIsSharing();

		_IsSharing = true;
		var canSend = (Settings.SocialPostState == SocialState.None) ? false : true;

		yield return new WaitForSeconds(0.5f);

		// A new sound cannot be shared while the audio queue is full; the attempt ends with a
		// popup and unblocks clicks.
		if (Settings.IsAudioQueueFilled == true && pIsNewSound == true) {
			_IsSharing = false;
			ShowQueueNotReady();
			yield break;
		}

		if (canSend) {
			_IsNewSound = pIsNewSound;

			if (targetPlatform == SocialState.Twitter) {
				var message = string.Empty;
				if (pIsNewSound) {
					if (Settings.Pool == "NL") {
						message = "Luister naar mijn Voxx! Deel een gesproken selfie/geheim/muziek/grap #Voxxboxx #siyfs " ;
					} else {
						message = "Listen to my Voxx! Share a spoken selfie/secret/music/joke #Voxxboxx #siyfs ";
					}
				} else {
					if (Settings.Pool == "NL") {
						message = "Luister naar deze Voxx! Deel een gesproken selfie/geheim/muziek/grap #Voxxboxx #siyfs ";
					} else {
						message = "Listen to this Voxx! Share a spoken selfie/secret/music/joke #Voxxboxx #siyfs ";
					}
				}
				// The link is not known yet; OnGetTinyUrl appends the shortened one to this stored
				// message.
				PostToTwitter(message, pIsNewSound);
			}
			else if (targetPlatform == SocialState.Facebook) {
				PostToFacebook(pIsNewSound);
			}
			else _IsSharing = false;
		}
	}

	private void ShowQueueNotReady() 
	{
		TextInfo textInfo = new TextInfo();
		textInfo.Position = Settings.MessagePosition;
		textInfo.Text = Data.GetQueueNotReady();
		PopupManager.Instance.ShowPopup("Share", textInfo, null);
	}
	#endregion

	#region Social 
	/// <summary>
	/// Handlers attach only if SocialManager already exists, and OnDisable detaches the same four.
	/// The events reach every subscribed component, not just this one.
	/// </summary>
	private void OnEnable()
	{
		if (SocialManager.Instance != null)
		{
			SocialManager.Instance.OnLoginFailed += OnLoginFailed;
			SocialManager.Instance.OnPostSuccess += OnPostSuccess;
			SocialManager.Instance.OnPostFailed += OnPostFailed;
			SocialManager.Instance.OnGetTinyUrl += OnGetTinyUrl;
		}
	}

	private void OnDisable()
	{
		if (SocialManager.Instance != null)
		{
			SocialManager.Instance.OnLoginFailed -= OnLoginFailed;
			SocialManager.Instance.OnPostSuccess -= OnPostSuccess;
			SocialManager.Instance.OnPostFailed -= OnPostFailed;
			SocialManager.Instance.OnGetTinyUrl -= OnGetTinyUrl;
		}
	}

	public void PostToFacebook(bool pIsNewSound)
	{
		StartCoroutine(FacebookPost(pIsNewSound));
	}

	/// <summary>
	/// Fails after about 10 seconds of frame time, or when the server body contains "ERROR".
	/// Otherwise it calls this class's own success handler directly rather than going through a
	/// SocialManager event.
	/// </summary>
	private IEnumerator FacebookPost(bool pIsNewSound)
	{
		string token = SocialManager.Instance.GetFacebookToken();
		WWW share = new WWW(Settings.GetURLShare("FACEBOOK", pIsNewSound, token));

		float timer = 0f;
		while (!share.isDone) {
			timer += Time.deltaTime;
			if (timer > 10f) {
				share.Dispose();
				OnPostFailed(SocialState.Facebook);
				yield break;
			}
			yield return null;
		}

		if (share.error == null) {
				Debug.Log("SERVER RESPONSE: " + share.text);
			if (!share.text.Contains("ERROR")) {
				OnPostSuccess(SocialState.Facebook);
			}
			else {
				OnPostFailed(SocialState.Facebook);
				Debug.LogError(share.text);
			}
		}
		else {
				OnPostFailed(SocialState.Facebook);
			Debug.LogError(share.error);
		}
		yield return null;
	}

	public void PostToTwitter(string pMessage, bool pIsNewSound)
	{
		_TwitterMessage = pMessage;
		StartCoroutine(TwitterPost(pIsNewSound));
	}

	/// <summary>
	/// A short link containing "ERROR" counts as a failure. Otherwise the stored message plus the
	/// link is posted, and the result comes back through the OnPostSuccess or OnPostFailed events.
	/// </summary>
	private void OnGetTinyUrl(string pUrl)
	{
		var fullMessage = _TwitterMessage + pUrl;
		if (!pUrl.Contains("ERROR")) {
			SocialManager.Instance.PostToTwitter(fullMessage);
		}
		else OnPostFailed(SocialState.Twitter);
	}

	/// <summary>
	/// The server's response body is the link to shorten; shortening and posting continue in
	/// OnGetTinyUrl.
	/// </summary>
	private IEnumerator TwitterPost(bool pIsNewSound)
	{
		WWW share = new WWW(Settings.GetURLShare("TWITTER", pIsNewSound, string.Empty));
		while (!share.isDone) { yield return null; }

		if (share.error == null) {
				Debug.Log("SERVER RESPONSE: " + share.text);
			if (!share.text.Contains("ERROR")) {
				SocialManager.Instance.ConvertToTinyUrl(share.text);
			}
			else {
				OnPostFailed(SocialState.Twitter);
				Debug.LogError(share.text);
			}
		}
		else {
				OnPostFailed(SocialState.Twitter);
			Debug.LogError(share.error);
		}
		yield return null;
	}

	/// <summary>
	/// Closes both buttons only when the failed platform is the single one chosen; with All,
	/// nothing changes.
	/// </summary>
	private void OnLoginFailed(SocialState pState)
	{
		if (pState == SocialState.Facebook) {
			switch (Settings.SocialPostState) {
			case SocialState.Facebook:
				ActivateRecordShare(false);
				ActivateListenShare(false);
				break;
			}
		}
		else if (pState == SocialState.Twitter) {
			switch (Settings.SocialPostState) {
			case SocialState.Twitter:
				ActivateRecordShare(false);
				ActivateListenShare(false);
				break;
			}
		}
	}

	/// <summary>
	/// Success closes both share windows and unblocks clicks, whichever button started the share.
	/// </summary>
	private void OnPostSuccess(SocialState pState)
	{
		if (pState == SocialState.Facebook) {
			TextInfo textInfo = new TextInfo();
			textInfo.Position = Settings.MessagePosition;
			textInfo.Text = Data.GetShareSuccess("Facebook");
			PopupManager.Instance.ShowPopup("Share", textInfo, null);
			
			if (_CanShareListen) _CanShareListen = false;
			if (_CanShareRecord) _CanShareRecord = false;
			_IsSharing = false;
		}
		else if (pState == SocialState.Twitter) {
			if (_CanShareListen) _CanShareListen = false;
			if (_CanShareRecord) _CanShareRecord = false;
			_IsSharing = false;

			TextInfo textInfo = new TextInfo();
			textInfo.Position = Settings.MessagePosition;
			textInfo.Text = Data.GetShareSuccess("Twitter");
			PopupManager.Instance.ShowPopup("Share", textInfo, null);
		}
	}

	/// <summary>
	/// Failure only unblocks clicks, so the window stays open and the user can retry until the
	/// timer closes it.
	/// </summary>
	private void OnPostFailed(SocialState pState)
	{
		if (pState == SocialState.Facebook) {
				TextInfo textInfo = new TextInfo();
				textInfo.Position = Settings.MessagePosition;
				textInfo.Text = Data.GetShareFailed("Facebook");
				PopupManager.Instance.ShowPopup("Share", textInfo, null);
				_IsSharing = false;
		}
		else if (pState == SocialState.Twitter) {
				TextInfo textInfo = new TextInfo();
				textInfo.Position = Settings.MessagePosition;
				textInfo.Text = Data.GetShareFailed("Twitter");
				PopupManager.Instance.ShowPopup("Share", textInfo, null);
				_IsSharing = false;
		}
	}
	#endregion

	/// <summary>
	/// While _CanFade holds, alpha swings between 1 and MinimumFade at FadeSpeed per second. With
	/// 0.5 and 0.3, each half of the swing takes 1.4 s. All waits step aside while a blink runs.
	/// </summary>
	private IEnumerator GlowFade(Renderer pButton)
	{
		while (true) {
			while (_IsBlinking) yield return null;
			_FadeIn = true;

			Color prevCol = pButton.material.color;
			prevCol.a = 0f;
			
			while (_CanFade) {
				Color col = new Color(prevCol.r,prevCol.g, prevCol.b, 1f);
			
				while (!_FadeIn) {
					while (_IsBlinking) { yield return null; }

					col.a -= Time.deltaTime * FadeSpeed;
					yield return null;
					// The check comes after the yield, so a stop takes effect within one frame,
					// and alpha is clamped to the limit.
					if (col.a < MinimumFade || !_CanFade) {
						_FadeIn = true;
						col.a = MinimumFade;
						break;
					}
					pButton.material.color = col;
				}

				while (_FadeIn) {
					while (_IsBlinking) { yield return null; }

					col.a += Time.deltaTime * FadeSpeed;
					yield return null;
					if (col.a > 1f || !_CanFade) {
						_FadeIn = false;
						col.a = 1f;
						break;
					}
					pButton.material.color = col;
				}
				pButton.material.color = col;
				yield return null;
			}
			// While fading is off and no blink runs, this writes alpha 0 every frame, so the
			// Activate glow stays visible only while fading is on.
			pButton.material.color = prevCol;
			yield return null;
		}
	}

	/// <summary>
	/// Takes the platform the user just picked in the options. If both flags are set, it starts two
	/// shares; the flags are left as they are.
	/// </summary>
	public void DoPostIfNecessary(SocialState targetPlatform)
	{   
		if (ShowSharingOptionsDuringListenShare == true) {
			StartCoroutine(ShareSound( ShareListenBtn.transform , false, targetPlatform));
			Debug.Log("DoPostIfNecessary succes during listen");
		} 
		if (ShowSharingOptionsDuringRecordShare == true) {
			StartCoroutine(ShareSound( ShareListenBtn.transform , true, targetPlatform));
			Debug.Log("DoPostIfNecessary succes during record");
		}
	}
}
