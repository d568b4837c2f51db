/*
 * Keeps the player's list of saved voxx entries, each shown as a cell in an NGUI grid, and drives
 * the screen that shows, hides and picks them. Awake wires up scene objects and then calls Load,
 * which rebuilds the list from favorites.dat through AddFavorite; OnApplicationPause calls Save to
 * write it back. AddFavorite creates each cell, binds its buttons to the handler methods here, and
 * grows the shared cell height that the grid, camera and slide tweens use. A reevaluation request
 * posts every entry's user and voxx ids, and Update polls the reply to set each entry's
 * newest-voxx and revoxx flags. The panel flags and the camera position flag are set by
 * tween-finished callbacks, so the show and hide guards depend on those tweens completing.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.Globalization;

/// <summary>
/// One instance, reached through Singleton&lt;FavoritesManager&gt;.Instance; the button handlers
/// bound in AddFavorite target that singleton instance, so they work on its list and state.
/// </summary>
public class FavoritesManager : Singleton<FavoritesManager>
{
    public struct BoolWrapper
    {
        public bool value;
    }

    /// <summary>
    /// Not assigned in this class and must hold a UIGrid, which Awake reads before Load. Each new
    /// cell is parented under it, and a picked cell is moved back to it on reset.
    /// </summary>
    public GameObject 					_gridGO;
    /// <summary>
    /// Overwritten in Awake with the UIRoot on the object named UI Root; its activeHeight converts
    /// NGUI cell heights to world units.
    /// </summary>
    public UIRoot 						_uiRoot;

    /// <summary>
    /// Shown instead of the favorites background when the list is empty; Awake also hooks its
    /// SimpleButton, if present, to close the screen.
    /// </summary>
    public GameObject 					_noFavoritesHelpScreen;

    private GameObject                  _favoritesScreenRoot;
    private UIScrollView                _favoritesScrollView;

    private UIGrid                      _gridBehaviour;

    /// <summary>
    /// Order matters: the save file, the reevaluation payload and the server reply all follow this
    /// order, index 0 carries the one-cell help sprites, and the last entry takes a two-byte reply.
    /// </summary>
    private List<Favorite>              _favorites;

    private GameObject                  _favoritesButton;
    private UIButton                    _favoritesButtonBtn;

    private GameObject                  _favoritesBG;
    private GameObject                  _panels;
    /// <summary>
    /// True while the camera rests at its normal position. OnCameraMoveFinished flips it after
    /// every camera tween, so MoveScreenUp and MoveScreenDown only start a move when the flag says
    /// the camera is at the other end.
    /// </summary>
    private bool                        _screenIsDown = true;
    private GameObject                  _favoritesScreenBottomPart;
    private GameObject                  _favoritesScreenTopPart;

    private GameObject                  _favoritePrefab;
    private GameObject                  _favoritePrefabDummy;

    private GameObject                  _connectionUI;

    private Texture                     _btnTexture;

    /// <summary>
    /// The cell last lifted out of the grid by OnPickedFavoriteFromFavoriteList;
    /// ResetLastActiveFavorite puts it back but leaves this reference set.
    /// </summary>
    private Favorite                    _lastActiveFavorite;
    /// <summary>
    /// Only grows: AddFavorite keeps the tallest cell background seen. The world value is twice the
    /// NGUI value divided by UIRoot.activeHeight, and the camera moves are placed with it.
    /// </summary>
    private int                         _cachedGridCellHeightNGUISpace;
    private float                       _cachedGridCellHeightWorldSpace;

    /// <summary>
    /// Set by OnDeleteButtonClicked so the confirm popup's Yes callback, which takes no argument,
    /// knows which cell to delete; OnCancelDelete clears it.
    /// </summary>
    private Favorite 					_markedForDelete;

    /// <summary>
    /// The one reevaluation request being tracked; Update polls it each frame while _networkTimer
    /// counts its age toward Settings.NetworkTimeout.
    /// </summary>
    private WWW							_wwwEvaluate;
    private float						_networkTimer;

    /// <summary>
    /// Becomes true as soon as ShowPanels starts and false only when the hide tween calls
    /// OnPanelHideDone, so it stays true through the hide animation.
    /// </summary>
    public 			bool				FavoritesPanelsVisible { get { return _panelsAreVisible; }
                                                                private set { _panelsAreVisible = value;}}
    private 		bool				_panelsAreVisible;

    /// <summary>
    /// True only while Load runs; AddFavorite then skips the limit popups and takes the clip from
    /// the bytes Load passes in.
    /// </summary>
    public 			bool				IsLoading { get; private set; }


    private UILabel                     _favoritesAmount;

    /// <summary>
    /// Seconds that must pass since the last reevaluation before opening the screen sends another
    /// one.
    /// </summary>
    private static 			float 		_threshold = 30.0f;

    private GameObject                  _title;

    /// <summary>
    /// Reset to zero by ReevaluateFavorites and grown by Update every frame.
    /// </summary>
    private float                       _timeSinceLastReevaluation;

    /// <summary>
    /// Set when a show or hide starts and cleared by the panel tween callbacks; the open and quit
    /// handlers do nothing while it is set.
    /// </summary>
    private bool                        _panelsAreAnimating;

    /*
     * Resetting ScrollView needs to happen after opening or closing the grid
        This bool is set to true by RequestResetScrollView
     */
    private bool                 		_scrollViewNeedsReset;

	// Use this for initialization
	void Awake ()
	{
        // Set before Load at the end of this method, since Load and every later Save use
        // BinaryFormatter.
        if(Application.platform == RuntimePlatform.IPhonePlayer)
        {
            System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER","yes");
        }

        // Created before the label text below and before Load, both of which read it; the label
        // therefore first shows a count of zero.
        _favorites 					= new List<Favorite>();
			
		_favoritePrefab             = Resources.Load("Prefabs/FavoriteVoxx") as GameObject;
		_favoritePrefabDummy        = Resources.Load("Prefabs/FavoriteVoxxDummy") as GameObject;

        _uiRoot                     = GameObject.Find("UI Root").GetComponent<UIRoot>();

        // These lookups expect the named children to exist; FindChild returns null otherwise and
        // the member access that follows fails.
        _favoritesScreenRoot        = _uiRoot.transform.FindChild("FavoritesScreen").gameObject;
        _favoritesScrollView        = _favoritesScreenRoot.transform.FindChild("Favorites Scroll View").GetComponent<UIScrollView>();

        _favoritesBG                = _favoritesScreenRoot.transform.FindChild("FavoritesBackground").gameObject;
        _panels                     = _favoritesScreenRoot.transform.FindChild("Panels").gameObject;
        if(_panels != null)
        {
            _favoritesScreenTopPart 	= _panels.transform.FindChild("BackgroundTopPart").gameObject;
            _favoritesScreenBottomPart 	= _panels.transform.FindChild("BackgroundBottomPart").gameObject;
            _favoritesAmount 			= _favoritesScreenTopPart.transform.FindChild("FavoritesAmount").GetComponent<UILabel>();
            // Format is (count/max), for example (3/20) with three favorites and a maximum of 20;
            // AddFavorite, DeleteFavorite and ShowFavoritesUI rewrite it the same way.
            _favoritesAmount.text 		= "(" + _favorites.Count + "/" + Settings.MaxFavorites + ")";
        }

        _connectionUI               = GameObject.Find("MainScreen/ConnectionIndicators");

        _favoritesButton            = _uiRoot.transform.FindChild("MainScreen/FavoritesBtn").gameObject;
        // Update enables or disables this button every frame depending on whether the app's audio
        // source is playing.
        _favoritesButtonBtn			= _favoritesButton.GetComponentInChildren<UIButton>();

        _gridBehaviour              = _gridGO.GetComponent<UIGrid>();

        _favoritesButton.GetComponent<TweenPosition>().enabled = false;

        TweenPosition cam = Camera.main.GetComponent<TweenPosition>();
        // The camera tween is shared by MoveScreenUp and MoveScreenDown; this callback is added
        // once and not as one-shot, so it fires after each camera move and flips _screenIsDown.
        EventDelegate del = new EventDelegate(this,"OnCameraMoveFinished");
        cam.AddOnFinished(del);

        SimpleButton noFavsButton = _noFavoritesHelpScreen.GetComponent<SimpleButton>();
        if(noFavsButton != null)
        {
            noFavsButton.OnMouseClicked += OnQuitFavoritesClicked;
        }

        // Hidden while the camera is moved up and shown again when it comes down.
        _title      = GameObject.Find("2.Title");

        // Runs last so the grid, prefabs, label and list that AddFavorite uses are all in place.
        Load();
	}

    void Start()
    {
        // Lays out the cells Load added during Awake.
        if (_gridBehaviour)
        {
            _gridBehaviour.Reposition();
        }

        // Asks the server once at startup for the current flags; Update handles the reply on a
        // later frame.
        ReevaluateFavorites();

        // The screen root starts hidden; OnShowFavoritesClicked activates it.
        _favoritesScreenRoot.SetActive(false);
    }
	
    void OnApplicationFocus(bool focus)
    {
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // App进入后台
            Save();
        }
        // Set to exactly the threshold, so once the next Update adds its frame delta the next
        // opening of the screen reevaluates.
        if (!pause)
        {
            // App继续进行
            _timeSinceLastReevaluation  = _threshold;
        }
    }
	/// <summary>
	/// Layout is one int count followed by one record per favorite written by Favorite.Save into
	/// the same stream; Load reads each record back as a single VoxxData, so the two must stay in
	/// step. File.Create replaces any existing file, and clips live separately in .vx files.
	/// </summary>
	public void Save()
	{			
        BinaryFormatter bf          = new BinaryFormatter();
		FileStream file 			= File.Create(Application.persistentDataPath + "/favorites.dat");
		bf.Serialize(file, _favorites.Count);
		// The file follows list order, so Load rebuilds the cells in the same order.
		foreach (Favorite favorite in _favorites)
		{
			favorite.Save(bf,file);
		}
		file.Close();
	}

    /// <summary>
    /// Rebuilds the list by calling AddFavorite for each stored record with showFavoritesWindow
    /// false; IsLoading is raised for the duration so AddFavorite skips its limit popups. With no
    /// file the list is left as it is.
    /// </summary>
    public void Load()
	{
        IsLoading = true;
		if(File.Exists(Application.persistentDataPath + "/favorites.dat"))
		{
            BinaryFormatter bf          = new BinaryFormatter();
			FileStream file 			= File.Open(Application.persistentDataPath + "/favorites.dat", FileMode.Open);
            // A record that fails to deserialize ends the load; the favorites read so far stay.
            try
            {
			// The leading int tells how many VoxxData records follow.
			int count 					= (int)bf.Deserialize(file);

            for(int i = 0; i < count; i++)
            {
                VoxxData data = (VoxxData) bf.Deserialize(file);
                byte[] clipData = null;

                // Only this device's own recordings have a clip file, named after the voxx id with
                // a .vx extension and holding the serialized byte array that AddFavorite wrote.
                if (data.UserId == SystemInfo.deviceUniqueIdentifier)
                {
                    string voxxPath = Application.persistentDataPath + "/" + data.VoxxId + ".vx";
                    if(File.Exists(voxxPath))
                    {
                        // A clip that fails to read leaves clipData null, and the favorite is
                        // still added without a local clip.
                        try
                        {
                            FileStream fClip 					= File.Open(voxxPath, FileMode.Open);
                            clipData                            = (byte[])bf.Deserialize(fClip);

                            fClip.Close();
                        }
                        catch(Exception ex)
                        {

                        }
                    }
                }

                // Passes the stored name, so a saved non-empty name is kept, in upper case,
                // instead of a generated one.
                AddFavorite(data.VoxxId, data.UserId, data.Name,ref clipData, data.GetNewsestVoxxFromUserEnabled,data.RevoxxEnabled,false);
            }
            }
            catch(Exception ex)
            {
                Debug.LogError(ex.Message);
            }
            finally
            {
			file.Close();
            }
		}
        IsLoading = false;
	}

    void Update()
    {
        // Checked every frame, so the favorites button is disabled exactly while the app's audio
        // plays.
        if(Singleton<TheSoundApp>.Instance.audio.isPlaying)
        {
            _favoritesButtonBtn.isEnabled = false;
        }
        else
        {
            _favoritesButtonBtn.isEnabled = true;
        }

        _timeSinceLastReevaluation  += Time.deltaTime;

        // The checks run in order: timeout first, then error, then completion, so a request past
        // Settings.NetworkTimeout is dropped even if it has finished. Each branch disposes the
        // request, clears the field and resets the timer, so a new request starts from zero.
        if(_wwwEvaluate != null)
        {
            _networkTimer               += Time.deltaTime;

            if(_networkTimer > Settings.NetworkTimeout)
            {
                _wwwEvaluate.Dispose();
                _wwwEvaluate                = null;
                _networkTimer               = 0.0f;
            }
            else if(_wwwEvaluate.error != null)
            {
                Debug.Log(_wwwEvaluate.error);
                _wwwEvaluate.Dispose();
                _wwwEvaluate                = null;
                _networkTimer               = 0.0f;
            }
            else if(_wwwEvaluate.isDone)
            {
                Debug.Log(_wwwEvaluate.text);
                // A reply that fails to parse is logged and dropped; the favorites keep their old
                // flags.
                try
                {
                    GetNewestVoxxEnabledAndReVoxxEnabled(_wwwEvaluate);

                    _wwwEvaluate.Dispose();
                    _wwwEvaluate                = null;
                }
                catch(Exception e)
                {
                    if(_wwwEvaluate != null)
                    {
                        _wwwEvaluate.Dispose();
                        _wwwEvaluate                = null;
                    }
                    Debug.LogWarning("Error Getting NewestVoxx & ReVoxxEnabled states");
                    Debug.LogWarning(e.Message);
                }
                _networkTimer               = 0.0f;
            }


        }
    }

    /// <summary>
    /// Creates one grid cell and appends it to the list; returns the new object, or null when a
    /// prefab is missing or, outside loading, the limit is reached. With Settings.MaxFavorites of
    /// 10: adding with 9 present shows the almost-reached popup and still adds, with 10 present it
    /// shows the limit popup and adds nothing.
    /// </summary>
    public GameObject AddFavorite(string voxxId,string userId,string name,ref byte[] clipData,bool getNewestVoxxFromUserEnabled, bool revoxxEnabled,bool showFavoritesWindow)
    {
        if (_favoritePrefab == null || _favoritePrefabDummy == null)
        {
            Debug.LogError("[FavoritesManager]: _favoritePrefab || _favoritePrefabDummy is null!!!!!!!!!!!!");
            return null;
        }

        if (!IsLoading) //Don't show popups when loading content
        {
            // Quit if limit has been reached
            if (_favorites.Count >= Settings.MaxFavorites)
            {
                TextInfo pInfo = new TextInfo();
                pInfo.Position = Settings.MessagePosition;
                pInfo.Text = Data.GetFavoritesLimitReachedMessage();

                PopupManager.Instance.ShowPopup("LimitsReached", pInfo, null, 0.0f,0.0f);

                return null;
            }

            //Show warning that you're close to the cap
            if (_favorites.Count == (Settings.MaxFavorites - 1))
            {
                TextInfo pInfo = new TextInfo();
                pInfo.Position = Settings.MessagePosition;
                pInfo.Text = Data.GetFavoritesLimitAlmostReachedMessage();

                PopupManager.Instance.ShowPopup("LimitisAlmostReached", pInfo, null, 0.0f,0.0f);
            }
        }

        GameObject newFavorite = null;

        // The first cell of an empty list uses the dummy prefab; every later one uses the normal
        // prefab.
        if (_favorites.Count == 0)
        {
            //Empty spot, use dummy
            newFavorite = (GameObject)Instantiate(_favoritePrefabDummy);
        }
        else
        {
            newFavorite = (GameObject)Instantiate(_favoritePrefab);
        }

        newFavorite.transform.position          = Vector3.zero;
        newFavorite.transform.rotation          = Quaternion.identity;
        // Parented after its world position is zeroed, then its scale is reset to one so the cell
        // takes the grid's scale.
        newFavorite.transform.parent            = _gridGO.transform;
        newFavorite.transform.localScale        = Vector3.one;


        Favorite favorite = newFavorite.GetComponent<Favorite>();
        favorite.VoxxData.UserId                = userId;
        favorite.VoxxData.VoxxId                = voxxId;
        favorite.ReVoxxEnabled                  = revoxxEnabled;
        favorite.GetNewestVoxxFromUserEnabled   = getNewestVoxxFromUserEnabled;
        // Empty names become VOXX plus a two-digit position: with 3 favorites the new one is
        // VOXX04, with 9 it is VOXX10, and from 99 on the number simply grows.
        if (string.IsNullOrEmpty(name))
        {
            int nr = _favorites.Count;
            nr++;
            favorite.VoxxData.Name = "VOXX" + (nr < 10 ? "0" : string.Empty) + nr;
        }
        else
        {
            favorite.VoxxData.Name = name.ToUpper();
        }

        newFavorite.name                        = favorite.VoxxData.Name;

        // Only the device's own recordings keep a local clip. While loading with bytes, the clip
        // is rebuilt from the ADPCM data Load read; otherwise the app's cached clip bytes are
        // written to the .vx file and the clip currently on the app's audio source is attached.
        if (userId == SystemInfo.deviceUniqueIdentifier)
        {
            if (IsLoading && clipData != null)
            {
                favorite.VoxxData.clip              = Singleton<TheSoundApp>.Instance.aw.CreateAudioClipFromADPCMData(clipData,0);
            }
            else if (Singleton<TheSoundApp>.Instance.CachedClipData != null)
            {
                // A failure while writing the file leaves the favorite without a clip, and it is
                // still added.
                try
                {
                    BinaryFormatter bf                  = new BinaryFormatter();
                    string fileName                     = Application.persistentDataPath + "/" + voxxId + ".vx";
                    FileStream fileClip                 = File.Create(fileName);
                    bf.Serialize(fileClip, Singleton<TheSoundApp>.Instance.CachedClipData);
                    fileClip.Close();
                    favorite.VoxxData.clip              = Singleton<TheSoundApp>.Instance.audio.clip;
                }
                catch (Exception e)
                {
                }
            }
        }
        
        TweenPosition tween                                 = newFavorite.GetComponent<TweenPosition>();
        if(tween == null)
        {
            tween                                           = newFavorite.AddComponent<TweenPosition>();
        }

        // Disable UITweener (we're going to tween the position by hand)
        tween.enabled                                       = false;

        //Initialize Play Button
        Transform playBtn       = newFavorite.transform.FindChild("PlayButton");
        if(playBtn != null)
        {
            UIButton uiBtn      = playBtn.FindChild("Button").GetComponent<UIButton>();
            if(uiBtn != null)
            {
                // The first parameter is bound to this favorite, so the handler receives the cell
                // the button belongs to; every button below uses the same binding.
                EventDelegate ev                    = new EventDelegate(Singleton<FavoritesManager>.Instance, "OnPlayButtonClicked");
                ev.parameters[0].obj			    = favorite;
                ev.parameters[0].field			    = "this";
                uiBtn.onClick.Add(ev);
            }
        }

        //Initialize Delete Button
        Transform deleteBtn     = newFavorite.transform.FindChild("DeleteButton");
        if(deleteBtn != null)
        {
            UIButton uiBtn      = deleteBtn.FindChild("Button").GetComponent<UIButton>();
            if(uiBtn != null)
            {
                EventDelegate ev                    = new EventDelegate(Singleton<FavoritesManager>.Instance, "OnDeleteButtonClicked");
                ev.parameters[0].obj			    = favorite;
                ev.parameters[0].field			    = "this";
                uiBtn.onClick.Add(ev);
            }
        }

        //Initialize Voxx Name
        Transform voxxName      = newFavorite.transform.FindChild("VoxxName");
        if(voxxName != null)
        {
            UILabel label       = voxxName.GetComponent<UILabel>();
            if(label != null)
            {
                label.text          = favorite.VoxxData.Name;
            }

            UIInput textInput   = voxxName.gameObject.GetComponent<UIInput>();
            if(textInput != null)
            {
                textInput.value     = label.text;

                // The second parameter reads textInput.value when submit fires, so
                // OnVoxxNameSubmitted gets the text the user typed.
                EventDelegate ev                    = new EventDelegate(Singleton<FavoritesManager>.Instance, "OnVoxxNameSubmitted");
                ev.parameters[0].obj			    = favorite;
                ev.parameters[0].field			    = "this";
                ev.parameters[1].obj                = textInput;
                ev.parameters[1].field              = "value";
                textInput.onSubmit.Add(ev);
            }
        }

        //Initialize Get Newest Button
        Transform getNewestBtn  = newFavorite.transform.FindChild("NewestVoxxButton");
        if(getNewestBtn != null)
        {
            UIButton uiBtn      = getNewestBtn.gameObject.GetComponent<UIButton>();
            if(uiBtn != null)
            {
                EventDelegate ev                    = new EventDelegate(Singleton<FavoritesManager>.Instance, "OnNewestVoxxClicked");
                ev.parameters[0].obj			    = favorite;
                ev.parameters[0].field			    = "this";
                uiBtn.onClick.Add(ev);
            }
        }

        //Initialize Get Random Remix
        Transform getRandomReplyBtn = newFavorite.transform.FindChild("GetRandomReplyButton");
        if(getRandomReplyBtn != null)
        {
            UIButton uiBtn      = getRandomReplyBtn.gameObject.GetComponent<UIButton>();
            if(uiBtn != null)
            {
                EventDelegate ev                    = new EventDelegate(Singleton<FavoritesManager>.Instance, "OnGetRandomReplyClicked");
                ev.parameters[0].obj			    = favorite;
                ev.parameters[0].field			    = "this";
                uiBtn.onClick.Add(ev);
            }
        }

        //Initialize Reply
        Transform replyBtn      = newFavorite.transform.FindChild("ReplyButton");
        if(replyBtn != null)
        {
            // Own favorites hide the reply button; OnReplyButtonClicked also refuses them.
            if(userId == SystemInfo.deviceUniqueIdentifier)
            {
                //Disable Repy Button
                replyBtn.gameObject.SetActive(false);
            }
            else
            {
                UIButton uiBtn      = replyBtn.FindChild("Button").GetComponent<UIButton>();
                if(uiBtn != null)
                {
                    EventDelegate ev                    = new EventDelegate(Singleton<FavoritesManager>.Instance, "OnReplyButtonClicked");
                    ev.parameters[0].obj			    = favorite;
                    ev.parameters[0].field			    = "this";
                    uiBtn.onClick.Add(ev);
                }
            }
        }

        //RemoveCellBtn
        Transform removeCellBtn = newFavorite.transform.FindChild("RemoveCellBtn");
        if(removeCellBtn != null)
        {
            UIButton uiBtn      = removeCellBtn.gameObject.GetComponent<UIButton>();
            if(uiBtn != null)
            {
                EventDelegate ev                    = new EventDelegate(Singleton<FavoritesManager>.Instance, "OnRemoveCellButtonClicked");
                ev.parameters[0].obj			    = favorite;
                ev.parameters[0].field			    = "this";
                uiBtn.onClick.Add(ev);
            }
        }

        //Hide The X
        favorite.HideRemoveCellBtn();

        // favorite.Background must carry a UITexture; anchoring its left and right edges to the UI
        // camera at 0 and 1 stretches it across the screen width before its height is read below.
        UITexture background                                = favorite.Background.GetComponent<UITexture>();

        //SetLeftAndRightAnchors to target the new camera
        background.leftAnchor.target                        = UICamera.mainCamera.transform;
        background.leftAnchor.relative                      = 0.0f;

        background.rightAnchor.target                       = UICamera.mainCamera.transform;
        background.rightAnchor.relative                     = 1.0f;
        background.UpdateAnchors();

        //Resize the grid to the height of the largest cell we add, minimum the current cellsize
        _gridBehaviour.cellHeight                           = _cachedGridCellHeightNGUISpace = Mathf.Max(background.height,_cachedGridCellHeightNGUISpace);
        _cachedGridCellHeightWorldSpace                     = (_cachedGridCellHeightNGUISpace * 2f) / _uiRoot.activeHeight;

        //Apply correct background
        background.mainTexture                              = Singleton<ThemeOption>.Instance.FavoriteBackgroundMaterial.mainTexture;

        // Appended last, which is the entry a two-byte reevaluation reply is applied to.
        _favorites.Add(favorite);
        _favoritesAmount.text                               = "(" + _favorites.Count + "/" + Settings.MaxFavorites + ")";

        // The help sprites sit on the first cell and are shown only while there is exactly one
        // favorite.
        if (_favorites.Count == 1)
        {
            ShowFavoriteRuntimeHelp(true);
        }
        else
        {
            ShowFavoriteRuntimeHelp(false);
        }

        
        if (_gridBehaviour)
        {
            _gridBehaviour.Reposition();
        }

        return newFavorite;

    }

    /// <summary>
    /// Started from OnShowGridFinished; the 0.3 second wait lets the grid finish moving before the
    /// scroll view is reset.
    /// </summary>
    IEnumerator ResetScrollView()
    {
        yield return new WaitForSeconds(0.3f);

        _favoritesScrollView.ResetPosition();
        
    }

    /// <summary>
    /// Yes callback of the delete popup: closes the popup and deletes the cell stored by
    /// OnDeleteButtonClicked.
    /// </summary>
    public void RequestDeleteFromPopup()
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap,0.0f);

        PopupManager.Instance.HideTopPopup();

        if (_markedForDelete != (null))
        {
            RequestDeleteFavorite(_markedForDelete);
        }
    }

    /// <summary>
    /// After the delete the camera is brought down; if the screen is open, an empty list shows the
    /// no-favorites help and a single remaining cell shows the first-cell help.
    /// </summary>
    public void RequestDeleteFavorite(Favorite favorite)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Paper,0.0f);
        
        DeleteFavorite(favorite);
		
		MoveScreenDown();

        if(_panelsAreVisible)
        {
            if (_favorites.Count == 0)
            {
                ShowHelpScreenNoFavorites(true);

            }
            else
            {
                if (_favorites.Count == 1)
                {
                    ShowFavoriteRuntimeHelp(true);
                }
            }
        }
    }

    /// <summary>
    /// Removes by reference, so only the exact cell passed in is dropped; the label is rewritten,
    /// the object destroyed, the grid re-laid out a moment later and the clip file, if any,
    /// deleted.
    /// </summary>
    private void DeleteFavorite(Favorite favorite)
    {
        //Find Sound and wipe them
        
        String fileName                         = Application.persistentDataPath + "/" + favorite.VoxxData.VoxxId + ".vx";
        



        int index = _favorites.FindIndex((Favorite f) => f == favorite);

        _favorites.RemoveAt(index);
        _favoritesAmount.text                   = "(" + _favorites.Count + "/" + Settings.MaxFavorites + ")";
        UnityEngine.Object.Destroy(favorite.gameObject);
		
		// Unity destroys objects at the end of the frame, so the grid is repositioned after a
		// short wait, once the removed cell is gone.
		StartCoroutine(RepositionGrid());
		
		if(File.Exists(fileName))
		{
			File.Delete(fileName);
		}
    }

    /// <summary>
    /// Waits 0.05 seconds before Reposition so a pending destroy has completed.
    /// </summary>
    public IEnumerator RepositionGrid()
    {
        yield return new WaitForSeconds(0.05f);
        
        if (_gridBehaviour)
        {
            _gridBehaviour.Reposition();
        }
    }

    //Can only be clicked if the panels are not visible
    public void OnShowFavoritesClicked()
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0.0f);

        

        if(_panelsAreAnimating || _panelsAreVisible) //It's not allowed to tap again, while animating, or when panels are visible
            return;

        // Opening is refused until the app reports it is initialized; a sync-failed message is
        // shown instead.
        if (!Singleton<TheSoundApp>.Instance.IsAppInitialized)
        {
            Singleton<TheSoundApp>.Instance.MessageSyncingFailed();
            return;
        }

        _favoritesScreenRoot.SetActive(true);
        // Puts any previously picked cell back into the grid and lowers the camera before the
        // screen animates in.
        ResetLastActiveFavorite();

        ShowFavoritesUI();

        // Only the very first opening requests a scroll view reset; OnShowGridFinished performs
        // it.
        if (!Settings.OpenedFavoriteScreen)
        {
            RequestResetScrollView();
            Settings.OpenedFavoriteScreen       = true;
        }

        // Reevaluates only when more than 30 seconds have passed since the last full request.
        if(_timeSinceLastReevaluation > _threshold)
        {
            ReevaluateFavorites();
        }
    }

    /// <summary>
    /// Reparents the last picked cell to the grid, repositions the grid and calls the cell's Reset;
    /// the camera is lowered in either case.
    /// </summary>
    public void ResetLastActiveFavorite()
    {
        if (_lastActiveFavorite != null)
        {
            _lastActiveFavorite.transform.parent = _gridGO.transform;
            _gridBehaviour.Reposition();

            TweenPosition backToPlaceTween = _lastActiveFavorite.gameObject.GetComponent<TweenPosition>();
            if (backToPlaceTween != null)
            {

            }

            _lastActiveFavorite.Reset();
        }

        MoveScreenDown();
    }

	/// <summary>
	/// Activates the screen and every cell, hides each cell's remove button, and starts the panel
	/// and grid animations; it does nothing while panels are visible or moving.
	/// </summary>
	public void ShowFavoritesUI()
	{
        if (_panelsAreVisible || _panelsAreAnimating)
            return;

        _favoritesScreenRoot.SetActive(true);
	
        _favoritesAmount.text   = "(" + _favorites.Count + "/" + Settings.MaxFavorites + ")";

        ShowFavoriteRuntimeHelp(_favorites.Count == 1);
        
        ShowPanels();

        ShowHelpScreenNoFavorites(_favorites.Count == 0);

        ShowGridAnimated();

        foreach (Favorite fav in _favorites)
        {
            fav.gameObject.SetActive(true);
            fav.HideRemoveCellBtn();
        }

    }

    public void ShowGridAnimated()
    {
        print("SHOW GRID ANIMATED");

        SlideGridIn();
    }

    /// <summary>
    /// Waits 0.7 seconds and then activates every cell in the list.
    /// </summary>
    public IEnumerator ShowFavoriteCellsAfter07SecondsHack()
    {
        yield return new WaitForSeconds(0.7f);
        foreach (Favorite fav in _favorites)
        {
            fav.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The grid starts above its rest position by twice the grid height plus three cells and slides
    /// to zero. Example: cell height 180 and 4 favorites give 2 * 720 + 540 = 1980. It waits 0.4
    /// seconds and then moves for 0.4 seconds.
    /// </summary>
    public void SlideGridIn()
    {
        TweenPosition tweenPos          = _gridGO.GetComponent<TweenPosition>();
        if (tweenPos == null)
        {
            tweenPos                    = _gridGO.AddComponent<TweenPosition>();
        }

        float cellCount                 = _favorites.Count;
        float gridHeight                = _gridBehaviour.cellHeight * cellCount;
        float additionalHeight          = (3) * _gridBehaviour.cellHeight;
        tweenPos.from                   = new Vector3(0,2f*gridHeight + additionalHeight,0);
        tweenPos.to                     = Vector3.zero;

        tweenPos.duration               = 0.4f;
        tweenPos.delay                  = 0.4f;

        tweenPos.PlayForward();

        // One-shot, so repeated openings do not stack the callback.
        EventDelegate del               = new EventDelegate(this,"OnShowGridFinished");
        del.oneShot                     = true;
        tweenPos.AddOnFinished(del);

    }

    /// <summary>
    /// Runs when the slide-in tween ends and performs, once, the scroll view reset requested by
    /// RequestResetScrollView.
    /// </summary>
    public void OnShowGridFinished()
    {
        _gridGO.SetActive(true);
        if (_scrollViewNeedsReset)
        {
            StartCoroutine(ResetScrollView());
            _scrollViewNeedsReset           = false;
        }
    }

    /// <summary>
    /// Uses the same from/to values as SlideGridIn, played backwards, so the grid leaves
    /// along the path it came in on. The count is read now, so deletions change the path.
    /// </summary>
    public void HideGridAnimated()
    {
        print("HIDE GRID ANIMATED");

        TweenPosition tweenPos          = _gridGO.GetComponent<TweenPosition>();
        if (tweenPos == null)
        {
            tweenPos                    = _gridGO.AddComponent<TweenPosition>();
        }

        float cellCount                 = _favorites.Count;
        float gridHeight                = _gridBehaviour.cellHeight * cellCount;
        float additionalHeight          = (3) * _gridBehaviour.cellHeight;
        tweenPos.from                   = new Vector3(0,2f*gridHeight + additionalHeight,0);
        tweenPos.to                     = Vector3.zero;

        tweenPos.duration               = 0.4f;
        // No delay, and no finished callback is added here, so the grid object stays active after
        // it leaves.
        tweenPos.delay                  = 0.0f;

        tweenPos.PlayReverse();


    }

    public void OnQuitFavoritesClicked()
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0.0f);
        // Ignored while panels animate or are already hidden.
        if (_panelsAreAnimating || !_panelsAreVisible)
            return;

        HideFavoritesUI();
    }

    /// <summary>
    /// Hides the panels with the screen root set to deactivate when the bottom panel tween ends,
    /// and slides the grid out at the same time.
    /// </summary>
    public void HideFavoritesUI()
    {
        _noFavoritesHelpScreen.SetActive(false);

        HidePanels(true);
        HideGridAnimated();


    }
    
    /// <summary>
    /// Lifts the chosen cell out of the grid: the panels hide without deactivating the screen root,
    /// the cell tweens in world space toward the bottom of the view, then its remove button shows.
    /// Example: cell height 180 and activeHeight 1536 give a target y of -1 + 0.117 = -0.883.
    /// </summary>
    public void OnPickedFavoriteFromFavoriteList(Favorite favorite)
    {
        ShowFavoriteRuntimeHelp(false);

        favorite.DisableScrolling();
        HidePanels(false);

        //Switch Parent of  favorite selected
        TweenPosition tween = favorite.gameObject.GetComponent<TweenPosition>();
        if (tween == null)
        {
            tween = favorite.gameObject.AddComponent<TweenPosition>();
        }

        Vector3 curPos = favorite.gameObject.transform.position;
        tween.from = new Vector3(curPos.x, favorite.transform.position.y, curPos.z);

        tween.worldSpace = true;
        float worldSpaceCellHeight = (_gridBehaviour.cellHeight / _uiRoot.activeHeight);
        tween.to = new Vector3(curPos.x, -1f + worldSpaceCellHeight, curPos.z);
        tween.duration = 0.2f;
        tween.tweenFactor = 0.0f;
        tween.PlayForward();

        EventDelegate del = new EventDelegate(favorite, "ShowRemoveCellBtn");
        del.oneShot = true;
        tween.AddOnFinished(del);


        // Reparented to the screen root after the tween is set up, so the grid sliding out does
        // not carry the cell along; the tween works in world space, so the parent change does not
        // shift its path.
        favorite.transform.parent                   = _favoritesScreenRoot.transform;

        HideGridAnimated();

        // Raises the camera; _lastActiveFavorite is set last so ResetLastActiveFavorite can put
        // this cell back.
        MoveScreenUp();

        _lastActiveFavorite                         = favorite;
    }

    /// <summary>
    /// Tweens every other cell up by 2000 local units over 0.3 seconds; the coroutine starts all
    /// the tweens and then yields once.
    /// </summary>
    private IEnumerator MoveFavoritesOutOfScreenExceptFor(GameObject favoriteGO)
    {
        for (int i = 0, length = _favorites.Count; i < length; i++)
        {
            GameObject fav = _favorites[i].gameObject;
            if (fav != favoriteGO)
            {
                TweenPosition tween = fav.GetComponent<TweenPosition>();
                if (tween == null)
                {
                    tween = fav.AddComponent<TweenPosition>();
                }
                Vector3 currentPos = fav.transform.position;
                tween.from = currentPos;
                tween.worldSpace = false;
                tween.to = new Vector3(currentPos.x, currentPos.y + 2000, currentPos.z);
                tween.duration = 0.3f;
                tween.tweenFactor = 0.0f;
                tween.PlayForward();
            }
        }

        yield return null;
    }

    public void OnMoveFavoriteOutOfScreenFinished(GameObject favoriteGO, UITweener tween)
    {
        favoriteGO.SetActive(false);
    }

    public void OnFavoriteNameChanged(GameObject favoriteGO)
    {
        Debug.Log(favoriteGO.name + "changed its name!");
    }

    //Connected Buttons
    public void OnPlayButtonClicked(Favorite favorite)
    {
        Debug.Log("Play voxx requested with voxxid: " + favorite.VoxxData.VoxxId);

        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Key, 0.0f);

        // Plays only when connected. A favorite with no local clip is fetched with GetFavorite;
        // one with a clip is played with PlayYourself. Either way, if the list is showing, the
        // cell is picked out of it.
        if (favorite != null && favorite.VoxxData != null && Singleton<ConnectionRate>.Instance.IsConnected())
        {
            if (favorite.VoxxData.clip == null)
            {
                Singleton<TheSoundApp>.Instance.RequestPlayVoxx(TheSoundApp.PlayType.GetFavorite, favorite.VoxxData);
            }
            else
            {
                Singleton<TheSoundApp>.Instance.RequestPlayVoxx(TheSoundApp.PlayType.PlayYourself, favorite.VoxxData);
            }
        }
       

        if (Singleton<FavoritesManager>.Instance.FavoritesPanelsVisible)
        {
            Singleton<FavoritesManager>.Instance.OnPickedFavoriteFromFavoriteList(favorite);
        }
    }

    /// <summary>
    /// Stores the favorite before showing the confirm popup, whose callbacks take no argument; Yes
    /// leads to RequestDeleteFromPopup and No to OnCancelDelete.
    /// </summary>
    public void OnDeleteButtonClicked(Favorite favorite)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0.0f);
        _markedForDelete                = favorite;

        //Create Buttons
        ButtonInfo yBtn                 = new ButtonInfo();
        yBtn.Text                       = Data.GetYesButton();
        yBtn.Name                       = "YesBtn";

        ButtonInfo nBtn                 = new ButtonInfo();
        nBtn.Text                       = Data.GetNoButton();
        nBtn.Name                       = "NoBtn";

        ButtonInfo[] buttons            = new ButtonInfo[] { yBtn, nBtn };

        //Construct popup
        TextInfo pInfo                  = new TextInfo();
        pInfo.Position                  = Settings.MessagePosition;
        pInfo.Text                      = Data.GetDeleteWarning();
        yBtn.Callback                   = RequestDeleteFromPopup;
        nBtn.Callback                   = OnCancelDelete;

        PopupManager.Instance.ShowPopup("DeletePopup",pInfo, buttons,0.0f,0.0f);



    }

    public void OnCancelDelete()
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0.0f);
        _markedForDelete                = null;
        PopupManager.Instance.HideTopPopup();
    }

    public void OnVoxxNameSubmitted(Favorite favorite,string newName)
    {
        // A non-empty name is stored as typed, without the upper-casing AddFavorite applies; an
        // empty one restores the label and the input field from the stored name.
        if(!String.IsNullOrEmpty(newName))
        {
            favorite.VoxxData.Name  = newName;
        }
        else
        {
            Transform voxxName              = favorite.transform.FindChild("VoxxName");
            if(voxxName != null)
            {
                UILabel label                   = voxxName.GetComponent<UILabel>();
                if(label != null)
                {
                    label.text  = favorite.VoxxData.Name;
                }
                
                UIInput textInput               = voxxName.gameObject.GetComponent<UIInput>();
                if(textInput != null)
                {
                    textInput.value     = label.text;
                }

            }
            
        }
        
    }

    public void OnNewestVoxxClicked(Favorite favorite)
    {
        Debug.Log("Newest requested from user: " + favorite.VoxxData.UserId);
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0.0f);
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Key, 0.0f);

        // The newest-voxx flag is cleared only when TheSoundApp accepts the request; a later
        // reevaluation can set it again.
        bool success                        = Singleton<TheSoundApp>.Instance.RequestPlayVoxx(TheSoundApp.PlayType.GetNewestFromUser,favorite.VoxxData);
        if(success)
        {
            //Disable button by setting the bool to false, update occurs in Update
            favorite.GetNewestVoxxFromUserEnabled  = false;
        }

        if (Singleton<FavoritesManager>.Instance.FavoritesPanelsVisible)
        {
            Singleton<FavoritesManager>.Instance.OnPickedFavoriteFromFavoriteList(favorite);
        }
    }

    public void OnGetRandomReplyClicked(Favorite favorite)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap, 0.0f);
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Key, 0.0f);

            // The revoxx flag is cleared only when the random-reply request is accepted.
            bool success                        = Singleton<TheSoundApp>.Instance.RequestPlayVoxx(TheSoundApp.PlayType.GetRandomReply,favorite.VoxxData);
            if(success)
            {
                //Disable button by setting the bool to false, update occurs in Update
                favorite.ReVoxxEnabled  = false;
            }

        if (Singleton<FavoritesManager>.Instance.FavoritesPanelsVisible)
        {
            Singleton<FavoritesManager>.Instance.OnPickedFavoriteFromFavoriteList(favorite);
        }
    }

    public void OnReplyButtonClicked(Favorite favorite)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Key, 0.0f);
        //Check if favorite is mine
        if(favorite.VoxxData.UserId == SystemInfo.deviceUniqueIdentifier)
        {
            string msg                                                  = "Talking to ourselves are we? \nReplies on yourself are not allowed";
            msg                                                         = msg.ToUpper();
            PopupManager.Instance.ShowPopup("NoRepliesOnYourself",msg,0.0f,0.0f);
            return;
        }
       
       //Apply Logic for modal replies
        switch(Settings.AppState)
        {
            // An active recording is stopped and the state moved to preparing a reply; a reply
            // recording is only stopped; any other state moves straight to preparing a reply.
            case TheSoundAppState.Recording:
            {
                Singleton<TheSoundApp>.Instance.StopRecordingState();
                Settings.AppState                                           = TheSoundAppState.PrepareRecordingReply;
                break;
            }
            case TheSoundAppState.RecordingReply:
            {
                Singleton<TheSoundApp>.Instance.StopRecordingState();
                break;
            }
            default:
            {
                Settings.AppState                                           = TheSoundAppState.PrepareRecordingReply;
                break;
            }

        }

        // The target ids are stored on TheSoundApp for the reply that follows.
        Singleton<TheSoundApp>.Instance.CurrentClipVoxxId                   = favorite.VoxxData.VoxxId;
        Singleton<TheSoundApp>.Instance.CurrentClipUserId                   = favorite.VoxxData.UserId;



        if (Singleton<FavoritesManager>.Instance.FavoritesPanelsVisible)
        {
            Singleton<FavoritesManager>.Instance.OnPickedFavoriteFromFavoriteList(favorite);
        }
    }

    /// <summary>
    /// Closes a picked cell: resets it, returns it to the grid, lowers the camera and deactivates
    /// the whole screen at once, without the panel animations.
    /// </summary>
    public void OnRemoveCellButtonClicked(Favorite favorite)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Key, 0.0f);
        
        //Move back and reset
        favorite.Reset();
        favorite.transform.parent = _gridGO.transform;
        _gridBehaviour.Reposition();
       

        //Make UI initial State again
        MoveScreenDown();
        _favoritesScreenRoot.SetActive(false);
    }

    /// <summary>
    /// Plays the shared camera tween from y 0 to five world cell heights below plus 0.75, keeping z
    /// at -8. Example: a world cell height of 0.25 gives y = -1.25 + 0.75 = -0.5.
    /// </summary>
    private void MoveScreenUp()
    {
        if (_screenIsDown)
        {
            TweenPosition tween = Camera.main.GetComponent<TweenPosition>();
            tween.from = new Vector3(0, 0, -8);
            tween.to = new Vector3(0, (-_cachedGridCellHeightWorldSpace * 5) + 0.75f, -8);
            tween.ResetToBeginning();
            tween.PlayForward();

            _title.SetActive(false);
        }
    }

    /// <summary>
    /// The reverse of MoveScreenUp, starting from the same computed y; it shows the title again.
    /// </summary>
    private void MoveScreenDown()
    {
        if (!_screenIsDown)
        {
            TweenPosition tween = Camera.main.GetComponent<TweenPosition>();
            tween.from = new Vector3(0, (-_cachedGridCellHeightWorldSpace * 5) + 0.75f, -8);
            tween.to = new Vector3(0, 0, -8);
            tween.ResetToBeginning();
            tween.PlayForward();

            _title.SetActive(true);
        }
    }

    /// <summary>
    /// Called after every camera tween whatever its direction, so it toggles rather than sets.
    /// </summary>
    public void OnCameraMoveFinished()
    {
        _screenIsDown       = !_screenIsDown;
    }

    /// <summary>
    /// Returns the last picked cell, which stays set after it has been put back.
    /// </summary>
    public Favorite GetActiveFavorite()
    {
        return _lastActiveFavorite;
    }

    /// <summary>
    /// The reply holds two ASCII characters per favorite in list order, newest-voxx flag then
    /// revoxx flag, where '1' means enabled and anything else disabled. Example with two favorites
    /// and reply 1001: the first gets newest on and revoxx off, the second newest off and revoxx
    /// on. A length matching neither two nor twice the count is logged and ignored.
    /// </summary>
    private void GetNewestVoxxEnabledAndReVoxxEnabled(WWW wwwEvaluate)
    {
            byte[] data                                                 = wwwEvaluate.bytes;
            bool populationOfOne                                        = (wwwEvaluate.bytes.Length == 2);

            if(!populationOfOne && wwwEvaluate.bytes.Length != (2 * _favorites.Count))
            {
                Debug.LogError("[GetNewestVoxxEnabledAndReVoxxEnabled] Byte array from server does not comply to nr of favorites. Maybe a favorite was deleted by the user in between the POST and the answer from server");
                return;
            }

            int favCount                                                = _favorites.Count;

            // A two-byte reply goes to the last favorite, and its newest-voxx flag is copied to
            // every favorite with the same user id; revoxx is set on that last one only. With
            // exactly one favorite this path is taken instead of the loop.
            if(populationOfOne && favCount > 0)
            {
                //There is only 2 bytes from server which means we only need 2 values.
                Favorite favorite                                       = _favorites[favCount -1];

                bool newestVoxxEnabled                                  = data[0] == '1'; 
                favorite.GetNewestVoxxFromUserEnabled                   = newestVoxxEnabled;

                bool revoxxEnabled                                      = data[1] == '1'; 
                favorite.ReVoxxEnabled                                  = revoxxEnabled;

                //Apply to all other at index
                //Find them
                string userId                                           = favorite.VoxxData.UserId;

                foreach (var mFavorite in _favorites)
                {
                    if(mFavorite.VoxxData.UserId == userId)
                    {
                        mFavorite.GetNewestVoxxFromUserEnabled          = newestVoxxEnabled;
                    }    
                }
            }
            //general case
            else
            {
                for(int i = 0; i < favCount; i++)
                {
                    _favorites[i].GetNewestVoxxFromUserEnabled          = (data[2*i] == '1'); 
                    _favorites[i].ReVoxxEnabled                         = (data[2*i + 1] == '1');
                }
            }
    }

    /// <summary>
    /// Sets the background texture of every cell; a null or destroyed texture changes nothing.
    /// </summary>
    public void RefreshVisualFavoriteCells(Texture texture)
    {
        foreach(var favorite in _favorites)
        {
            UITexture background = favorite.transform.FindChild("Background").GetComponent<UITexture>();

            if (texture)
            {
                background.mainTexture = texture;
            }
        }


    }

    /// <summary>
    /// Posts a single userId,voxxId; entry and replaces any request already being tracked. Update
    /// passes the reply to GetNewestVoxxEnabledAndReVoxxEnabled, where a two-byte reply is applied
    /// to the last favorite in the list. It does not reset the reevaluation timer.
    /// </summary>
    public void ReevaluateFavorite(Favorite favorite)
    {
        if (favorite == null)
        {
            return;
        }

        WWWForm form                                                = new WWWForm();
        TextWriter tw                                               = new StringWriter();
        
            tw.Write(favorite.VoxxData.UserId);
            tw.Write(',');
            tw.Write(favorite.VoxxData.VoxxId);
            tw.Write(';');
        String serializedString                                     = tw.ToString();

        byte[] array                                                = Encoding.ASCII.GetBytes(serializedString);
        form.AddField("action","reevaluate");
        form.AddBinaryData("file", array, "test.txt");

        string PostURL                                              = Settings.GetURLReevaluate();
        if (_wwwEvaluate != null)
        {
            _wwwEvaluate.Dispose();
        }
        _wwwEvaluate                                                = new WWW(PostURL,form);

    }

    /// <summary>
    /// Resets the timer even when the list is empty. The payload is ASCII text of userId,voxxId;
    /// pairs in list order, for example u1,v1;u2,v2; for two favorites, sent as a binary file field
    /// next to action=reevaluate, and the reply is read back in the same order.
    /// </summary>
    public void ReevaluateFavorites()
    {
        _timeSinceLastReevaluation           = 0.0f;

        if(_favorites.Count == 0)
        {
            return;
        }

        WWWForm form                                = new WWWForm();
        TextWriter tw                               = new StringWriter();
        foreach (var favorite in _favorites)
        {
            tw.Write(favorite.VoxxData.UserId);
            tw.Write(',');
            tw.Write(favorite.VoxxData.VoxxId);
            tw.Write(';');
        }
        String serializedString                     = tw.ToString();

        byte[] array                                = Encoding.ASCII.GetBytes(serializedString);
        form.AddField("action","reevaluate");
        form.AddBinaryData("file", array, "test.txt");

        string PostURL                          = Settings.GetURLReevaluate();

        // A request still in flight is disposed; Update then only tracks the newest request.
        if (_wwwEvaluate != null)
        {
            _wwwEvaluate.Dispose();
        }
        _wwwEvaluate                            = new WWW(PostURL, form);
    }

    /// <summary>
    /// Toggles the HelpScreenSprites child of the first cell only; with an empty list it does
    /// nothing.
    /// </summary>
    private void ShowFavoriteRuntimeHelp(bool show)
    {
        if(show)
        {
            if(_favorites.Count > 0)
            {
                Transform spriteHelpHolder              = _favorites[0].transform.FindChild("HelpScreenSprites");
                if (spriteHelpHolder != null)
                {
                    spriteHelpHolder.gameObject.SetActive(true);
                }
            }

           
        }
        else
        {
            if (_favorites.Count > 0)
            {
                Transform spriteHelpHolder = _favorites[0].transform.FindChild("HelpScreenSprites");
                if (spriteHelpHolder != null)
                {
                    spriteHelpHolder.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// The help screen and the favorites background are switched to opposite states.
    /// </summary>
    public void ShowHelpScreenNoFavorites(bool show)
    {
        if (show)
        {
            _noFavoritesHelpScreen.SetActive(true);
            _favoritesBG.SetActive(false);
        }
        else
        {
            _noFavoritesHelpScreen.SetActive(false);
            _favoritesBG.SetActive(true);
        }
    }

    /// <summary>
    /// Marks the panels visible at once and animating until the top tween, delayed 0.5 seconds,
    /// calls OnPanelShowDone; the bottom part starts after 0.3 seconds. Each tween is reset to its
    /// start before playing forward.
    /// </summary>
    public void ShowPanels()
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Slide, 0.0f);
        _panelsAreAnimating     = true;
        _panelsAreVisible       = true;
        _favoritesBG.SetActive(true);
        _panels.SetActive(true);

        //Top Part
        TweenPosition topTween          = _favoritesScreenTopPart.GetComponent<TweenPosition>();
        topTween.delay                  = 0.5f;
        topTween.ResetToOriginal();
        topTween.PlayForward();

        EventDelegate del               = new EventDelegate(this,"OnPanelShowDone");
        del.oneShot                     = true;
        topTween.AddOnFinished(del);

        //Bottom Part
        TweenPosition bottomTween       = _favoritesScreenBottomPart.GetComponent<TweenPosition>();
        bottomTween.delay               = 0.3f;
        bottomTween.ResetToOriginal();
        bottomTween.PlayForward();
    }

    /// <summary>
    /// Marks animating and plays both panel tweens backwards, the top after 0.1 seconds and the
    /// bottom after 0.2. The bottom tween's end calls OnPanelHideDone and, when asked,
    /// HideFavoriteScreenRoot, both one-shot; _panelsAreVisible stays true until then.
    /// </summary>
    public void HidePanels(bool hideFavoriteScreenRoot)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Slide, 0.0f);
        _panelsAreAnimating     = true;
        _favoritesBG.SetActive(false);

        //TOP PART
        TweenPosition topTween          = _favoritesScreenTopPart.GetComponent<TweenPosition>();
        topTween.delay                  = 0.1f;

        topTween.PlayReverse();

        //BUTTOM PART
        TweenPosition bottomTween       = _favoritesScreenBottomPart.GetComponent<TweenPosition>();
        bottomTween.delay               = 0.2f;

        bottomTween.PlayReverse();

        EventDelegate del               = new EventDelegate(this,"OnPanelHideDone");
        del.oneShot = true;
        bottomTween.AddOnFinished(del);

        if(hideFavoriteScreenRoot)
        {
            EventDelegate delHideFavScreen              = new EventDelegate(this,"HideFavoriteScreenRoot");
            delHideFavScreen.oneShot                    = true;
            bottomTween.AddOnFinished(delHideFavScreen);
            
        }







    }

    public void HideFavoriteScreenRoot()
    {
        _favoritesScreenRoot.SetActive(false);
    }

    public void OnPanelShowDone()
    {
        _panelsAreAnimating         = false;
        _panelsAreVisible           = true;
    }

    public void OnPanelHideDone()
    {
        _panelsAreAnimating         = false;
        _panelsAreVisible           = false;
    }

    public void RequestResetScrollView()
    {
        // Only sets a flag; the reset itself happens when the next slide-in ends.
        _scrollViewNeedsReset       = true;
    }
}
