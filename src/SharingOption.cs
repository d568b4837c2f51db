/*
 * Manages the Facebook and Twitter sharing toggles, whose combined choice is
 * Settings.SocialPostState (None, Twitter, Facebook or All), persisted as an int under
 * "social_state". Each button's texture index 0 shows off and 1 shows on. After every change,
 * Share's listen and record sharing are enabled exactly when the state is not None. Clicks flip
 * the state at once and start a login when needed, and the SocialManager login events then post or
 * undo the flip on failure. CheckSocialConnection runs on start, on resume and when the panel
 * becomes visible, and drops any network whose session is no longer valid.
 */
using UnityEngine;
using System.Collections;

public class SharingOption : MonoBehaviour
{
    public SimpleButton FacebookBtn;
    public Texture[] FacebookTextures;
    public SimpleButton TwitterBtn;
    public Texture[] TwitterTextures;

    public TextMesh Text;

    public PostShare Share;
    public SimpleHelp_Share HelpShare;

    public GameObject ClickBlocker;

    private Material _FacebookMat;
    private Material _TwitterMat;
    /// <summary>
    /// Holds the last seen visibility of FacebookBtn, so Update acts only on the frame the panel is
    /// shown or hidden.
    /// </summary>
    private bool _IsCurrentyEnabled;
    /// <summary>
    /// Set while CheckSocialConnection runs so resume and Update do not start a second overlapping
    /// check.
    /// </summary>
    private bool _IsCheckingSocial;
    /// <summary>
    /// Set from a login request until a login success or failure event; a check started meanwhile
    /// exits at once, so it cannot drop a network whose login is still in progress.
    /// </summary>
    private bool _IsLoggingIn;

    private IEnumerator Start()
    {
        // The blocker is hidden before the wait, while materials and click handlers are set up
        // only after it, so taps in the first half second have no effect.
        ClickBlocker.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        _FacebookMat = FacebookBtn.renderer.material;
        _TwitterMat = TwitterBtn.renderer.material;

        FacebookBtn.OnMouseClicked += OnFacebookClicked;
        TwitterBtn.OnMouseClicked += OnTwitterClicked;

        if (PlayerPrefs.HasKey("social_state"))
        {
            // The saved int is cast straight back to SocialState, so the enum's numeric values
            // must stay stable.
            Settings.SocialPostState = (SocialState)PlayerPrefs.GetInt("social_state");
            switch (Settings.SocialPostState)
            {
                case SocialState.None:
                    _FacebookMat.mainTexture = FacebookTextures[0];
                    _TwitterMat.mainTexture = TwitterTextures[0];
                    break;
                case SocialState.Twitter:
                    _FacebookMat.mainTexture = FacebookTextures[0];
                    _TwitterMat.mainTexture = TwitterTextures[1];
                    break;
                case SocialState.Facebook:
                    _FacebookMat.mainTexture = FacebookTextures[1];
                    _TwitterMat.mainTexture = TwitterTextures[0];
                    break;
                case SocialState.All:
                    _FacebookMat.mainTexture = FacebookTextures[1];
                    _TwitterMat.mainTexture = TwitterTextures[1];
                    break;
            }

            if (Settings.SocialPostState != SocialState.None)
            {
                Share.ActivateListenShare(true, false);
                Share.ActivateRecordShare(true, false);
            }
            else
            {
                Share.ActivateListenShare(false, false);
                Share.ActivateRecordShare(false, false);
            }

            // The restored state stands only until this check compares it with the live sessions 3
            // seconds later.
            StartCoroutine(CheckSocialConnection(3f));
        }
        else
        {
            // On first run there is nothing to restore, so None is stored and no check is started.
            PlayerPrefs.SetInt("social_state", (int)SocialState.None);
            PlayerPrefs.Save();
        }
    }

    private IEnumerator CheckSocialConnection(float pWaitTime)
    {
        // Leaving here also leaves _IsCheckingSocial untouched, so the callers' guard does not
        // block a later check.
        if(_IsLoggingIn)
            yield break;

        _IsCheckingSocial = true;
        yield return new WaitForSeconds(pWaitTime);
        // Only removes networks, never adds one. For example, All with a valid Facebook session
        // but no Twitter login becomes Facebook, and only the Twitter button turns off; None is
        // never changed.
        if (Settings.SocialPostState == SocialState.All)
        {
            if (!SocialManager.Instance.IsFacebookSessionValid() && !SocialManager.Instance.IsTwitterLoggedIn())
            {
                Settings.SocialPostState = SocialState.None;
                _FacebookMat.mainTexture = FacebookTextures[0];
                _TwitterMat.mainTexture = TwitterTextures[0];
            }
            else if (!SocialManager.Instance.IsFacebookSessionValid())
            {
                Settings.SocialPostState = SocialState.Twitter;
                _FacebookMat.mainTexture = FacebookTextures[0];
            }
            else if (!SocialManager.Instance.IsTwitterLoggedIn())
            {
                Settings.SocialPostState = SocialState.Facebook;
                _TwitterMat.mainTexture = TwitterTextures[0];
            }
        }
        else if (Settings.SocialPostState == SocialState.Facebook)
        {
            if (!SocialManager.Instance.IsFacebookSessionValid())
            {
                Settings.SocialPostState = SocialState.None;
                _FacebookMat.mainTexture = FacebookTextures[0];
            }
        }
        else if (Settings.SocialPostState == SocialState.Twitter)
        {
            if (!SocialManager.Instance.IsTwitterLoggedIn())
            {
                Settings.SocialPostState = SocialState.None;
                _TwitterMat.mainTexture = TwitterTextures[0];
            }
        }

        // The checked state is saved every time, even when nothing changed.
        PlayerPrefs.SetInt("social_state", (int)Settings.SocialPostState);
        PlayerPrefs.Save();

        if (Settings.SocialPostState == SocialState.None)
        {
            Share.ActivateListenShare(false, false);
            Share.ActivateRecordShare(false, false);
        }
        else
        {
            Share.ActivateListenShare(true, false);
            Share.ActivateRecordShare(true, false);
        }

        yield return null;
        _IsCheckingSocial = false;
    }

    private void OnApplicationPause(bool pPaused)
    {
        // Runs only on resume (pPaused false), rechecking after 0.5 seconds unless a check is
        // already running.
        if (!pPaused)
        {
            Debug.Log("CHECKING SOCIAL CONNECTIVITY AFTER PAUSED");
            if (!_IsCheckingSocial)
                StartCoroutine(CheckSocialConnection(0.5f));
        }
    }

    private void OnEnable()
    {
        // Handlers are attached on each enable and removed on each disable, so a disabled panel
        // receives no login events; the null checks cover a missing manager.
        if (SocialManager.Instance != null)
        {
            SocialManager.Instance.OnLoginSuccess += OnLoginSuccess;
            SocialManager.Instance.OnLoginFailed += OnLoginFailed;
            SocialManager.Instance.OnFacebookPermissionSucces += OnFacebookPermissionSucces;
        }
    }

    private void OnDisable()
    {
        if (SocialManager.Instance != null)
        {
            SocialManager.Instance.OnLoginSuccess -= OnLoginSuccess;
            SocialManager.Instance.OnLoginFailed -= OnLoginFailed;
            SocialManager.Instance.OnFacebookPermissionSucces -= OnFacebookPermissionSucces;
        }
    }

    private void Update()
    {
        // Fires once on the frame FacebookBtn becomes active in the hierarchy: sessions are
        // rechecked and the label is reloaded from Data.
        if ((this.FacebookBtn.gameObject.activeInHierarchy) && _IsCurrentyEnabled != (FacebookBtn.gameObject.activeInHierarchy))
        {
            if (!_IsCheckingSocial)
                StartCoroutine(CheckSocialConnection(0.5f));

            Text.text = Data.GetOptionsSharing();
			_IsCurrentyEnabled = true;
        }
        else if ((!this.FacebookBtn.gameObject.activeInHierarchy) && _IsCurrentyEnabled != (FacebookBtn.gameObject.activeInHierarchy))
        {
            // Fires once when the panel is hidden. With any network chosen, sharing is enabled and
            // the share help is shown; with None, sharing is disabled with the extra true
            // argument.
            _IsCurrentyEnabled = false;
            if (Settings.SocialPostState != SocialState.None)
            {
                Share.ActivateListenShare(true, false);
                Share.ActivateRecordShare(true, false);
                HelpShare.ShowSharingHelp();
            }
            else
            {
                Share.ActivateListenShare(false, false, true);
                Share.ActivateRecordShare(false, false, true);
            }
        }
    }

    private void OnFacebookClicked()
    {
        bool pWithFacebook = false;

        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap);

        // A login starts only when Facebook is being switched on and no valid session exists;
        // switching it off never logs in. The ClickBlocker is shown only on Android and iOS.
        if ((Settings.SocialPostState == SocialState.None || Settings.SocialPostState == SocialState.Twitter)
            && !SocialManager.Instance.IsFacebookSessionValid())
        {
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			{
				ClickBlocker.SetActive(true);
			}
			SocialManager.Instance.LoginFacebook(Settings.FacebookPermisions);
			_IsLoggingIn = true;
		}
		else if (SocialManager.Instance.IsFacebookSessionValid())
        {
            // An already valid session lets the post happen below at once instead of waiting for
            // OnLoginSuccess.
            pWithFacebook = true;
        }

        // Toggles Facebook on top of the current Twitter choice: None to Facebook, Twitter to All,
        // Facebook to None, All to Twitter. The flip happens before any login result is known, and
        // OnLoginFailed reverts it.
        switch (Settings.SocialPostState)
        {
            case SocialState.None:
                Settings.SocialPostState = SocialState.Facebook;
                _FacebookMat.mainTexture = FacebookTextures[1];
                break;
            case SocialState.Twitter:
                Settings.SocialPostState = SocialState.All;
                _FacebookMat.mainTexture = FacebookTextures[1];
                break;
            case SocialState.Facebook:
                Settings.SocialPostState = SocialState.None;
                _FacebookMat.mainTexture = FacebookTextures[0];
                break;
            case SocialState.All:
                Settings.SocialPostState = SocialState.Twitter;
                _FacebookMat.mainTexture = FacebookTextures[0];
                break;
        }

        if (Settings.SocialPostState != SocialState.None)
        {
            Share.ActivateListenShare(true, false);
            Share.ActivateRecordShare(true, false);
        }
        else
        {
            Share.ActivateListenShare(false, false, true);
            Share.ActivateRecordShare(false, false, true);
        }

        // Posting here needs both a session that was valid before the click and Facebook now
        // selected; after a fresh login, the post comes from OnLoginSuccess or
        // OnFacebookPermissionSucces.
        if (pWithFacebook)
        {
            if (Settings.SocialPostState == SocialState.Facebook ||
                Settings.SocialPostState == SocialState.All)
            {
                Share.DoPostIfNecessary(SocialState.Facebook);
            }
        }

        Debug.Log("SOCIAL:  " + Settings.SocialPostState);

        PlayerPrefs.SetInt("social_state", (int)Settings.SocialPostState);
        PlayerPrefs.Save();
    }

    private void OnTwitterClicked()
    {
        bool pWithTwitter = false;

        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap);


        // Same flow as OnFacebookClicked with the roles swapped: a login starts only when Twitter
        // is being switched on without an existing login.
        if ((Settings.SocialPostState == SocialState.None || Settings.SocialPostState == SocialState.Facebook) 
            && !SocialManager.Instance.IsTwitterLoggedIn())
        {	
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			{
				ClickBlocker.SetActive(true);
			}
			SocialManager.Instance.LoginTwitter();
            _IsLoggingIn = true;
        }
        else if (SocialManager.Instance.IsTwitterLoggedIn())
        {
            pWithTwitter = true;
        }

        // Toggles Twitter on top of the Facebook choice: None to Twitter, Facebook to All, Twitter
        // to None, All to Facebook.
        switch (Settings.SocialPostState)
        {
            case SocialState.None:
                Settings.SocialPostState = SocialState.Twitter;
                _TwitterMat.mainTexture = TwitterTextures[1];
                break;
            case SocialState.Facebook:
                Settings.SocialPostState = SocialState.All;
                _TwitterMat.mainTexture = TwitterTextures[1];
                break;
            case SocialState.Twitter:
                Settings.SocialPostState = SocialState.None;
                _TwitterMat.mainTexture = TwitterTextures[0];
                break;
            case SocialState.All:
                Settings.SocialPostState = SocialState.Facebook;
                _TwitterMat.mainTexture = TwitterTextures[0];
                break;
        }

        if (Settings.SocialPostState != SocialState.None)
        {
            Share.ActivateListenShare(true, false);
            Share.ActivateRecordShare(true, false);
        }
        else
        {
            Share.ActivateListenShare(false, false, true);
            Share.ActivateRecordShare(false, false, true);
        }

        if (pWithTwitter)
        {
            if (Settings.SocialPostState == SocialState.Twitter ||
                Settings.SocialPostState == SocialState.All)
            {
                Share.DoPostIfNecessary(SocialState.Twitter);
            }
        }

        Debug.Log("SOCIAL:  " + Settings.SocialPostState);

        PlayerPrefs.SetInt("social_state", (int)Settings.SocialPostState);
        PlayerPrefs.Save();
    }

    private void OnLoginFailed(SocialState pState)
    {
        // Removes only the network whose login failed and keeps the other. A failed Facebook login
        // turns All into Twitter and Facebook into None; states without that network are left as
        // they are.
        if (pState == SocialState.Facebook)
        {
            switch (Settings.SocialPostState)
            {
                case SocialState.Facebook:
                    Settings.SocialPostState = SocialState.None;
                    _FacebookMat.mainTexture = FacebookTextures[0];
                    break;
                case SocialState.All:
                    Settings.SocialPostState = SocialState.Twitter;
                    _FacebookMat.mainTexture = FacebookTextures[0];
                    break;
            }
        }
        else if (pState == SocialState.Twitter)
        {
            switch (Settings.SocialPostState)
            {
                case SocialState.Twitter:
                    Settings.SocialPostState = SocialState.None;
                    _TwitterMat.mainTexture = TwitterTextures[0];
                    break;
                case SocialState.All:
                    Settings.SocialPostState = SocialState.Facebook;
                    _TwitterMat.mainTexture = TwitterTextures[0];
                    break;
            }
        }

        // Releases the blocker and the login flag whatever the state, so later checks and clicks
        // proceed.
        ClickBlocker.SetActive(false);
        _IsLoggingIn = false;
    }

    private void OnLoginSuccess(SocialState pState, bool hasPermission)
    {
        if (pState == SocialState.Twitter)
        {
            Debug.Log("DoPostIfNeccesary call from login twitter");
            Share.DoPostIfNecessary(pState);
        }
        else if (pState == SocialState.Facebook)
        {
            // A Facebook login posts only when it came with permission; otherwise posting waits
            // for OnFacebookPermissionSucces.
            if (hasPermission == true)
            {
                Debug.Log("DoPostIfNeccesary call from login facebook with permission");
                Share.DoPostIfNecessary(pState);
            }
        }

        ClickBlocker.SetActive(false);
        _IsLoggingIn = false;
    }

    private void OnFacebookPermissionSucces(SocialState pState)
    {
        Debug.Log("Permission Succes");
        // Only a Facebook permission result leads to a post.
        if (pState == SocialState.Facebook)
        {
            Debug.Log("DoPostIfNeccesary call from permission succes");
            Share.DoPostIfNecessary(pState);
        }
    }
}
