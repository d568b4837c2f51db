/*
 * Applies and saves the chosen background theme and lights the LED of the matching button among
 * five: four fixed themes and Random. The choice lives in Settings.MyThemeState and PlayerPrefs
 * "theme_state". SetBackgroundMaterial loads the theme's main and favorite textures and hands the
 * favorite one to FavoritesManager. Random resolves to one of the four fixed themes at startup and
 * when chosen, never repeating the previous pick saved in "random_theme". Start applies the
 * background before a half-second wait and wires the buttons and LEDs after it, so click handlers
 * never run before _LedMaterials is filled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Background theme picker. ThemeState values double as indexes into ThemeResourceNames and
/// _LedMaterials, with Random as the fifth entry at index 4.
/// </summary>
public class ThemeOption : Singleton<ThemeOption>
{
    public SimpleButton FineWoodBtn;
    public SimpleButton SubmarineBtn;
    public SimpleButton DivaBtn;
    public SimpleButton HackerBtn;
    public SimpleButton RandomBtn;

    public string[] ThemeResourceNames;
    public Texture[] LedTextures;

    public Renderer Background;
    public Material FavoriteBackgroundMaterial;
    public TextMesh Text;

    public float FadeSpeed = 2f;

    public float TimeBetweenThemes;

    /// <summary>
    /// Five slots in button order, one per ThemeState value, filled in Start from each button's
    /// "Led" child.
    /// </summary>
    private Material[] _LedMaterials = new Material[5];
    private bool _IsCurrentyEnabled;
    /// <summary>
    /// Set when a random theme is applied and cleared when a fixed theme is clicked.
    /// </summary>
    private bool _CanFade;
    private ThemeState _ThemeBeforeRandom;

    private IEnumerator Start()
    {
        // The background is applied before the wait so the saved theme shows at once; a saved
        // Random picks a fresh theme on each launch.
        if (PlayerPrefs.HasKey("theme_state"))
        {
            Settings.MyThemeState = (ThemeState)PlayerPrefs.GetInt("theme_state");
            int index = (int)Settings.MyThemeState;
            if (index != (int)ThemeState.Random)
            {
                SetBackgroundMaterial(index);
            }
            else
            {
                SetRandomTheme();
            }
        }
        else
        {
            // First run defaults to FineWood and saves it, so the LED block below also finds the
            // key and lights FineWood.
            SetBackgroundMaterial((int)ThemeState.FineWood);
            PlayerPrefs.SetInt("theme_state", (int)ThemeState.FineWood);
            PlayerPrefs.Save();
        }

        yield return new WaitForSeconds(0.5f);

        FineWoodBtn.OnMouseClicked += OnFineWoodClicked;
        SubmarineBtn.OnMouseClicked += OnSubmarineClicked;
        DivaBtn.OnMouseClicked += OnDivaClicked;
        HackerBtn.OnMouseClicked += OnHackerClicked;
        RandomBtn.OnMouseClicked += OnRandomClicked;

        _LedMaterials[0] = FineWoodBtn.transform.FindChild("Led").GetComponent<Renderer>().material;
        _LedMaterials[1] = SubmarineBtn.transform.FindChild("Led").GetComponent<Renderer>().material;
        _LedMaterials[2] = DivaBtn.transform.FindChild("Led").GetComponent<Renderer>().material;
        _LedMaterials[3] = HackerBtn.transform.FindChild("Led").GetComponent<Renderer>().material;
        _LedMaterials[4] = RandomBtn.transform.FindChild("Led").GetComponent<Renderer>().material;


        // The same saved state is read a second time only to light the matching LED, since
        // _LedMaterials is filled only after the wait.
        if (PlayerPrefs.HasKey("theme_state"))
        {
            Settings.MyThemeState = (ThemeState)PlayerPrefs.GetInt("theme_state");
            switch (Settings.MyThemeState)
            {
                case ThemeState.FineWood:
                    // LedTextures[1] is the lit LED and LedTextures[0] the unlit one; only the
                    // saved theme's LED is set here.
                    _LedMaterials[0].mainTexture = LedTextures[1];
                    break;
                case ThemeState.Submarine:
                    _LedMaterials[1].mainTexture = LedTextures[1];
                    break;
                case ThemeState.Diva:
                    _LedMaterials[2].mainTexture = LedTextures[1];
                    break;
                case ThemeState.Hacker:
                    _LedMaterials[3].mainTexture = LedTextures[1];
                    break;
                case ThemeState.Random:
                    _LedMaterials[4].mainTexture = LedTextures[1];
                    break;
            }
        }
    }

    private void Update()
    {
        // Reloads the label from Data once each time the panel becomes active in the hierarchy.
        if ((this.FineWoodBtn.gameObject.activeInHierarchy) && _IsCurrentyEnabled != (FineWoodBtn.gameObject.activeInHierarchy))
        {
            Text.text = Data.GetOptionsTheme();
			_IsCurrentyEnabled = true;
        }
        else if ((!this.FineWoodBtn.gameObject.activeInHierarchy) && _IsCurrentyEnabled != (FineWoodBtn.gameObject.activeInHierarchy))
        {
            _IsCurrentyEnabled = false;
        }
    }

    private void SetRandomTheme()
    {
        _CanFade = true;
        int oldIndex = 0;
        int myIndex = 0;

        // With no saved key, oldIndex stays 0, so the first random pick is never FineWood.
        if (PlayerPrefs.HasKey("random_theme"))
        {
            oldIndex = PlayerPrefs.GetInt("random_theme");
        }

        // Rerolls until the pick differs from the last saved one; for example, after 2 it yields
        // 0, 1 or 3.
        do
        {
            // Range(0, 4) on ints excludes 4, so only the four fixed themes can come out, never
            // Random's own index.
            myIndex = UnityEngine.Random.Range(0, 4);
        }
        while (oldIndex == myIndex);

        SetBackgroundMaterial(myIndex);

        PlayerPrefs.SetInt("random_theme", myIndex);
        PlayerPrefs.Save();
    }


    #region Events
    private void OnFineWoodClicked()
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap);

        // Clicking the active theme does nothing; otherwise all LEDs are reset before this
        // button's LED is lit, so only one stays on.
        if (Settings.MyThemeState != ThemeState.FineWood)
        {
            ResetLeds();
            _LedMaterials[0].mainTexture = LedTextures[1];
            SetBackgroundMaterial((int)ThemeState.FineWood);
            Settings.MyThemeState = ThemeState.FineWood;
            PlayerPrefs.SetInt("theme_state", (int)Settings.MyThemeState);
            PlayerPrefs.Save();
            _CanFade = false;
        }
    }

    private void OnSubmarineClicked() 
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap);

        if (Settings.MyThemeState != ThemeState.Submarine)
        {
            ResetLeds();
            _LedMaterials[1].mainTexture = LedTextures[1];
            SetBackgroundMaterial((int)ThemeState.Submarine);
            Settings.MyThemeState = ThemeState.Submarine;
            PlayerPrefs.SetInt("theme_state", (int)Settings.MyThemeState);
            PlayerPrefs.Save();
            _CanFade = false;
        }
    }

    private void OnDivaClicked() 
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap);

        if (Settings.MyThemeState != ThemeState.Diva)
        {
            ResetLeds();
            _LedMaterials[2].mainTexture = LedTextures[1];
            SetBackgroundMaterial((int)ThemeState.Diva);
            Settings.MyThemeState = ThemeState.Diva;
            PlayerPrefs.SetInt("theme_state", (int)Settings.MyThemeState);
            PlayerPrefs.Save();
            _CanFade = false;
        }
    }

    private void OnHackerClicked() 
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap);

        if (Settings.MyThemeState != ThemeState.Hacker)
        {
            ResetLeds();
            _LedMaterials[3].mainTexture = LedTextures[1];
            SetBackgroundMaterial((int)ThemeState.Hacker);
            Settings.MyThemeState = ThemeState.Hacker;
            PlayerPrefs.SetInt("theme_state", (int)Settings.MyThemeState);
            PlayerPrefs.Save();
            _CanFade = false;
        }
    }

    /// <summary>
    /// _ThemeBeforeRandom stores the theme that was active before Random was chosen.
    /// </summary>
    private void OnRandomClicked() 
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap);

        if (Settings.MyThemeState != ThemeState.Random)
        {
            ResetLeds();
            _LedMaterials[4].mainTexture = LedTextures[1];
            _ThemeBeforeRandom = Settings.MyThemeState;
            Settings.MyThemeState = ThemeState.Random;
            // Random is saved as the theme state while the actual background index goes to
            // "random_theme", so the next launch resolves Random again.
            PlayerPrefs.SetInt("theme_state", (int)Settings.MyThemeState);
            PlayerPrefs.Save();
            SetRandomTheme();
        }
    }
    #endregion

    private void ResetLeds()
    {
        // Touches all five materials, so it needs Start to have finished filling _LedMaterials.
        for (int pI = 0; pI < _LedMaterials.Length; pI++)
        {
            _LedMaterials[pI].mainTexture = LedTextures[0];
        }
    }

    public void SetBackgroundMaterial(int index)
    {
        // index must be valid for ThemeResourceNames; a texture missing from Resources leaves the
        // main texture null.
        Background.material.mainTexture = Resources.Load("Textures/" +
        ThemeResourceNames[index], typeof(Texture2D)) as Texture;

        // The favorite texture uses the same theme name with a "FavoriteVoxx_" prefix and is
        // passed on so the favorite cells redraw with it.
        FavoriteBackgroundMaterial.mainTexture = Resources.Load("Textures/FavoriteVoxx_" +
        ThemeResourceNames[index], typeof(Texture2D)) as Texture;

        Singleton<FavoritesManager>.Instance.RefreshVisualFavoriteCells(FavoriteBackgroundMaterial.mainTexture);
    }
}
