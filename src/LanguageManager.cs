/*
 * Keeps two language buttons in step with Settings.Pool and lets the player switch between the
 * "NL" and "EN" pools. Start waits briefly, wires the buttons and lights the renderer of the
 * active pool. Update relights them whenever Settings.Pool changes from anywhere. The click
 * handlers only change and persist the pool, leaving the redraw to the next Update.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;

public class LanguageManager : MonoBehaviour
{
    public SimpleButton DutchButton;
    public SimpleButton EnglishButton;

    private Renderer _DutchRenderer;
    private Renderer _EnglishRenderer;
    private bool _IsInitialized;

    private string _CurrentPool = string.Empty;
    
	/// <summary>
	/// The 0.1 second wait comes before the renderers are looked up, so Update must leave them
	/// alone until _IsInitialized is set at the end.
	/// </summary>
	private IEnumerator Start()
	{
		yield return new WaitForSeconds(0.1f);

		DutchButton.OnMouseClicked += OnDutchClicked;
        EnglishButton.OnMouseClicked += OnEnglishClicked;

        _DutchRenderer = DutchButton.transform.FindChild("Button").GetComponent<Renderer>();
        _EnglishRenderer = EnglishButton.transform.FindChild("Button").GetComponent<Renderer>();

        _EnglishRenderer.enabled = false;
        _DutchRenderer.enabled = false;

        // Any pool other than "NL", including an empty one, lights the English button.
        if (Settings.Pool == "NL")
        {
            _EnglishRenderer.enabled = false;
            _DutchRenderer.enabled = true;
        }
        else
        {
            _EnglishRenderer.enabled = true;
            _DutchRenderer.enabled = false;
        }

        _CurrentPool = Settings.Pool;
        _IsInitialized = true;
	}
    
    void Update()
    {
        if (Settings.Pool != _CurrentPool && _IsInitialized)
        {
            if (Settings.Pool == "NL")
            {
                _EnglishRenderer.enabled = false;
                _DutchRenderer.enabled = true;
            }
            else
            {
                _EnglishRenderer.enabled = true;
                _DutchRenderer.enabled = false;
            }
            _CurrentPool = Settings.Pool;
        }
    }

    #region Events
    private void OnDutchClicked()
    {
        // Clicking the pool that is already active does nothing; otherwise the choice is saved
        // under "pool" and a warning popup follows when Settings.IsInNaturalPool reports false.
        if (Settings.Pool != "NL")
        {
            Settings.Pool = "NL";
            PlayerPrefs.SetString("pool", Settings.Pool);
            PlayerPrefs.Save();
            if (!Settings.IsInNaturalPool())
            {
                WarningPool();
            }
        }
    }

    private void OnEnglishClicked()
    {
        if (Settings.Pool != "EN")
        {
            Settings.Pool = "EN";
            PlayerPrefs.SetString("pool", Settings.Pool);
            PlayerPrefs.Save();
            if (!Settings.IsInNaturalPool())
            {
                WarningPool();
            }
        }
    }
    #endregion

    private void WarningPool()
    {
        Debug.LogWarning("Warning pool !");
        ShowPopup("Warning Pool_Popup", Data.GetPoolWarning().ToUpper());
    }

    private void ShowPopup(string pName, string pText)
    {
        // The text is placed at Settings.MessagePosition; WarningPool passes in the upper-cased
        // pool warning from Data.
        TextInfo pInfo = new TextInfo();
        pInfo.Position = Settings.MessagePosition;
        pInfo.Text = pText;
       // Shows the warning popup for 20 seconds with the default slide time.
       Singleton<PopupManager>.Instance.ShowPopup(pName, pInfo, null, 0f, 20f);
    }
}
