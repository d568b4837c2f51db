using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;

/// <summary>
/// Singleton wrapper over the Prime31 Facebook and Twitter plugins that turns their callbacks into
/// its own events tagged with a SocialState.
/// </summary>
public class SocialManager : Singleton<SocialManager>
{
	// Facebook specific
	private List<object> _CurrentPermissions = new List<object>();
	/// <summary>
	/// Nothing in this class writes to the backing list, so it stays empty unless callers fill it.
	/// </summary>
	public List<object> CurrentPermissions { 
		get { return _CurrentPermissions; }
	}
	
	// Facebook and Twitter specific
	public event GetMeHandler OnGetMe;
	public event TinyUrlHandler OnGetTinyUrl;
    public event PostHandlerPermission OnLoginSuccess;
    public event PostHandler OnLoginFailed, OnPostSuccess, OnPostFailed, OnFacebookPermissionSucces;
	
	protected SocialManager() { }
	
	// Get the current Facebook access token
	public string GetFacebookToken()
	{
		return FacebookCombo.getAccessToken();
	}
	
	// Check if the user is logged in to Twitter
	public bool IsTwitterLoggedIn()
	{
		return TwitterCombo.isLoggedIn();
	}
	
	// Check if there is a valid Facebook session
	public bool IsFacebookSessionValid()
	{
		return FacebookCombo.isSessionValid();
	}
	
	#region MonoBehaviour
	// Use this for initialization
	private void Start () 
	{
		// Both plugins are initialised before any login or post call, and the post state is reset
		// to None on every start.
		FacebookCombo.init();
		TwitterCombo.init(Settings.TwitterApiKey, Settings.TwitterApiSecret);
		
		Settings.SocialPostState = SocialState.None;
	}
	
	// Register all events from the Social plugins
	private void OnEnable()
	{
		// Facebook specific
		FacebookManager.shareDialogSucceededEvent += OnShareDialogSuccess;
		FacebookManager.shareDialogFailedEvent += OnShareDialogFailed;
		// Plugin handlers are attached in OnEnable and detached in OnDisable, so a disabled
		// manager raises none of its own events.
		FacebookManager.sessionOpenedEvent += OnFacebookLoginSuccess;
		FacebookManager.loginFailedEvent += OnFacebookLoginFailed;
		FacebookManager.reauthorizationSucceededEvent += OnPermissionRequestSuccess;
		FacebookManager.reauthorizationFailedEvent += OnPermissionRequestFailed;
		
		// Twitter specific
		TwitterManager.loginSucceededEvent += OnTwitterLoginSucces;
		TwitterManager.loginFailedEvent += OnTwitterLoginFailed;
		TwitterManager.requestDidFinishEvent += OnTwitterShareSucces;
		TwitterManager.requestDidFailEvent += OnTwitterShareFailed;
	}
	
	// Unregister all events from the Social plugins
	private void OnDisable()
	{
		// Facebook specific
		FacebookManager.shareDialogSucceededEvent -= OnShareDialogSuccess;
		FacebookManager.shareDialogFailedEvent -= OnShareDialogFailed;
		FacebookManager.sessionOpenedEvent -= OnFacebookLoginSuccess;
		FacebookManager.loginFailedEvent -= OnFacebookLoginFailed;
		FacebookManager.reauthorizationSucceededEvent -= OnPermissionRequestSuccess;
		FacebookManager.reauthorizationFailedEvent -= OnPermissionRequestFailed;
		
		// Twitter specific
		TwitterManager.loginSucceededEvent -= OnTwitterLoginSucces;
		TwitterManager.loginFailedEvent -= OnTwitterLoginFailed;
		TwitterManager.requestDidFinishEvent -= OnTwitterShareSucces;
		TwitterManager.requestDidFailEvent -= OnTwitterShareFailed;
	}
	#endregion
	
	#region Facebook
	// Login to Facebook if there is no valid session
	public void LoginFacebook(string[] permissions)
	{
		bool isValidSession = FacebookCombo.isSessionValid();
		if (!isValidSession)
		{
			// Only read permissions are asked for here; publishing rights are requested separately
			// after the session opens.
			FacebookCombo.loginWithReadPermissions(permissions);
		}
	}
	
	// Get the user details
	public void GetMeFacebook()
	{
		bool isValidSession = FacebookCombo.isSessionValid();
		if (isValidSession)
		{
			// Without a valid session the call is skipped and OnGetMe never fires.
			Facebook.instance.getMe(GetMeResult);
		}
	}

	// Handle the getMe results and trigger the Events
	private void GetMeResult(string error, FacebookMeResult returnData)
	{
		if (error != null)
		{
			// A failed request has no names, so the post it was for fails.
			Debug.Log("Facebook getMe failed: " + error);
			if (OnPostFailed != null)
			{
				OnPostFailed(SocialState.Facebook);
			}
		}
		else if (OnGetMe != null)
		{
			OnGetMe(returnData.first_name, returnData.last_name);
		}
	}
	
	// Use the Facebook share dialog to post information
	public void PostToFacebook(string pName, string pCaption, string pDescription, string pPictureUrl)
	{
		var properties = new Dictionary<string, object>()
		{
			{ "name", pName },
			{ "caption", pCaption },
			{ "description", pDescription },
			{ "picture", pPictureUrl }
		};

		FacebookCombo.showFacebookShareDialog(properties);
	}
	
	// Use the Facebook share dialog to post information with clickable link
	public void PostWithLinkToFacebook(string pName, string pCaption, string pDescription, string pPictureUrl, string pLink)
	{
		var properties = new Dictionary<string, object>()
		{
			{ "name", pName },
			{ "caption", pCaption },
			{ "description", pDescription },
			{ "picture", pPictureUrl },
			{ "link", pLink }
		};

		// The same as PostToFacebook, with an added link entry that makes the post clickable.
		FacebookCombo.showFacebookShareDialog(properties);
	}
	
	// Check if there are any publish actions
	public bool HasPublishPermission()
	{
		List<object> permissions = FacebookCombo.getSessionPermissions();
		if (permissions != null)
		{
			for (int i=0; i < permissions.Count; i++)
			{
				// Compares by string, so the permission list may hold any object type whose
				// ToString gives the permission name.
				if (permissions[i].ToString() == "publish_actions")
				{
					return true;
				}
			}
		}
		return false;
	}
	
	// Request permissions to the user
	public void RequestPermissions()
	{
		// Asks for the publish permissions listed in Settings.FacebookRequests, with the audience
		// set to friends.
		FacebookCombo.reauthorizeWithPublishPermissions(Settings.FacebookRequests, FacebookSessionDefaultAudience.Friends);
	}

	#endregion
	
	
	#region Twitter
	// Login to Twitter if there is no login detected
	public void LoginTwitter()
	{
		bool isLoggedIn = TwitterCombo.isLoggedIn();
		if (!isLoggedIn)
		{
			TwitterCombo.showLoginDialog();
		}
	}
	
	// Post information to Twitter
	public void PostToTwitter(string pDescription)
	{
		bool isLoggedIn = TwitterCombo.isLoggedIn();
		if (isLoggedIn)
		{
			// When not logged in the post is silently dropped and no success or failure event is
			// raised.
			TwitterCombo.postStatusUpdate(pDescription);
		}
	}
	
	// Convert and URL to a more easy readable format using TinyURL
	public void ConvertToTinyUrl(string pUrl)
	{
		StartCoroutine(GetTinyUrl(pUrl));
	}

	// Do the necessary coroutine network calls for the TinyURL webservice
	private IEnumerator GetTinyUrl(string pUrl)
	{
		string longUrl = pUrl;
		if (!pUrl.Contains("http://") && !pUrl.Contains("https://"))
		{
			longUrl = "http://" + pUrl;
		}
		WWW request = new WWW("http://tinyurl.com/api-create.php?url=" + WWW.EscapeURL(longUrl));
		while (!request.isDone) { yield return null; }
		
		if (request.error == null)
		{
			Debug.Log("URL: " + request.text);
			if (OnGetTinyUrl != null)
			{
				OnGetTinyUrl(request.text);
			}
		} else
		{
			Debug.Log("URL Error: " + request.error);
			if (OnGetTinyUrl != null)
			{
				// Subscribers get the literal "ERROR" in place of a short link and must check for
				// it.
				OnGetTinyUrl("ERROR");
			}
		}
	}
	#endregion
	
	#region Facebook Callbacks
	private void OnFacebookLoginSuccess()
	{
		// A login without publish rights starts a reauthorization at once, and the flag sent to
		// subscribers is the state from before that request.
		bool hasPublishPermissions = HasPublishPermission();
		if (!hasPublishPermissions)
		{
			RequestPermissions();
		}
		Debug.Log("Facebook login success");
		if (OnLoginSuccess != null)
		{
			OnLoginSuccess(SocialState.Facebook, hasPublishPermissions);
		}
	}
	
	private void OnFacebookLoginFailed(P31Error pError)
	{
		Debug.Log("Facebook login failed: " + pError.message);
		if (OnLoginFailed != null)
		{
			OnLoginFailed(SocialState.Facebook);
		}
	}
	
	/// <summary>
	/// A failed reauthorization is only logged and raises no event to subscribers.
	/// </summary>
	private void OnPermissionRequestSuccess()
	{
		Debug.Log("Facebook reauthorization success");
		if (OnFacebookPermissionSucces != null)
		{
			OnFacebookPermissionSucces(SocialState.Facebook);
		}
	}
	
	private void OnPermissionRequestFailed(P31Error pError)
	{
		Debug.Log("Facebook reauthorization failed: " + pError.message);
	}
	
	private void OnShareDialogSuccess(Dictionary<string, object> dict)
	{
		Debug.Log("Facebook share success");
		if (OnPostSuccess != null)
		{
			OnPostSuccess(SocialState.Facebook);
		}
	}
	
	private void OnShareDialogFailed(P31Error pError)
	{
		Debug.LogError("Facebook share failed: " + pError.message);
		if (OnPostFailed != null)
		{
			OnPostFailed(SocialState.Facebook);
		}
	}
	#endregion
	
	#region Twitter Callbacks
	private void OnTwitterLoginSucces(string pMessage)
	{
		Debug.Log("Twitter login success: " + pMessage);
		if (OnLoginSuccess != null)
		{
			// Twitter has no separate permission step, so the publish flag is always true.
			OnLoginSuccess(SocialState.Twitter, true);
		}
	}
	
	private void OnTwitterLoginFailed(string pError)
	{
		Debug.LogError("Twitter login failed: " + pError);
		if (OnLoginFailed != null)
		{
			OnLoginFailed(SocialState.Twitter);
		}
	}
	
	private void OnTwitterShareSucces(object pMessage)
	{
		Debug.Log("Twitter share success: " + pMessage);
		if (OnPostSuccess != null)
		{
			OnPostSuccess(SocialState.Twitter);
		}
	}
	
	private void OnTwitterShareFailed(string pError)
	{
		Debug.LogError("Twitter share failed: " + pError);
		if (OnPostFailed != null)
		{
			OnPostFailed(SocialState.Twitter);
		}
	}
	#endregion
}
