/*
 * Checks whether the player is banned by requesting the ban URL, and can show a localized banned
 * popup through the shared popup manager. CheckBanStatus starts the GetBanStatus coroutine, which
 * sets IsCheckingStatus while it runs, so callers can poll that flag before they read
 * IsPlayerBanned and IsCheckFailed. A request error or an unparseable reply sets IsCheckFailed,
 * and a parse failure also clears the ban flag.
 */
using UnityEngine;
using System.Collections;

public class BannedPopup : Singleton<BannedPopup>
{
	private bool _IsPlayerBanned;

	public bool IsPlayerBanned
	{
		get { return _IsPlayerBanned; }
		set { _IsPlayerBanned = value; }
	}
	
	private bool _IsCheckingStatus;
	
	public bool IsCheckingStatus
	{ get { return _IsCheckingStatus; } }
	
	private bool _IsCheckFailed;
	
	public bool IsCheckFailed
	{ get { return _IsCheckFailed; } }
	
	void Start()
	{		
		
	}
	
	public void CheckBanStatus(bool pShowPopup)
	{
		StartCoroutine(GetBanStatus(pShowPopup));
	}
	
	private IEnumerator GetBanStatus(bool pShowPopup)
	{
		_IsCheckingStatus = true;
		
		// A known ban skips the request, so once the flag is true it is cleared only through the
		// IsPlayerBanned setter.
		if (_IsPlayerBanned)
		{
			if (pShowPopup)
			{
				ShowPopup(true);
			}
		}
		else
		{
			WWW getBan = new WWW(Settings.GetURLBan());
			
			while (!getBan.isDone)
			{
				yield return null;
			}
			
			if (getBan.error == null)
			{
				try
				{	
					// A reply containing "user" leaves the ban flag unchanged but still counts as
					// a successful check; any other reply must parse as true or false, and
					// bool.Parse ignores case.
					if ( !getBan.text.Contains("user") )
					{
						_IsPlayerBanned = bool.Parse(getBan.text);
					}
					
					_IsCheckFailed = false;
				}
				catch(System.FormatException e)
				{	
					Debug.LogError(e.Message);
				
					_IsPlayerBanned = false;
					
					_IsCheckFailed = true;
				}
				finally
				{
					Debug.Log("BANNED STATUS: " + _IsPlayerBanned);
					
					if (_IsPlayerBanned)
					{
						if (pShowPopup)
						{
							ShowPopup(true);
						}
					}
				}
			}
			else
			{
				Debug.LogError("Check if banned: " + getBan.error);
					
				_IsCheckFailed = true;
			}	
			getBan.Dispose();
		}
		
		_IsCheckingStatus = false;
	}
	
	private void ShowPopup(bool pShow)
	{
		if (pShow)
		{
			string aMessage = string.Empty;
			
			if (Settings.Pool == "NL")
			{
				aMessage = "Uw VoxxBoxx werd geblokkeerd wegens een of meer ongepaste inzendingen.\nU kan geen publieke inzendingen meer versturen.";
			}
			else
			{
				aMessage = "Your VoxxBoxx has been deactivated due to inappropriate submissions.\nYou can no longer send in public submissions";
			}
			
			TextInfo aInfo = new TextInfo();
			aInfo.Position = Settings.MessagePosition;
			aInfo.Text = aMessage;
			
			Singleton<PopupManager>.Instance.ShowPopup("Banned_Popup", aInfo, null, 0f, 0f);
		}
		else
		{
			Singleton<PopupManager>.Instance.HideTopPopup();
		}
	}
}
