/*
 * Runs star rating for the current clip. Tapping a star sets a temporary rating and confirms it at
 * once. Confirming locks rating, posts the value to the rate URL and fills the large and small
 * stars. The shared Settings.CanGiveRating flag gates every input handler. SetCanGiveRating(true)
 * resets the stars, starts the staggered pulsing overlays and shows the report button, and a
 * failed post turns rating back on. A rating of 5 also adds the clip to favorites; on the first
 * such rating that posts successfully, it raises OnFirstFavoriteRatingSucces.
 */
using System.Collections;
using UnityEngine;

public delegate void FirstRatingHandler();

public class PostRating : MonoBehaviour
{
    public SimpleButton RateBtn;
    public OptionsManager Options;
    public TextMesh Text;
    public RatingButton[] StarButtons;
    public GameObject[] StarOverlayButtons;
    public Renderer[] SmallStars;

    public Texture[] StarTextures;
    public Texture OverlayTexture;

    private int _CurrentRating;
    private int _TempRating;

    private PostReport _postReport;

    public GameObject ConfirmBtn;
    /// <summary>
    /// Saved in Start from the first overlay, so each new pulse restarts from the original size
    /// instead of from a half-finished tween scale.
    /// </summary>
    private float _initialStarOverlayScale = 1f;

    public event FirstRatingHandler OnFirstFavoriteRatingSucces;

    void Start()
    {
        int btnCount = StarOverlayButtons.Length;
        // Rating starts locked and is unlocked only by SetCanGiveRating(true), for example after a
        // failed post.
        SetCanGiveRating(false);

        RateBtn.OnMouseClicked += OnRateClicked;

        Text.text = string.Empty;

        _postReport = GameObject.Find("1.PostManager").GetComponent<PostReport>();

        InitRating();

        if (StarOverlayButtons.Length > 0)
        {
            _initialStarOverlayScale = StarOverlayButtons[0].transform.localScale.x;
        }
        ConfirmBtn.GetComponent<SimpleButton>().OnMouseClicked += OnConfirmRatingClicked;
    }

    void OnRateClicked()
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0);

        if (Settings.CanGiveRating)
        {
            Text.text = string.Empty;

            Options.ShowRating();
        }
    }

    void InitRating()
    {
        for (int i = 0; i < StarButtons.Length; i++)
        {
            StarButtons[i].renderer.material.mainTexture = StarTextures[0];
            // Each star reports its id, and that id is used as a star count: id 3 fills stars 0, 1
            // and 2.
            StarButtons[i].OnMouseClickedId += OnPressedRating;

            SmallStars[i].material.mainTexture = StarTextures[0];
        }

        _CurrentRating = 0;
    }

    public void SetCanGiveRating(bool canGiveRating)
    {
        Settings.CanGiveRating = canGiveRating;

        if (canGiveRating)
        {
            SetCurrentRating(0);

            StartCoroutine(StartPulsatingStars());

            ShowReportButton();
        }
        else
        {
            StopPulsatingStars();
        }
    }

    IEnumerator StartPulsatingStars()
    {
        Color Color = Color.white;
        Color.a = 1f;

        // Each overlay starts 0.2 s after the previous one, which gives a ripple. The check inside
        // the loop stops new overlays from starting if rating is locked partway through.
        for (int i = 0; i < StarOverlayButtons.Length; i++)
        {
            if (Settings.CanGiveRating)
            {
                StarOverlayButtons[i].SetActive(true);
                StarOverlayButtons[i].transform.localScale = Vector3.one * _initialStarOverlayScale;
                StarOverlayButtons[i].renderer.material.SetColor("_Color", Color);

                // Ping-pongs the scale between the reset value and 1.2 and the alpha between 0 and
                // 1, once a second, until iTween.Stop is called.
                iTween.ScaleTo(StarOverlayButtons[i], iTween.Hash("scale", 1.2f * Vector3.one, "time", 1.0f, "easeType", "linear", "loopType", "pingPong"));
                iTween.FadeFrom(StarOverlayButtons[i], iTween.Hash("alpha", 0.0f, "time", 1.0f, "easeType", "linear", "loopType", "pingPong"));


                yield return new WaitForSeconds(0.2f);
            }
        }
    }

    public void StopPulsatingStars()
    {
        for (int i = 0; i < StarOverlayButtons.Length; i++)
        {
            StarOverlayButtons[i].SetActive(false);
            iTween.Stop(StarOverlayButtons[i]);
        }

    }

    void OnPressedRating(int pId)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0);

        if (Settings.CanGiveRating)
        {
            SetTempRating(pId);

            OnConfirmRatingClicked();
        }
    }

    void OnConfirmRatingClicked()
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0);

        if (Settings.CanGiveRating)
        {
            // _TempRating stays 0 until a star is tapped, so pressing confirm first shows a popup
            // instead of posting.
            if (_TempRating > 0)
            {
                // Rating is locked before the post starts, so repeated taps cannot send twice;
                // Report unlocks it only on failure.
                SetCanGiveRating(false);

                SendRating(_TempRating);
                // This must come before the 5-star check, which reads _CurrentRating and not
                // _TempRating.
                SetCurrentRating(_TempRating);

                if (_CurrentRating == 5)
                {
                    StartCoroutine(AddFavorite());
                }

                HideReportButton();
                HideConfirmButton();
            }
            else
            {
                Singleton<PopupManager>.Instance.ShowPopup("RatingNonZero", "NO ZERO RATINGS \nTAP THE STARS TO RATE", 0f, 0f);
            }
        }
    }

    /// <summary>
    /// After 0.2 s, adds the current clip to favorites by its voxx and user ids, with no clip data.
    /// It then refreshes, shows and repositions the favorites list, and sends OnSelect(true) to the
    /// new entry's "VoxxName" label through UICamera.
    /// </summary>
    IEnumerator AddFavorite()
    {
        {
            yield return new WaitForSeconds(0.2f);

            string voxxId = Singleton<TheSoundApp>.Instance.CurrentClipVoxxId;
            string userId = Singleton<TheSoundApp>.Instance.CurrentClipUserId;

            FavoritesManager favMan = Singleton<FavoritesManager>.Instance;
            favMan.ResetLastActiveFavorite();

            byte[] clipData = null;

            GameObject favorite = Singleton<FavoritesManager>.Instance.AddFavorite(
                                                                   voxxId,
                                                                   userId,
                                                                   string.Empty,
                                                                   ref clipData,
                                                                   false,
                                                                   false,
                                                                   true);

            favMan.ReevaluateFavorites();

            favMan.ShowFavoritesUI();
            favMan.RequestResetScrollView();

            StartCoroutine(favMan.RepositionGrid());

            GameObject label = favorite.transform.FindChild("VoxxName").gameObject;
            UICamera.Notify(label, "OnSelect", true);
        }
    }

    /// <summary>
    /// Fills the first pId stars in both rows with StarTextures[1] and resets the rest to
    /// StarTextures[0]. For example, with five stars, pId 2 fills indices 0 and 1 and clears 2 to
    /// 4. SetTempRating uses the same rule but changes only the large stars.
    /// </summary>
    public void SetCurrentRating(int pId)
    {
        _CurrentRating = pId;

        for (int i = 0; i < pId; i++)
        {
            StarButtons[i].renderer.material.mainTexture = StarTextures[1];

            SmallStars[i].material.mainTexture = StarTextures[1];
        }

        for (int i = pId; i < StarButtons.Length; i++)
        {
            StarButtons[i].renderer.material.mainTexture = StarTextures[0];

            SmallStars[i].material.mainTexture = StarTextures[0];
        }
    }

    public void SetTempRating(int pId)
    {
        _TempRating = pId;

        for (int i = 0; i < pId; i++)
        {
            StarButtons[i].renderer.material.mainTexture = StarTextures[1];
        }

        for (int i = pId; i < StarButtons.Length; i++)
        {
            StarButtons[i].renderer.material.mainTexture = StarTextures[0];
        }
    }

    public void ShowReportButton()
    {
        _postReport.ShowButton();
    }

    public void HideReportButton()
    {
        _postReport.HideButton();
    }

    public void HideConfirmButton()
    {
        ConfirmBtn.SetActive(false);
    }

    public void SendRating(int pId)
    {
        StartCoroutine(Report(pId));
    }

    private IEnumerator Report(int pId)
    {
        WWWForm aForm = new WWWForm();

        aForm.AddField("uid", SystemInfo.deviceUniqueIdentifier);
        aForm.AddField("rating", pId);

        WWW report = new WWW(Settings.GetURLRate(), aForm);

        while (!report.isDone)
        {
            yield return null;
        }

        if (report.error == null)
        {
            Debug.Log("SERVER RESPONSE: " + report.text);

            // Any reply containing "OK" counts as success; any other text is treated as an error.
            if (report.text.Contains("OK"))
            {
                ShowSucces();
            }
            else
            {
                ShowFailed(report.text);

                Debug.LogError(report.text);

                // Re-enabling rating also resets both star rows to zero and restarts the pulse, so
                // the user rates again from scratch.
                SetCanGiveRating(true);
            }
        }
        else
        {
            ShowFailed(report.error);

            Debug.LogError(report.error);

            SetCanGiveRating(true);
        }
    }

    private void ShowSucces()
    {
        // The PlayerPrefs key lets the event fire only on the first successful 5-star post; a post
        // that fails never sets the key.
        if (_CurrentRating == 5 && !PlayerPrefs.HasKey("hasSuccesfullRating"))
        {
            OnFirstFavoriteRatingSucces();

            PlayerPrefs.SetInt("hasSuccesfullRating", 1);
            PlayerPrefs.Save();
        }

        Text.text = Data.GetRatingSuccess();
    }

    private void ShowFailed(string pError)
    {
        Text.text = Data.GetRatingFailed();
    }
}
