/*
 * Runs the main screen of a voice-message app that records short clips, uploads them, and
 * downloads and plays other users' clips. Access to listening and recording is limited by listen
 * and record tokens. The Settings.AppState value drives the per-frame work. Update polls the
 * mouse, moves the state through recording, uploading, downloading, playing and deleting, and then
 * redraws the lights, button texts and VU meter from that state. One coroutine fetches token rules
 * from the server at start-up. Clicks are refused until that fetch has succeeded or failed. Each
 * download is a single WWW request polled every frame. Its binary reply is read in stages: token
 * data, then favorite flags, then clip ids and rating, then ADPCM audio.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Single scene controller, reachable as TheSoundApp.Instance through the Singleton base. Most of
/// its logic is split between Update, which runs the state machine, and the coroutines started from
/// it.
/// </summary>
public class TheSoundApp : Singleton<TheSoundApp>
{
    // ----
    // Enums
    
    public enum TokenType
    {
        Listen,
        Record
    }
    /// <summary>
    /// Chooses which server request RequestPlayVoxx builds. PlayYourself is the only value that
    /// sends no request; it plays the clip already held in the passed VoxxData.
    /// </summary>
    public enum PlayType
    {
        GetNext,
        GetRandomReply,
        GetFavorite,
        GetNewestFromUser,
        PlayYourself
    }

    // ----
    // Variables
    
    // Paths
    public EulaPopup EulaPop = null;
    public BannedPopup BannedPop = null;
    public PostSocialSound Social = null;
    public PostRating Rating = null;
    public PostReport Report = null;
    public FollowPopup _followPopup = null;
    public ReplaySound Replay = null;
    public PostShare Share = null;
    public GameObject RatingObj;
    public Transform SpeakerRing;
    public GUISkin MySkin;
    public Texture[] ListenTextures;
    public GameObject ListenObject;
    Material ListenMaterial;
    public Texture[] RecordTextures;
    public GameObject RecordObject;
    Material RecordMaterial;

    public GameObject RecordReplayObject;
    public GameObject RecordDeleteObject;
    public GameObject RecordShareObject;

    public GameObject RateToFollowHelpScreen;
	
    public bool IsDevelopment = false;
    public bool CanDebugLog = false;
    public bool DeletePlayerPrefsAtStartup = false;

    /// <summary>
    /// Recording and playback helper shared by every record, replay, VU-meter and upload path.
    /// Start calls Init on it, and Update calls Process on it every frame.
    /// </summary>
    public AudioWidget aw = new AudioWidget();
    public float RotationSpeed = 2f;

    // Not-Inspector
    public bool CanPressButtons { get; set; }
    public byte[] CachedClipData { get; private set; }

    Texture2D texBackground;
    Texture2D texWhite;

    GameObject goLightGreen;
    GameObject goLightRed;
    GameObject ListenBtnText;
    GameObject RecordBtnText;

    GameObject goTextCountDown;
    GameObject goTextCountDown1;
    GameObject goTextCountDown2;
    GameObject goTextCountDown3;
    GameObject goTextCountDown4;

    GameObject goQuadLinePlay;
    GameObject goQuadLineRecord;
    GameObject goQuadLineReport;
    GameObject goQuadLineFacebook;

    GameObject goCounter;
    GameObject goVuMeterHandle;

    /// <summary>
    /// The only download in flight. Update polls it every frame until it times out, errors or
    /// completes, and then disposes it and sets it back to null. CancelListen and those Update
    /// branches are the only places that clear it. A non-null value is what makes Update run the
    /// receive branch.
    /// </summary>
    WWW wwwNextVoxx;
	
    float current_amplitude = 0;
    /// <summary>
    /// Last value written to the four countdown digits. It starts at -1 so that the first countdown
    /// computed in UpdateTexts differs from it and the digits get written.
    /// </summary>
    int current_countdown = -1;
	
    Font fontText;
    GUIStyle style = new GUIStyle();

    /// <summary>
    /// Seconds since the last reset. It starts at 1 so the short red flash in the Idle branch of
    /// UpdateLights (shown only while below 1) does not play at launch. Pressing Send and
    /// Keep→Delete reset it to 0. Both the light pulses and the one-second Deleting hold in Update
    /// measure from that reset.
    /// </summary>
    float animationTimer = 1f;
    float animation_green = 0f;

    bool bOptions = false;
    bool bReplay = false;
    bool bCounter = false;

    /// <summary>
    /// Shared timeout clock for the Facebook-upload wait and the download wait. It is zeroed
    /// whenever a request starts or ends, so each request gets the full Settings.NetworkTimeout.
    /// </summary>
    float network_timer = 0;

    float _initTimer;
	
    // ----
    // Properties

    public string CurrentClipVoxxId { get; set; }
    public string CurrentClipUserId { get; set; }
    public int CurrentClipRating { get; set; }

    // ----
    // Methods

    void Awake()
    {
        // The clip ids start empty rather than null, so comparisons such as the device-id check in
        // Update never see null before the first download.
        CurrentClipUserId = string.Empty;
        CurrentClipVoxxId = string.Empty;

        // Set in-project settings
        Settings.IsDevelopment = IsDevelopment;
        // These copy the Inspector flags into the static Settings in Awake, which runs before any
        // Start. That makes them visible to components that read Settings during their own Start.
        Settings.CanDebugLog = CanDebugLog;

        RateToFollowHelpScreen.SetActive(false);

        // Update ignores clicks while this is false. This class only ever sets it to false.
        CanPressButtons = false;
    }

    void Start()
    {
        // Settings.Load has to run before FirstTimePlay is read and before GetInitDataFromServer,
        // which sends "returning" based on it. FirstTimePlay is derived from whether the EULA was
        // accepted, so the long intro plays only before acceptance.
        Fiksu.Initialize();
        Settings.Load();
        Settings.FirstTimePlay = !EulaPop.IsEulaAccepted;
        if (Settings.FirstTimePlay)
        {
            PlayIntroMessage(true);            
        }
        Settings.Save();

        // Starts the server sync. Clicks are held back behind the "syncing" popup until this
        // coroutine sets either _appInitialized or _initialisationFailed.
        StartCoroutine(GetInitDataFromServer());
		// SleepTimeout.NeverSleep keeps the screen on while recording and listening.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

    	AudioUploader.Initialize();

		Singleton<Translator>.Instance.Initialize();
		
        // Renderer.material returns a per-object material instance, so changing these textures
        // later affects only the two buttons.
        RecordMaterial = RecordObject.renderer.material;
        ListenMaterial = ListenObject.renderer.material;

        ListenMaterial.mainTexture = ListenTextures[0];
        RecordMaterial.mainTexture = RecordTextures[0];
				
        Debug.Log("Time=" + DateTime.Now);
        Debug.Log(SystemInfo.deviceUniqueIdentifier);
		
        hideRecordActions();
        Data.UpdateTexts();

        aw.Init();

        // PlayClip, the replay path and the VU meter all use this object's AudioSource, so one is
        // added if the scene did not provide it.
        if (gameObject.GetComponent<AudioSource>() == null)
        {
            gameObject.AddComponent<AudioSource>();
        }

        texBackground = Resources.Load("Mainscreen002") as Texture2D;
        texWhite = Resources.Load("white") as Texture2D;

        // GameObject.Find returns null for names missing from the scene. Every later use of these
        // fields assumes the scene contains objects with exactly these names.
        goLightGreen = GameObject.Find("LightGreen");
        goLightRed = GameObject.Find("LightRed");

        ListenBtnText = GameObject.Find("TextPlay");
        RecordBtnText = GameObject.Find("TextRecord");

        goTextCountDown = GameObject.Find("TextCountDown");
        goTextCountDown1 = GameObject.Find("TextCountDown1");
        goTextCountDown2 = GameObject.Find("TextCountDown2");
        goTextCountDown3 = GameObject.Find("TextCountDown3");
        goTextCountDown4 = GameObject.Find("TextCountDown4");

        goVuMeterHandle = GameObject.Find("VuMeterHandle");
        goCounter = GameObject.Find("QuadCounter");

        goQuadLinePlay = GameObject.Find("QuadLinePlay");
        goQuadLineRecord = GameObject.Find("QuadLineRecord");
        goQuadLineReport = GameObject.Find("QuadLineReport");
        goQuadLineFacebook = GameObject.Find("QuadLineFacebook");

        fontText = Resources.Load("arial") as Font;

        style.richText = true;
        style.normal.textColor = Color.white;
        style.font = fontText;
        style.alignment = TextAnchor.UpperCenter;
   
        // These draw the first frame before Update runs. Update draws later frames only after the
        // EULA has been accepted.
        UpdateLights();
        UpdateTexts();
        UpdateVuMeter();

        Rating.OnFirstFavoriteRatingSucces += OnFirstRatingSucces;
    }

	private void OnApplicationFocus(bool focus)
	{
		if (focus)
		{
			Debug.Log("Application gained focused");
		}
		else
		{
			Debug.Log("Application lost focus");
		}
	}
	
    /// <summary>
    /// Settings are saved when the app is suspended. On resume the server sync is retried if it
    /// never succeeded, so a launch without network can recover without a restart.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Save settings 
            Settings.Save();
        }

        if (!pause)
        {
            if (_appInitialized == false)
            {
                StartCoroutine(GetInitDataFromServer());
            }
        }

        if (pause)
        {
            Debug.Log("Application pause");
        }
        else
        {
            Debug.Log("Application unpause");
        }
    }

    /// <summary>
    /// Maps the current state to the two light intensities and to the on/off textures of both
    /// buttons. The pulses use 1 + sin(t·π·k), which swings between 0 and 2. With k = 5 (Ready) one
    /// cycle lasts 0.4 s; with k = 10 (Downloading, Uploading, Idle flash) it lasts 0.2 s. During
    /// recording, the red light and the record texture stay off until aw reports a recording
    /// position above 0, because the microphone may not have started yet.
    /// </summary>
    void UpdateLights()
    {
        goLightGreen.SetActive(true);
        goLightRed.SetActive(true);

        switch (Settings.AppState)
        {
            case TheSoundAppState.Ready:
            case TheSoundAppState.ReplyReady:
                // Ready for sending, so RED is pulsing slowly.
                goLightRed.light.intensity = 1f + Mathf.Sin(animationTimer * Mathf.PI * 5);
                RecordMaterial.mainTexture = RecordTextures[1];
                goLightGreen.light.intensity = 0;
                ListenMaterial.mainTexture = ListenTextures[0];
                break;
            case TheSoundAppState.Downloading:
                goLightRed.light.intensity = 0;
                RecordMaterial.mainTexture = RecordTextures[0];
                // Downloading, so GREEN is pulsing fast.
                goLightGreen.light.intensity =  1f + Mathf.Sin(animationTimer * Mathf.PI * 10);
                ListenMaterial.mainTexture = ListenTextures[1];
                break;
            case TheSoundAppState.PrepareRecording:
            case TheSoundAppState.PrepareRecordingReply:
            case TheSoundAppState.Recording:
            case TheSoundAppState.RecordingReply:
                if (aw.GetRecordingPosition() > 0)
                {
                    goLightRed.light.intensity = 2f;
                    RecordMaterial.mainTexture = RecordTextures[1];
                }
                else
                {
                    goLightRed.light.intensity = 0;
                    RecordMaterial.mainTexture = RecordTextures[0];
                }
                goLightGreen.light.intensity = 0;
                ListenMaterial.mainTexture = ListenTextures[0];
                break;
            case TheSoundAppState.Uploading:
            case TheSoundAppState.UploadingReply:
                goLightGreen.light.intensity = 0;
                ListenMaterial.mainTexture = ListenTextures[0];
                // The pulse runs for 10 s after sending starts, because animationTimer is reset
                // when Send is pressed. After that the record texture stays off.
                if (animationTimer < 10f)
                {
                    goLightRed.light.intensity = 1f + Mathf.Sin(animationTimer * Mathf.PI * 10);
                    // The texture follows the pulse, so the button flashes in step with the light.
                    // For example, at t = 0.15 s, sin(1.5π) = -1 gives intensity 0, which is below
                    // 0.5, so the off texture is shown.
                    if (goLightRed.light.intensity > 0.5f)
                    {
                        RecordMaterial.mainTexture = RecordTextures[1];
                    }
                    else
                    {
                        RecordMaterial.mainTexture = RecordTextures[0];
                    }
                }
                else
                {
                    RecordMaterial.mainTexture = RecordTextures[0];
                }
                break;
            case TheSoundAppState.Playing:
            case TheSoundAppState.Keep:
                // Playing, so GREEN goes solid on.
                goLightGreen.light.intensity = 1f;
                ListenMaterial.mainTexture = ListenTextures[1];
                break;
            case TheSoundAppState.Idle:
            case TheSoundAppState.Deleting:
                goLightGreen.light.intensity = 0;
                ListenMaterial.mainTexture = ListenTextures[0];
                if (animationTimer < 1f)
                {
                    goLightRed.light.intensity = 1f + Mathf.Sin(animationTimer * Mathf.PI * 10);
                    if (goLightRed.light.intensity > 0.5f)
                    {
                        RecordMaterial.mainTexture = RecordTextures[1];
                    }
                    else
                    {
                        RecordMaterial.mainTexture = RecordTextures[0];
                    }
                }
                else
                {
                    RecordMaterial.mainTexture = RecordTextures[0];
                }
                break;
        }
    }

    /// <summary>
    /// Refreshes the labels, their dimming, the underline widths and the token countdown from the
    /// current state and token timers. Update calls it every frame once the EULA is accepted. The
    /// countdown digits are only rewritten when the whole-second value changes.
    /// </summary>
    void UpdateTexts()
    {
        TextMesh ListenBtnMesh = ListenBtnText.GetComponent<TextMesh>();
        TextMesh RecordBtnMesh = RecordBtnText.GetComponent<TextMesh>();

        TextMesh tmCountDown1 = goTextCountDown1.GetComponent<TextMesh>();
        TextMesh tmCountDown2 = goTextCountDown2.GetComponent<TextMesh>();
        TextMesh tmCountDown3 = goTextCountDown3.GetComponent<TextMesh>();
        TextMesh tmCountDown4 = goTextCountDown4.GetComponent<TextMesh>();

        // The counter replaces the rating widget only after a successful sync, because the token
        // interval and timer it shows come from that sync. bCounter is recomputed in Update as
        // !Settings.CanListen.
        if (bCounter && _appInitialized)
        {
            goCounter.SetActive(true);
            RatingObj.SetActive(false);
            goTextCountDown1.SetActive(true);
            goTextCountDown2.SetActive(true);
            goTextCountDown3.SetActive(true);
            goTextCountDown4.SetActive(true);

            // Seconds left until the next listen token. The digits are padded to four characters
            // for the four digit meshes. Example: 75 becomes "0075". Values of 1000 or more are
            // clamped to 9999, as CounterManager does, and negative values pass through unpadded.
            int countdown = (int)(Settings.ListenTokenGainInterval - Settings.ListenTokenTimer);


            if (current_countdown != countdown)
            {
                string seconds = string.Empty;
                current_countdown = countdown;
                if (current_countdown < 10)
                {
                    seconds = "000" + current_countdown;
                }
                else if (current_countdown < 100)
                {
                    seconds = "00" + current_countdown;
                }
                else if (current_countdown < 1000)
                {
                    seconds = "0" + current_countdown;
                }
                else
                {
                    seconds = Mathf.Clamp(current_countdown, 1000, 9999).ToString();
                }

                tmCountDown1.text = seconds.Substring(0, 1);
                tmCountDown2.text = seconds.Substring(1, 1);
                tmCountDown3.text = seconds.Substring(2, 1);
                tmCountDown4.text = seconds.Substring(3, 1);

            }
        }
        else
        {
            // Ambient light is reset to a fixed grey every frame in which the counter is hidden.
            // The counter branch leaves it unchanged.
            RenderSettings.ambientLight = new Color(150f/255f, 150f/255f, 150f/255f);

            goTextCountDown1.SetActive(false);
            goTextCountDown2.SetActive(false);
            goTextCountDown3.SetActive(false);
            goTextCountDown4.SetActive(false);
            goCounter.SetActive(false);
            RatingObj.SetActive(true);

        }

        // The record underline is re-enabled each frame, so the reply states below can hide it for
        // one frame at a time without it staying hidden.
        goQuadLineRecord.SetActive(true);

        switch (Settings.AppState)
        {
            case TheSoundAppState.Idle:
                ListenBtnMesh.text = "LISTEN";
                RecordBtnMesh.text = "RECORD";
                break;
            case TheSoundAppState.Playing:
                ListenBtnMesh.text = "PLAYING";
                RecordBtnMesh.text = "RECORD";
                break;
            case TheSoundAppState.Recording:
            case TheSoundAppState.PrepareRecording:
                ListenBtnMesh.text = "LISTEN";
                if (aw.GetRecordingPosition() > 0)
                {
                    RecordBtnMesh.text = "RECORDING";
                }
                else
                {
                    RecordBtnMesh.text = "WAIT";
                }
                break;
            case TheSoundAppState.RecordingReply:
            case TheSoundAppState.PrepareRecordingReply:
                ListenBtnMesh.text = "LISTEN";
                if (aw.GetRecordingPosition() > 0)
                {
                    RecordBtnMesh.text = "RECORDING\nREPLY";
                    goQuadLineRecord.SetActive(false);
                }
                else
                {
                    RecordBtnMesh.text = "WAIT";
                }
                break;
            case TheSoundAppState.Downloading:
                ListenBtnMesh.text = "RECEIVING";
                RecordBtnMesh.text = "RECORD";
                break;
            case TheSoundAppState.Uploading:
                ListenBtnMesh.text = "LISTEN";
                RecordBtnMesh.text = "SENDING";
                break;
            case TheSoundAppState.UploadingReply:
                ListenBtnMesh.text = "LISTEN";
                RecordBtnMesh.text = "SENDING";
                break;
            case TheSoundAppState.Ready:
                ListenBtnMesh.text = "LISTEN";
                RecordBtnMesh.text = "SUBMIT";
                break;
            case TheSoundAppState.ReplyReady:
                ListenBtnMesh.text = "LISTEN";
                RecordBtnMesh.text = "SUBMIT\nREPLY";
                goQuadLineRecord.SetActive(false);
                break;
            case TheSoundAppState.Keep:
                ListenBtnMesh.text = "KEEP";
                RecordBtnMesh.text = "DELETE";
                break;
            case TheSoundAppState.Deleting:
                ListenBtnMesh.text = "LISTEN";
                RecordBtnMesh.text = "DELETING";
                break;
        }

        // Alpha 60/255 greys out a button that cannot be used right now, and 130/255 is the normal
        // look. Dividing a Color by 1.3 scales all four channels, including alpha. For example,
        // 130/255 ≈ 0.51 becomes ≈ 0.39 for the underline quad.
        if (Settings.AppState == TheSoundAppState.Uploading || Settings.AppState == TheSoundAppState.Recording)
        {
            Color newColor = new Color(0f, 0f, 0f, 60f / 255f);
            ListenBtnMesh.color = newColor;
            goQuadLinePlay.renderer.material.color = newColor / 1.3f;
        }
        else
        {
            Color newColor = new Color(0f, 0f, 0f, 130f / 255f);
            ListenBtnMesh.color = newColor;
            goQuadLinePlay.renderer.material.color = newColor / 1.3f;
        }
        if (Settings.AppState == TheSoundAppState.Playing || Settings.AppState == TheSoundAppState.Downloading)
        {
            Color newColor = new Color(0f, 0f, 0f, 60f / 255f);
            RecordBtnMesh.color = newColor;
            goQuadLineRecord.renderer.material.color = newColor / 1.3f;
        }
        else
        {
            Color newColor = new Color(0f, 0f, 0f, 130f / 255f);
            RecordBtnMesh.color = newColor;
            goQuadLineRecord.renderer.material.color = newColor / 1.3f;
        }

        // Each underline is sized from its label's rendered half-width. The factor 2.3/1.2 ≈ 1.92
        // is applied to the half-width, so the line spans about 96% of the text. For example, a
        // half-width of 0.5 gives a scale of about 0.96. The play quad reuses the record quad's y
        // and z scale.
        Vector3 scalecube = goQuadLineRecord.transform.localScale;
        scalecube.x = RecordBtnMesh.gameObject.renderer.bounds.extents.x * 2.3f / 1.2f;
        goQuadLineRecord.transform.localScale = scalecube;

        scalecube.x = ListenBtnMesh.gameObject.renderer.bounds.extents.x * 2.3f / 1.2f;
        goQuadLinePlay.transform.localScale = scalecube;
    }

    /// <summary>
    /// Moves the VU needle from a smoothed level. The level is taken from the microphone clip while
    /// recording, and otherwise from whatever the AudioSource holds. The level rises fast (20% of
    /// the new value per frame) and falls slowly (5%). For example, from 0 with a reading of 0.5 it
    /// becomes 0.1. The needle angle is 50 − 250·level degrees, so a level of 0 gives 50° and a
    /// level of 0.2 gives 0°.
    /// </summary>
    void UpdateVuMeter()
    {
        float curampl = 0;
        if (Settings.AppState == TheSoundAppState.Recording)
        {
            AudioClip clip = aw.GetRecordAudioClip();
            curampl = GetCurrentAmplitude(clip, aw.GetRecordingPosition());
        }
        else if (audio.clip != null)
        {
            curampl = GetCurrentAmplitude(audio.clip, audio.timeSamples);
        }

        if (current_amplitude < curampl)
        {
            current_amplitude = current_amplitude * 0.8f + curampl * 0.2f;
        }
        else
        {
            current_amplitude = current_amplitude * 0.95f + curampl * 0.05f;
        }

        float rot = 50f + -250f * current_amplitude;
        goVuMeterHandle.transform.eulerAngles = new Vector3(0, 0, rot);
    }

    /// <summary>
    /// Returns the mean absolute sample value over at most the 100 array entries just before
    /// posinsamples. Position 0 returns 0 without reading the clip. For example, position 50
    /// averages entries 0–49, and position 1000 averages entries 900–999. The window is clamped to
    /// the clip's interleaved sample count. The whole clip is copied with GetData on every call,
    /// even though only the window is used.
    /// </summary>
    float GetCurrentAmplitude(AudioClip c, int posinsamples)
    {
        if (posinsamples == 0)
        {
            return 0;
        }
        int start = posinsamples - 100;
        int end = posinsamples;
        start = Mathf.Max(0, start);
        end = Mathf.Min(end, c.samples * c.channels - 1);

        float[] samples = new float[c.samples * c.channels];
        c.GetData(samples, 0);

        float level = 0;
        for (int i = start; i < end; i++)
        {
            level += Mathf.Abs(samples[i]);
        }

        samples = null;

        return level / (end - start);
    }
	
    // Update is called once per frame
    void Update()
    {
        // Token counts and timers advance before input is handled, so the CanListen value read
        // here and by RequestPlayVoxx is current for this frame.
        Settings.ProcessDeltaTime();
        Settings.UpdateListenTokenCount();
        Settings.UpdateRecordTokenCount();
        bCounter = !Settings.CanListen;

        _initTimer += Time.deltaTime;
		
        // ---------------
        // Process Input

        animationTimer += Time.deltaTime;
		
        // Clicks are blocked while the favorites panel is open. Until the first sync has either
        // succeeded or failed, a click only shows the syncing popup. After a failed sync, clicks
        // go through, and the record and listen paths then show the sync-failed message.
        if (Input.GetMouseButtonDown(0) && CanPressButtons && !Singleton<FavoritesManager>.Instance.FavoritesPanelsVisible)
        {
            if (!_appInitialized && !_initialisationFailed)
            {
                Singleton<PopupManager>.Instance.ShowPopup("Initializing", "SYNCING YOUR DATA...");
                return;
            }
            RaycastHit objectHit;

            // The object names compared below must match the collider objects in the scene. A
            // click that hits nothing returns null and is ignored outside options mode.
            GameObject hit = PickObject(Input.mousePosition, out objectHit);

            // In options mode only the website cube reacts. Every other click is consumed, so no
            // player button can fire behind the options screen.
            if (bOptions)
            {
                if (hit.name == "CubeWebsite")
                {
                    Debug.Log("open website");
                    Application.OpenURL("http://www.website.example");
                }
                return;
            }
            else
            {
				if (hit != null)
				{				
	                if (hit.name.Equals("1.Record_Replay"))
	                {
	                    // Replay plays the recording from aw's clip on the main AudioSource. The
	                    // Keep/Ready branch lower in Update stops it at the recorded length.
	                    // Choosing replay from Keep moves the app back to Ready, so the recording
	                    // can be submitted again.
	                    audio.clip = aw.GetRecordAudioClip();
	                    audio.Play();
	                    bReplay = true;
	                    if (Settings.AppState == TheSoundAppState.Keep)
	                    {
	                        Settings.AppState = TheSoundAppState.Ready;
	                    }
	                }
	                else if (hit.name.Equals("Autoplay"))
	                {
	                    if (Settings.AppState == TheSoundAppState.Idle)
	                    {
	                        Share.ResetState();
	                    }
	                }
	                else if (hit.name.Equals("1.Record_Delete"))
	                {
	                    // Unlike the RecordBtn path from Keep, animationTimer is not reset here.
	                    // The one-second Deleting hold in Update therefore counts from the last
	                    // reset.
	                    Settings.AppState = TheSoundAppState.Deleting;
	                    audio.Stop();
	                }
	                else if (hit.name.Equals("ListenBtn"))
	                {
	                    // The listen button starts a download only from Idle. With a recording
	                    // waiting, it asks whether to delete or submit. During playback it stops
	                    // the clip, but presses in the first second of audio are ignored.
	                    if (Settings.AppState == TheSoundAppState.Idle)
	                    {
	                        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Key);
	
	                        /* Request next sound */
	                        RequestPlayVoxx(PlayType.GetNext, null);	
	                    }
	                    else if (Settings.AppState == TheSoundAppState.ReplyReady || Settings.AppState == TheSoundAppState.Ready)
	                    {
	                        DeleteOrSubmitPopup();
	                    }
	                    else if (Settings.AppState == TheSoundAppState.Playing && audio.time >= 1.0f)
	                    {
	                        // OnListenEnded is called directly because the Playing branch below
	                        // only detects natural ends. Calling it here gives an early stop the
	                        // same Idle, rating and share handling.
	                        audio.Stop();
	                        OnListenEnded();
	                    }
	                }
	                else if (hit.name.Equals("RecordBtn"))
	                {
	                    // The record button acts as stop while recording, as submit when a
	                    // recording is ready, as delete in Keep, and otherwise arms a new
	                    // recording through PrepareRecording.
	                    if (Settings.AppState == TheSoundAppState.Recording || Settings.AppState == TheSoundAppState.RecordingReply)
	                    {
	                        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Key, 0.35f);
	
	                        StopRecordingState();
	                    }
	                    else if (Settings.AppState == TheSoundAppState.Ready || Settings.AppState == TheSoundAppState.ReplyReady)
	                    {
	                        // Only send over the network when we're connected to a Wifi access point or via 3G.
	                        if (Singleton<ConnectionRate>.Instance.IsConnected())
	                        {
	                            // Resetting animationTimer starts the 10-second red pulse that
	                            // UpdateLights shows during uploading.
	                            animationTimer = 0f;
	                            Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Key);
	
	                            // Check type of record (regular/reply)
	                            bool isReply = Settings.AppState == TheSoundAppState.ReplyReady;
								
	                            // Send tokens
	                            if (DidInitialisationFail)
	                            {
	                                // Both refusals drop the pending recording's Ready state back
	                                // to Idle and clear _IsPreparing, so a later Record call can
	                                // start DelayRecording again.
	                                MessageSyncingFailed();
	                                Settings.AppState = TheSoundAppState.Idle;
	                                _IsPreparing = false;
	                            }
	                            else if (Settings.RecordTokenCount == 0)
	                            {
	                                MessageRecordTokensNull();
	                                Settings.AppState = TheSoundAppState.Idle;
	                                _IsPreparing = false;
	                            }
	                            else
	                            {
	                                Send(isReply);
	                            }
	                        }
	                        else if (Singleton<ConnectionRate>.Instance.HasNetworkButNotLoggedIn())
	                        {
								if (!Singleton<PopupManager>.Instance.IsAnimating && !Singleton<PopupManager>.Instance.IsPopupShown)
								{                        
		                            ErrorNetworkNotLoggedIn();
								}
                        	}
	                        else
	                        {
	                            ErrorNetwork();
	                        }
	                    }
	                    else if (Settings.AppState == TheSoundAppState.Keep)
	                    {
	                        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Key);
	                        animationTimer = 0f;
	                        Settings.AppState = TheSoundAppState.Deleting;
	                        audio.Stop();
	                    }
	                    else
	                    {
	                        // Recording does not start here. The PrepareRecording branch below
	                        // waits for this key sound to finish, so the click is not captured by
	                        // the microphone.
	                        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Key);
	                        Settings.AppState = TheSoundAppState.PrepareRecording;
	                    }
	                }
				}
            }
        }

        // ---------------
        // Process Audiowidget main loop

        aw.Process();

        // ---------------
        // Process main loop

        if (Settings.AppState == TheSoundAppState.Playing)
        {
            // The speaker ring spins only while playing. A stopped AudioSource counts as the clip
            // ending, which returns the app to Idle through OnListenEnded.
            SpeakerRing.Rotate(-Vector3.forward * (Time.deltaTime * RotationSpeed));

            if (!audio.isPlaying)
            {
                OnListenEnded();
            }
        }
        else if (Settings.AppState == TheSoundAppState.Recording)
        {
            // Any download still running is dropped on each recording frame, so a late reply
            // cannot start playback over the microphone.
            CancelListen();

            if (!aw.IsRecording())
            {
                StopRecord();
                Settings.AppState = TheSoundAppState.Ready;

                Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Bip, 0.35f);
            }
            else if (aw.GetRecordingPosition() > Settings.SampleRate * Settings.RecordMaxDuration)
            {
                // The length cap is a sample count: the recording stops once its position passes
                // SampleRate × RecordMaxDuration samples. The same bip plays as for a manual stop.
                StopRecord();
                Settings.AppState = TheSoundAppState.Ready;

                Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Bip, 0.35f);
            }
        }
        else if (Settings.AppState == TheSoundAppState.RecordingReply)
        {
			
            CancelListen();

            if (!aw.IsRecording())
            {
                StopRecord();
                Settings.AppState = TheSoundAppState.ReplyReady;

                Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Bip, 0.35f);
            }
            else if (aw.GetRecordingPosition() > Settings.SampleRate * Settings.RecordMaxDuration)
            {
                StopRecord();
                Settings.AppState = TheSoundAppState.ReplyReady;

                Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Bip, 0.35f);
            }
        }
        else if (Settings.AppState == TheSoundAppState.PrepareRecording)
        {
            // Record is called on every frame of this state once the sound has stopped.
            // _IsPreparing inside Record keeps it to one DelayRecording coroutine.
            if (!Singleton<SoundManager>.Instance.IsSoundPlaying())
            {
                Record(false);
            }
        }
        else if (Settings.AppState == TheSoundAppState.PrepareRecordingReply)
        {
            if (!Singleton<SoundManager>.Instance.IsSoundPlaying())
            {
                Record(true);
            }
        }
        else if (Settings.AppState == TheSoundAppState.Deleting)
        {
            // animationTimer was reset when deleting began, so this holds the Deleting state for
            // about one second.
            if (animationTimer > 1f)
            {
                Settings.AppState = TheSoundAppState.Idle;
                Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Bip);
                showRecordShare();
                hideRecordActions();
            }
        }
        else if (Settings.AppState == TheSoundAppState.Keep || Settings.AppState == TheSoundAppState.Ready)
        {
            // Replay ends when the AudioSource stops or once playback passes the recorded length,
            // so anything after it in the clip is not heard.
            if (bReplay)
            {
                if (!audio.isPlaying || audio.timeSamples > aw.GetCurrentLenInSamples())
                {
                    audio.Stop();
                    bReplay = false;
                    Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Bip);
                }
            }
        }

        // ---------------
        // Process Exit

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Terminate();
            Application.Quit();
        }

        // ---------------
        // Process networking: send

		// Uploading and error handling
        int upresult = AudioUploader.Process();
		
        // AudioUploader.Process returns -1 on failure, which drops to Idle with a network error.
        // It returns 1 on success, which posts the uploaded sound's URL to the network chosen in
        // SocialPostState. SocialState.All posts to Facebook only.
        if (upresult == -1)
        {
            ErrorNetwork();
            Settings.AppState = TheSoundAppState.Idle;
        }
        if (upresult == 1)
        {
            Debug.Log("----------- " + Settings.SocialPostState);
            if (Settings.SocialPostState == SocialState.Facebook || Settings.SocialPostState == SocialState.All)
            {
                Debug.Log("----------- SHARE TO FACEBOOK");
                Social.PostToFacebook(AudioUploader.SoundURL);
            }
            else if (Settings.SocialPostState == SocialState.Twitter)
            {
                Debug.Log("----------- SHARE TO TWITTER");
                Social.PostToTwitter(AudioUploader.SoundURL);
            }
        }

        // Check timeout
        if (AudioUploader.IsUploadingToFB())
        {
            // While a Facebook upload is running, the state is forced to Uploading every frame and
            // the shared timer counts toward Settings.NetworkTimeout. On timeout the upload is
            // cancelled and the app returns to Idle.
            Debug.LogError(" MAG HIER NIET KOMEN");
            Settings.AppState = TheSoundAppState.Uploading;

            network_timer += Time.deltaTime;
            
            if (network_timer > Settings.NetworkTimeout)
            {
                AudioUploader.Cancel();
                ErrorTimeout();
                Settings.AppState = TheSoundAppState.Idle;
                network_timer = 0;
            }
        }

        // ---------------
        // Process networking: recv

        else if (wwwNextVoxx != null)
        {
            // This receive branch runs only while no Facebook upload is pending. A download is
            // given up on timeout or on a transport error, and each of these paths disposes the
            // request, returns to Idle and zeroes the timer.
            network_timer += Time.deltaTime;

            if (network_timer > Settings.NetworkTimeout)
            {
                wwwNextVoxx.Dispose();
                wwwNextVoxx = null;
                ErrorTimeout();
                Settings.AppState = TheSoundAppState.Idle;
                network_timer = 0;
            }
            else if (wwwNextVoxx.error != null)
            {
                Debug.Log(wwwNextVoxx.error);
                wwwNextVoxx.Dispose();
                wwwNextVoxx = null;
                ErrorNetwork();
                Settings.AppState = TheSoundAppState.Idle;
                network_timer = 0;
            }
            else if (wwwNextVoxx.isDone)
            {
                Debug.Log(wwwNextVoxx.text);

                // Determine what to do with the reply
                if (String.IsNullOrEmpty(wwwNextVoxx.text) || wwwNextVoxx.text.Contains("Warning"))
                {
                    // An empty reply, or text containing "Warning", is treated as the database
                    // being busy. Text containing "no sound" means nothing is available to play.
                    // Neither case parses any bytes.
                    ErrorDatabaseBusy();
                    Settings.AppState = TheSoundAppState.Idle;
                    wwwNextVoxx.Dispose();
                    wwwNextVoxx = null;
                }
                else if (wwwNextVoxx.text.Contains("no sound"))
                {
                    ErrorNoSoundInDatabase();
                    Settings.AppState = TheSoundAppState.Idle;
                    wwwNextVoxx.Dispose();
                    wwwNextVoxx = null;
                }
                else
                {
                    // The out-of-tokens marker is checked on the raw text before parsing. It only
                    // decides which message is shown when no clip comes out of the reply.
                    bool outOfTokens = wwwNextVoxx.text.Contains("Out of tokens");
                    try
                    {
                        //---------- GET INIT DATA AND USE OFFSET TO TELL WHERE DATA ENDS
                        //---------- RETURNS THE OFFSET IF DIDN'T CONTAIN INIT DATA
                        int offset = UpdateListenAndRecordTokens(wwwNextVoxx);

                        //---------- SYNC TO FAVORITES, IT HAS AN OFFSET TOO
                        int newOffset = ReevaluateActiveFavorite(wwwNextVoxx, offset);
                        
                        // The reply is read in sequence, each stage starting at the offset
                        // returned by the previous one. First 12 token bytes, then 2 favorite flag
                        // bytes, then the ids and rating, then ADPCM audio. Replies shorter than
                        // 100 characters, or ones marked out of tokens, stop after the flags and
                        // leave audio.clip null.
                        if (!outOfTokens && wwwNextVoxx.text.Length >= 100)
                        {                        
							//---------- GET THE VOXX ID

                            int startVoxx = GetVoxxIdAndUserIdAndRatingFromWWW(wwwNextVoxx, newOffset);

                            audio.clip = aw.CreateAudioClipFromADPCMData(wwwNextVoxx.bytes, startVoxx);

                            // When the downloaded clip is the user's own, judged by comparing the
                            // user id with this device's identifier, the raw bytes after the
                            // header are kept in CachedClipData.
                            if (audio.clip != null && CurrentClipUserId == SystemInfo.deviceUniqueIdentifier)
                            {
                                CachedClipData = new byte[wwwNextVoxx.bytes.Length - startVoxx];
                                Buffer.BlockCopy(wwwNextVoxx.bytes, startVoxx, CachedClipData, 0, CachedClipData.Length);
                            }
                        }
                        wwwNextVoxx.Dispose();
                        wwwNextVoxx = null;
                    }
                    catch (Exception e)
                    {
                        // A parse failure only logs warnings and disposes the request. The clip
                        // check below then decides between playing and showing an error.
                        // RequestPlayVoxx cleared audio.clip, so a failed parse usually ends in
                        // the no-sound or out-of-tokens message.
                        if (wwwNextVoxx != null)
                        {
                            wwwNextVoxx.Dispose();
                            wwwNextVoxx = null;
                        }
                        Debug.LogWarning("Error Getting Voxx id and user id from WWW object");
                        Debug.LogWarning(e.Message);
                    }

                    // audio.clip was set to null when the request started, so a non-null value
                    // here means this reply produced a playable clip. The rating widget shows the
                    // downloaded rating but is locked until OnListenEnded.
                    if (audio.clip != null)
                    {
                        PlayClip(audio.clip);

                        Rating.SetCanGiveRating(false);
                        Rating.SetCurrentRating(CurrentClipRating);

                        Share.ActivateRecordShare(true, false, false);

                        // Check if this is a favorite, if it is, reevaluate the favorite badges.
                        Favorite activeFavorite = Singleton<FavoritesManager>.Instance.GetActiveFavorite();
                        // The badges are re-evaluated only when the active favorite is not the
                        // clip that just arrived.
                        if (activeFavorite != null && activeFavorite.VoxxData.VoxxId != CurrentClipVoxxId)
                        {
                            Singleton<FavoritesManager>.Instance.ReevaluateFavorite(activeFavorite);
                        }
                    }
                    else
                    {
                        // Check if it was to out of tokens message from db
                        if (outOfTokens)
                        {
                            TheSoundApp.Instance.MessageListenTokensNull();
                        }
                        else
                        {
                            ErrorNoSoundInDatabase();
                        }
                        Settings.AppState = TheSoundAppState.Idle;
                    }
                }
            }
        }

        // ---------------
        // Rendering
        if (EulaPop.IsEulaAccepted)
        {
            // Nothing is redrawn before the EULA is accepted, so the scene keeps the state Start
            // drew.
            UpdateLights();
            UpdateTexts();
            UpdateVuMeter();
        }
    }

    /// <summary>
    /// True while DelayRecording is waiting. It stops the repeated Record calls from
    /// PrepareRecording from starting more than one coroutine.
    /// </summary>
    private bool _IsPreparing = false;

    /// <summary>
    /// Shared end of playback, both for a clip that runs out and for an early stop from the listen
    /// button. Rating is unlocked only when the downloaded rating digit parsed to 0, including a
    /// digit that failed to parse. The listen share appears once a clip has been started through
    /// PlayClip.
    /// </summary>
    public void OnListenEnded()
    {
        Settings.AppState = TheSoundAppState.Idle;
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Bip);
        Replay.ShowButton();

        // Determine voxx can be rated
        if (CurrentClipRating == 0)
        {
            Rating.SetCanGiveRating(true);
        }

        // Try to trigger rate and follow help screen
        TryShowRateToFollowHelpScreen();

        // Enable share listen state
        if (Settings.IsStartedListening)
        {
            Share.ActivateListenShare(true, true, false);
        }
    }

    /// <summary>
    /// If stopping leaves an empty recording, the app goes back to Idle instead of offering to
    /// submit nothing. The reply flag is taken from the state before it is overwritten.
    /// </summary>
    public void StopRecordingState()
    {
        StopRecord();

        if (aw.GetCurrentLenInSamples() > 0)
        {
            if (Settings.AppState == TheSoundAppState.RecordingReply)
            {
                Settings.AppState = TheSoundAppState.ReplyReady;
            }
            else
            {
                Settings.AppState = TheSoundAppState.Ready;
            }
        }
        else
        {
            Settings.AppState = TheSoundAppState.Idle;
        }
    }

    /// <summary>
    /// Shows the help screen once per install. The PlayerPrefs key is written and saved at once, so
    /// later listens skip it even if the screen is never closed. The click handler is only attached
    /// on that first showing.
    /// </summary>
    private void TryShowRateToFollowHelpScreen()
    {
        if (!PlayerPrefs.HasKey("hasListened"))
        {
            // Register mouse handlers
            SimpleButton btn = RateToFollowHelpScreen.GetComponent<SimpleButton>();
            if (btn != null)
            {
                btn.OnMouseClicked += HideRateToFollowHelpScreen;
            }

            RateToFollowHelpScreen.SetActive(true);
            PlayerPrefs.SetInt("hasListened", 1);
            PlayerPrefs.Save();
        }
    }
    #region Termination

    /// <summary>
    /// Settings are saved on destroy as well as on pause and Escape, so whichever way the app
    /// exits, the latest values are persisted.
    /// </summary>
    public void OnDestroy()
    {
        Terminate();
    }

    void Terminate()
    {
        // Save settings
        Settings.Save();
    }

    #endregion

    #region Error Messaging

    /// <summary>
    /// Each error helper follows the same pattern: log a warning, take the message text from Data,
    /// uppercase it, and show it in PopupManager under a fixed popup name.
    /// </summary>
    public void ErrorNetwork()
    {
        Debug.LogWarning("Network error !");

        string s = Data.GetWifiError();

        s = s.ToUpper();

        Singleton<PopupManager>.Instance.ShowPopup(
            "Network Error_Popup",
            s);
    }

    public void ErrorNetworkNotLoggedIn()
    {
        Debug.LogWarning("Connect to network but not logged in");
        
        string s = Data.GetWifiNotLoggedInError();

        s = s.ToUpper();

        Singleton<PopupManager>.Instance.ShowPopup(
            "Network NotLoggedIn_Popup",
            s);
    }
	
    //Error Function of timeout connection
    public void ErrorTimeout()
    {
        Debug.LogWarning("Timeout error !");

        string s = Data.GetTimeoutError();

        s = s.ToUpper();

        Singleton<PopupManager>.Instance.ShowPopup(
            "Timeout Error_Popup",
            s);
    }
	
    //Popup for delete or submit from listen button

    public void DeleteOrSubmitPopup()
    {
        TextInfo textInfo = new TextInfo();
        textInfo.Position = Settings.MessagePosition;
        textInfo.Text = Data.GetDeleteSubmitWarning();
        Singleton<PopupManager>.Instance.ShowPopup("DeletePopup", textInfo, null);
    }
		
    //Error Function empty database

    public void ErrorNoSoundInDatabase()
    {
        Debug.LogWarning("Not sound found in database");

        string s = Data.GetNoSoundError();

        s = s.ToUpper();

        Singleton<PopupManager>.Instance.ShowPopup(
            "No sound found",
            s);
    }

    //Error Function database busy

    public void ErrorDatabaseBusy()
    {
        Debug.LogWarning("Couldn't connect to the database?");

        string s = Data.GetDatabaseBusy();

        s = s.ToUpper();
		
        Singleton<PopupManager>.Instance.ShowPopup(
            "DatabaseBusy",
            s);
    }

    //Error Function of a warning pool

    void WarningPool()
    {
        Debug.LogWarning("Warning pool !");

        string s = Data.GetPoolWarning();

        s = s.ToUpper();

        Singleton<PopupManager>.Instance.ShowPopup(
            "Warning Pool_Popup",
            s);
    }

    public void MessageRecordTokensNull()
    {
        string s = Data.GetRecordTokensNull();
        s = s.ToUpper();
        // Only this message is wrapped, at 42 characters per line, before it is shown.
        s = WrapText(s, 42);

        Singleton<PopupManager>.Instance.ShowPopup(
            "Upload Tokens_Popup",
            s);
    }

    public void MessageListenTokensNull()
    {
        string s = Data.GetListenTokensNull();
        s = s.ToUpper();

        Singleton<PopupManager>.Instance.ShowPopup(
            "Download Tokens_Popup",
            s);
    }

    public void MessageSyncingFailed()
    {
        string s = Data.GetSyncingDataFailed();
        s = s.ToUpper();

        Singleton<PopupManager>.Instance.ShowPopup(
            "SyncingFailed",
            s);
    }

    /// <summary>
    /// Counts visible characters since the last line break, not counting spaces. At the first space
    /// after the count has passed maxlen, that space is turned into a newline. Lines can therefore
    /// run past maxlen up to the next space. Example with maxlen 3: "ABCD EF GH" becomes "ABCD\nEF
    /// GH", because the count is 4 at the first space but only 2 at the second.
    /// </summary>
    private string WrapText(string input, int maxlen)
    {
        int len = 0;
        char[] chars = input.ToCharArray();
        for (int i = 0; i < input.Length; i++)
        {
            char c = chars[i];
            if (c == '\n')
            {
                len = 0;
            }
            else if (c == ' ')
            {
                if (len > maxlen)
                {
                    chars[i] = '\n';
                    len = 0;
                }
            }
            else
            {
                len++;
            }
        }

        return new string(chars);
    }

    #endregion

    #region Record Replay Delete

    private void showRecordShare()
    {
        RecordShareObject.SetActive(true);
    }

    private void hideRecordShare()
    {
        RecordShareObject.SetActive(false);
    }

    private void showRecordActions()
    {
        RecordReplayObject.SetActive(true);
        RecordDeleteObject.SetActive(true);
    }

    private void hideRecordActions()
    {
        RecordReplayObject.SetActive(false);
        RecordDeleteObject.SetActive(false);
    }

    #endregion

    #region Record Methods

    /// <summary>
    /// Written only by GetInitDataFromServer. Until one of these flags is true, clicks in Update
    /// only show the syncing popup. _initialisationFailed makes the listen and submit paths show
    /// the sync-failed message.
    /// </summary>
    private bool _appInitialized = false;
    private bool _initialisationFailed = false;

    public bool IsAppInitialized
    {
        get { return _appInitialized; }
    }
    public bool DidInitialisationFail
    {
        get { return _initialisationFailed; }
    }

    /// <summary>
    /// Called every frame in a Prepare state. The share reset runs on each call, but the coroutine
    /// starts only when none is pending.
    /// </summary>
    private void Record(bool isReply)
    {
        Share.ResetState();

        if (!_IsPreparing)
        {
            StartCoroutine(DelayRecording(isReply));
        }
    }

    /// <summary>
    /// Sets _IsPreparing first so that calls on the next frames see it. The state switches to
    /// Recording only after aw.Record has been called, 0.4 s later. The Recording branch of Update
    /// polls aw from then on, and that branch is what ends the recording.
    /// </summary>
    private IEnumerator DelayRecording(bool isReply)
    {
        _IsPreparing = true;
        Share.ActivateRecordShare(true, false, false);
        yield return new WaitForSeconds(0.4f);

        aw.Record();

        if (isReply)
        {
            Settings.AppState = TheSoundAppState.RecordingReply;
        }
        else
        {
            Settings.AppState = TheSoundAppState.Recording;
        }

        // Hide replay button if visible
        Replay.HideButton();
        Report.HideButton();
        Rating.SetCanGiveRating(false);

        _IsPreparing = false;
    }

    /// <summary>
    /// After a stop, the replay and delete buttons replace the share button until the recording is
    /// sent or deleted.
    /// </summary>
    private void StopRecord()
    {
        AudioClip clip = aw.GetRecordAudioClip();

        // To stop recording
        aw.Stop();
        showRecordActions();
        hideRecordShare();
    }

    #endregion

    #region Play Methods

    /// <summary>
    /// Switches to Playing and starts both the AudioSource and aw playback. A running recording is
    /// stopped first.
    /// </summary>
    private void Play()
    {
        if (Settings.AppState == TheSoundAppState.Recording)
        {
            StopRecord();
        }

        Settings.AppState = TheSoundAppState.Playing;
        gameObject.audio.Play();
        aw.Play();
    }

    #endregion

    #region Send Methods

    /// <summary>
    /// The Uploading state is set at once so the lights and labels change. The actual upload waits
    /// in CheckBeforeSend for the ban check to finish.
    /// </summary>
    public void Send(bool isReply)
    {
        if (isReply)
        {
            Settings.AppState = TheSoundAppState.UploadingReply;
        }
        else
        {
            Settings.AppState = TheSoundAppState.Uploading;
        }
		
        StartCoroutine(CheckBeforeSend());
    }

    private IEnumerator CheckBeforeSend()
    {
        hideRecordActions();
        showRecordShare();

        // Check if user not banned
        BannedPop.CheckBanStatus(true);
        // Yields one frame at a time until BannedPopup finishes its status check. If that check
        // never ends, the upload never starts.
        while(BannedPop.IsCheckingStatus)
        {
            // Wait for ban status
            yield return null;
        }

        if (!BannedPop.IsPlayerBanned)
        {
            // Start upload
            network_timer = 0;
            // Only the recorded length of aw's buffer is encoded and uploaded. network_timer is
            // zeroed for the upload timeout check in Update.
            byte[] data = aw.GetADPCMWAVData(aw.GetCurrentLenInSamples());
            AudioUploader.UploadAudio(data);
			
            // If recorded something, do PostShare next time we listen to other VOXX
            Settings.IsStartedRecording = true;
        }
        else
        {
            Settings.AppState = TheSoundAppState.Idle;
        }
    }

    #endregion

    #region Download Methods
	
    /// <summary>
    /// Starts a clip download, or for PlayYourself plays a local clip, and returns true. It returns
    /// false without starting anything when the app is not Idle, when a recording is waiting (after
    /// asking whether to delete or submit), when the sync failed, when no listen token is left, or
    /// when there is no connection. Network popups are not stacked over a popup that is shown or
    /// animating.
    /// </summary>
    public bool RequestPlayVoxx(PlayType downloadType, VoxxData voxxData)
    {
        // A recording waiting to be sent blocks listening. The user is asked to delete or submit
        // it first.
        if (Settings.AppState == TheSoundAppState.ReplyReady || Settings.AppState == TheSoundAppState.Ready)
        {
            DeleteOrSubmitPopup();
            return false;
        }
        else if (Settings.AppState != TheSoundAppState.Idle)
        {
            return false;
        }
			
        // Refusals inside the connected branch still set Idle, although the guard above already
        // ensures the state is Idle. bCounter is set here for the current frame, and Update
        // recomputes it on the next one.
        if (Singleton<ConnectionRate>.Instance.IsConnected())
        {
            if (DidInitialisationFail)
            {
                MessageSyncingFailed();
                Settings.AppState = TheSoundAppState.Idle;
                return false;
            }
            else if (!Settings.CanListen)
            {
                bCounter = true;
                MessageListenTokensNull();
                Settings.AppState = TheSoundAppState.Idle;
                return false;
            }

            bCounter = false;

            // Every server request type sends PlayCount. GetNext also increments it before
            // sending. The other types send voxxData's ids, so voxxData must not be null for them.
            if (downloadType != PlayType.PlayYourself)
            {
                string reqString = string.Empty;
                WWWForm reqForm = new WWWForm();

                switch (downloadType)
                {
                    case PlayType.GetNext:
                        // PlayCount is incremented only for GetNext, before the request is built,
                        // so the server receives the new count.
                        Settings.PlayCount++;
                        reqString = Settings.GetURLGetNext();
                        reqForm.AddField("playcount", Settings.PlayCount);
                        break;
                    case PlayType.GetFavorite:
                        reqString = Settings.GetURLGetVoxx();
                        reqForm.AddField("voxx_id", voxxData.VoxxId);
                        reqForm.AddField("voxx_uid", voxxData.UserId);
                        reqForm.AddField("playcount", Settings.PlayCount);
                        break;
                    case PlayType.GetRandomReply:
                        reqString = Settings.GetURLRandomReply();
                        reqForm.AddField("voxx_id", voxxData.VoxxId);
                        reqForm.AddField("voxx_uid", voxxData.UserId);
                        reqForm.AddField("playcount", Settings.PlayCount);
                        break;
                    case PlayType.GetNewestFromUser:
                        reqString = Settings.GetURLNewestSoundFromUser();
                        reqForm.AddField("voxx_id", voxxData.VoxxId);
                        reqForm.AddField("voxx_uid", voxxData.UserId);
                        reqForm.AddField("playcount", Settings.PlayCount);
                        break;
                }

                // A form with no fields sends a plain GET. A form with fields is sent as a POST.
                if (reqForm.data.Length == 0)
                {
                    wwwNextVoxx = new WWW(reqString);
                }
                else
                {
                    wwwNextVoxx = new WWW(reqString, reqForm);
                }
                wwwNextVoxx.threadPriority = ThreadPriority.High;

                // Clearing the clip lets the receive branch of Update tell from audio.clip alone
                // whether this reply produced audio. The previous clip can then never be played
                // again by mistake.
                audio.clip = null;
                Settings.AppState = TheSoundAppState.Downloading;
                network_timer = 0;
                Rating.SetCurrentRating(0);
            }
            else
            {
                // The user's own clip skips the network and is shown with a fixed rating of 5. If
                // voxxData holds no clip, nothing plays and the state stays Idle.
                CurrentClipRating = 5;
                Rating.SetCurrentRating(5);

                if (voxxData.clip != null)
                {
                    PlayClip(voxxData.clip);
                }
            }

            // Default share for next play is none
            Share.ResetState();
            Rating.SetCanGiveRating(false);

            // Hide the replay button
            Replay.HideButton();
            Report.HideButton();
        }
		else if (Singleton<ConnectionRate>.Instance.HasNetworkButNotLoggedIn())
		{
			if (!Singleton<PopupManager>.Instance.IsAnimating && !Singleton<PopupManager>.Instance.IsPopupShown)
			{
            	ErrorNetworkNotLoggedIn();
			}
			return false;
		}
        else
        {
			if (!Singleton<PopupManager>.Instance.IsAnimating && !Singleton<PopupManager>.Instance.IsPopupShown)
			{
				ErrorNetwork();
			}
			return false;
        }

        return true;
    }

    #endregion

    #region Pick Method

    /// <summary>
    /// Casts a ray from the main camera through the screen point and returns the first collider's
    /// object. It returns null when nothing is hit; in that case the out parameter keeps its
    /// default value.
    /// </summary>
    public GameObject PickObject(Vector2 screenpos, out RaycastHit hit)
    {
        Ray ray = Camera.main.ScreenPointToRay(screenpos);
        if (Physics.Raycast(ray, out hit))
        {
            return hit.collider.gameObject;
        }
        return null;
    }

    #endregion

    #region Instructions

    /// <summary>
    /// Reuses an object named "intro_sound", or creates one with an AudioSource, so repeated calls
    /// share one source. A clip that is still playing is not restarted. The audio is routed to the
    /// loudspeaker before it starts.
    /// </summary>
    public void PlayIntroMessage(bool first)
    {
        string p = Settings.Pool;
        string s = string.Empty;

        if (first)
        {
            s = "Sounds/VoxxBoxx_Welcome_EN_Long001";
        }
        else
        {
            s = "Sounds/VoxxBoxx_Welcome_EN_Short001";
        }
        GameObject go = GameObject.Find("intro_sound");

        if (go == null)
        {
            go = new GameObject("intro_sound");
            go.AddComponent<AudioSource>();
        }

        AudioClip clip = Resources.Load(s) as AudioClip;

        go.audio.clip = clip;

        if (!go.audio.isPlaying)
        {
			iPhoneSpeaker.ForceToSpeaker();
			
            if (first)
            {
                go.audio.Play();
            }
            else
            {
                go.audio.PlayDelayed(22050);
            }
        }
    }

    void HideRateToFollowHelpScreen()
    {
        if (RateToFollowHelpScreen != null)
        {
            RateToFollowHelpScreen.SetActive(false);
        }
    }

    void OnFirstRatingSucces()
    {
    }

    #endregion
	
    #region Parsing

    /// <summary>
    /// Drops the pending download without any popup and zeroes the shared network timer. The
    /// recording states call it every frame.
    /// </summary>
    private void CancelListen()
    {
        if (wwwNextVoxx != null)
        {
            wwwNextVoxx.Dispose();
            wwwNextVoxx = null;
            network_timer = 0;
        }
    }
    
    /// <summary>
    /// Routes output to the loudspeaker, starts the clip and enters Playing. IsStartedListening is
    /// what later lets OnListenEnded offer the listen share.
    /// </summary>
    public void PlayClip(AudioClip clip)
    {
        audio.clip = clip;
		
		iPhoneSpeaker.ForceToSpeaker();
        audio.Play();
        Settings.AppState = TheSoundAppState.Playing;
        Settings.IsStartedListening = true;
    }

    /// <summary>
    /// Reads the header that precedes the audio, starting at offset. The layout is one length byte,
    /// then the voxx id; one length byte, then the user id; then a single ASCII rating digit. For
    /// example, at offset 14 with a 3-byte id, the id is in bytes 15–17 and the user-id length is
    /// in byte 18. With a 5-byte user id in 19–23, the rating is in byte 24, and 25 is returned as
    /// the start of the audio.
    /// </summary>
    int GetVoxxIdAndUserIdAndRatingFromWWW(WWW wwwNextVoxx, int offset)
    {
        // get lenght voxx id
        int voxxidlength = wwwNextVoxx.bytes[offset];

        byte[] bytesarr = new byte[voxxidlength];
        Array.Copy(wwwNextVoxx.bytes, offset + 1, bytesarr, 0, voxxidlength);
        CurrentClipVoxxId = System.Text.Encoding.Default.GetString(bytesarr);

        // get lenght user id
        int useridlength = wwwNextVoxx.bytes[offset + 1 + voxxidlength];

        bytesarr = new byte[useridlength];

        Array.Copy(wwwNextVoxx.bytes, offset + 1 + voxxidlength + 1, bytesarr, 0, useridlength);
        CurrentClipUserId = System.Text.Encoding.Default.GetString(bytesarr);

        // Get rating
        int ratinglength = 1;
        bytesarr = new byte[ratinglength];

        Array.Copy(wwwNextVoxx.bytes, offset + 1 + voxxidlength + 1 + useridlength, bytesarr, 0, ratinglength);
        int rating = 0;
        // TryParse leaves rating at 0 when the digit is not a number. OnListenEnded then treats
        // the clip as unrated.
        Int32.TryParse(System.Text.Encoding.Default.GetString(bytesarr), out rating);
        CurrentClipRating = rating;

        // Offset the voxxid and user id
        return offset + 1 + voxxidlength + 1 + useridlength + ratinglength;
    }

    /// <summary>
    /// Reads the two favorite flags at offset, each an ASCII '1' or something else, and applies
    /// them to the active favorite. They are skipped when the first byte is the marker checked
    /// below or when no favorite is active. It always returns offset + 2, so parsing continues even
    /// when the flags are ignored.
    /// </summary>
    int ReevaluateActiveFavorite(WWW wwwNextVoxx, int offset)
    {
        Debug.Log("ReevaluateActiveFavorite: " + wwwNextVoxx.bytes[offset] + ", " + wwwNextVoxx.bytes[offset + 1]);
        Favorite fav = Singleton<FavoritesManager>.Instance.GetActiveFavorite();
        if (fav != null && wwwNextVoxx.bytes[offset] != 53) // 53 is character 5, to skip
        {
            // We assume if the bit is not 0, it'll be on 1
            fav.GetNewestVoxxFromUserEnabled = wwwNextVoxx.bytes[offset] == '1';
            fav.ReVoxxEnabled = wwwNextVoxx.bytes[offset + 1] == '1';

            Debug.Log("Active Favorite Newest Voxx enabled: " + (fav.GetNewestVoxxFromUserEnabled ? "true" : "false"));
            Debug.Log("Active Favorite Reply Voxx enabled: " + (fav.ReVoxxEnabled ? "true" : "false"));
        }

        return offset + 2;
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Fetches the token rules and state in one request. The "returning" flag is 0 on the first
    /// launch and 1 otherwise. Popups are shown only for returning users. A transport error, or a
    /// reply containing "init failed", sets _initialisationFailed. A good reply sets
    /// _appInitialized and fills Settings from fixed positions in the reply bytes.
    /// </summary>
    IEnumerator GetInitDataFromServer()
    {
        _initTimer = 0;
        _initialisationFailed = false;

        Debug.Log("TRYING TO GET INIT DATA FROM SERVER");

        if (!Settings.FirstTimePlay)
        {
            Singleton<PopupManager>.Instance.ShowPopup("Initializing", "SYNCING YOUR DATA...");
        }
		
        string gettokensURLString = Settings.GetURLOnAppStart();

        WWWForm tokensform = new WWWForm();
        int returning = Settings.FirstTimePlay ? 0 : 1;
        tokensform.AddField("returning", returning);

        WWW wwwGetTokens = new WWW(gettokensURLString, tokensform);
        wwwGetTokens.threadPriority = ThreadPriority.High;

        yield return wwwGetTokens;

        // On a transport error _appInitialized keeps its previous value, and only the failed flag
        // is raised.
        if (wwwGetTokens.error != null)
        {
            Debug.Log("FAILED TO GET INITDATA FROM SERVER");
            Debug.Log(wwwGetTokens.error);
            if (!Settings.FirstTimePlay)
            {
                Singleton<PopupManager>.Instance.ShowPopup("Initializing", "SYNCING DATA FAILED");
            }
            _initialisationFailed = true;
        }
        else if (wwwGetTokens.isDone)
        {
            if (wwwGetTokens.text.Contains("init failed"))
            {
                Debug.Log("INIT OF APP FAILED, AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAARGHHHH !!!!");
                wwwGetTokens.Dispose();
                wwwGetTokens = null;
                _appInitialized = false;
                _initialisationFailed = true;

                yield break;
            }

            _appInitialized = true;
            _initialisationFailed = false;
            Debug.Log(wwwGetTokens.text);

            // Fixed layout: nine 16-bit values at bytes 0–17 (max favorites, two gain intervals,
            // two gain amounts, two maximums, two current counts), then two 32-bit timers at
            // 18–25, then the ban flag at 26. BitConverter reads in the device's byte order. The
            // reply must be at least 27 bytes long.
            byte[] shortBytes = new byte[2];
            
            Array.Copy(wwwGetTokens.bytes, 0, shortBytes, 0, 2);
            Settings.MaxFavorites = BitConverter.ToInt16(shortBytes, 0);

            Array.Copy(wwwGetTokens.bytes, 2, shortBytes, 0, 2);
            Settings.ListenTokenGainInterval = BitConverter.ToInt16(shortBytes, 0);

            Array.Copy(wwwGetTokens.bytes, 4, shortBytes, 0, 2);
            Settings.RecordTokenGainInterval = BitConverter.ToInt16(shortBytes, 0);

            Array.Copy(wwwGetTokens.bytes, 6, shortBytes, 0, 2);
            Settings.ListenTokenGainAmount = BitConverter.ToInt16(shortBytes, 0);

            Array.Copy(wwwGetTokens.bytes, 8, shortBytes, 0, 2);
            Settings.RecordTokenGainAmount = BitConverter.ToInt16(shortBytes, 0);

            Array.Copy(wwwGetTokens.bytes, 10, shortBytes, 0, 2);
            Settings.ListenTokenCountMax = BitConverter.ToInt16(shortBytes, 0);

            Array.Copy(wwwGetTokens.bytes, 12, shortBytes, 0, 2);
            Settings.RecordTokenCountMax = BitConverter.ToInt16(shortBytes, 0);

            Array.Copy(wwwGetTokens.bytes, 14, shortBytes, 0, 2);
            Settings.ListenTokenCount = BitConverter.ToInt16(shortBytes, 0);

            Array.Copy(wwwGetTokens.bytes, 16, shortBytes, 0, 2);
            Settings.RecordTokenCount = BitConverter.ToInt16(shortBytes, 0);

            byte[] intBytes = new byte[4];

            Array.Copy(wwwGetTokens.bytes, 18, intBytes, 0, 4);
            Settings.ListenTokenTimer = BitConverter.ToInt32(intBytes, 0);

            Array.Copy(wwwGetTokens.bytes, 22, intBytes, 0, 4);
            Settings.RecordTokenTimer = BitConverter.ToInt32(intBytes, 0);

            // The second byte is zeroed, but BitConverter.ToBoolean reads only the first, so any
            // non-zero byte 26 means banned.
            shortBytes[0] = wwwGetTokens.bytes[26];
            shortBytes[1] = 0;
            bool banned = BitConverter.ToBoolean(shortBytes, 0);
            Singleton<BannedPopup>.Instance.IsPlayerBanned = banned;

            Debug.Log("Max favorites:" + Settings.MaxFavorites);
            Debug.Log("Listen token gain interval: " + Settings.ListenTokenGainInterval);
            Debug.Log("Record token gain interval: " + Settings.RecordTokenGainInterval);
            Debug.Log("Listen gain amount per interval: " + Settings.ListenTokenGainAmount);
            Debug.Log("Record gain amount per interval: " + Settings.RecordTokenGainAmount);
            Debug.Log("MaxListenTokens: " + Settings.ListenTokenCountMax);
            Debug.Log("MaxRecordTokens: " + Settings.RecordTokenCountMax);
            Debug.Log("New listen token count: " + Settings.ListenTokenCount);
            Debug.Log("New record token count: " + Settings.RecordTokenCount);
            Debug.Log("Listen Timer after sync: " + Settings.ListenTokenTimer);
            Debug.Log("Record Timer after sync: " + Settings.RecordTokenTimer);

            if (!Settings.FirstTimePlay)
            {
                Singleton<PopupManager>.Instance.ShowPopup("Initializing", "SYNCING COMPLETED",0,3);
            }

            wwwGetTokens.Dispose();
            wwwGetTokens = null;
        }
    }

    /// <summary>
    /// Reads two 16-bit counts (listen, record) and two 32-bit timers (listen, record) from the 12
    /// bytes at offset, and overwrites the Settings values. The logs show the change against the
    /// old counts, for example 5 → 7 logs "gained 2". It returns offset + 12 even when the reply is
    /// too short and nothing is read, so the next stage reads a fixed position either way.
    /// </summary>
    public int UpdateListenAndRecordTokens(WWW wwwNextVoxx, int offset = 0)
    {
        // The guard needs 12 bytes from offset, that is, bytes.Length ≥ offset + 12, before any
        // copy starts.
        if (wwwNextVoxx.bytes.Length >= 12 + offset)
        {
            byte[] shortBytes = new byte[2];

            Array.Copy(wwwNextVoxx.bytes, 0 + offset, shortBytes, 0, 2);
            int tokenCount = BitConverter.ToInt16(shortBytes, 0);
            int diff = tokenCount - Settings.ListenTokenCount;
            Settings.ListenTokenCount = tokenCount;

            Debug.Log("New listen token count: " + Settings.ListenTokenCount + "(gained " + diff + ").");

            Array.Copy(wwwNextVoxx.bytes, 2 + offset, shortBytes, 0, 2);
            tokenCount = BitConverter.ToInt16(shortBytes, 0);
            diff = tokenCount - Settings.RecordTokenCount;
            Settings.RecordTokenCount = tokenCount;

            Debug.Log("New record token count: " + Settings.RecordTokenCount + "(gained " + diff + ").");

            // Listen token timeout
            byte[] uintBytes = new byte[4];
            
            Array.Copy(wwwNextVoxx.bytes, 4 + offset, uintBytes, 0, 4);
            int rxint = BitConverter.ToInt32(uintBytes, 0);
            Settings.ListenTokenTimer = rxint;

            Debug.Log("Listen Timer after sync: " + rxint);

            // Record token timeout
            Array.Copy(wwwNextVoxx.bytes, 8 + offset, uintBytes, 0, 4);
            rxint = BitConverter.ToInt32(uintBytes, 0);
            Settings.RecordTokenTimer = rxint;

            Debug.Log("Record Timer after sync: " + rxint);
        }

        // Return the new offset
        return (12 + offset);
    }

    #endregion
}
