/*
 * Mirrors the reachability verifier's status into a shared connection status and a three-icon
 * indicator. Start subscribes OnConnectionStatusChanged to the verifier, and each change
 * recomputes the flags. It then picks Offline, Carrier or LocalNetwork, may raise a network error
 * through _theSoundApp, and finishes by calling SetConnectionIcon. Other code reads the result
 * through the static CurrentStatus or the IsConnected and HasNetworkButNotLoggedIn queries.
 */
using UnityEngine;

public class ConnectionRate : Singleton<ConnectionRate>
{
    #region Variables

    private const float MAXTIMOUT = 6f;

    public GameObject NoConnection;
    public GameObject CarrierConnection;
    public GameObject LocalConnection;

	public TheSoundApp _theSoundApp;

	private bool _isMismatch;

    private bool _hasConnection;

    /// <summary>
    /// Static, so every reader sees the last status set by any instance; it is Offline until the
    /// first settled change.
    /// </summary>
    private static ConnectionStatus _CurrentStatus = ConnectionStatus.Offline;
    public static ConnectionStatus CurrentStatus { get { return _CurrentStatus; } }

    #endregion Variables

    #region Methods

    private void Start()
    {
		InternetReachabilityVerifier.Instance.statusChangedDelegate += this.OnConnectionStatusChanged;
    }
	
    private void OnConnectionStatusChanged(InternetReachabilityVerifier.Status newStatus)
	{
		// While verification is pending, _hasConnection is already false but the status keeps its
		// last value, and the icon is redrawn with it.
		bool isPending = newStatus == InternetReachabilityVerifier.Status.PendingVerification;
		_hasConnection = newStatus == InternetReachabilityVerifier.Status.NetVerified;
		_isMismatch = false;

		if (!isPending)
		{
			if (_hasConnection)
			{
				// A verified net whose reachability is neither local network nor carrier leaves
				// the previous status in place.
				if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
				{
					_CurrentStatus = ConnectionStatus.LocalNetwork;
				}
				else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
				{
					_CurrentStatus = ConnectionStatus.Carrier;
				}
			}
			else if (InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.Mismatch)
			{
				// This is the only path that sets _isMismatch, which was cleared above; it reads
				// the verifier instance's status, not newStatus.
				_CurrentStatus = ConnectionStatus.Offline;
				_isMismatch = true;
				//send notification error connection if no other popup is shown
				if(!Singleton<PopupManager>.Instance.IsAnimating && !Singleton<PopupManager>.Instance.IsPopupShown)
					_theSoundApp.ErrorNetworkNotLoggedIn();
			}
			else
			{
				_CurrentStatus = ConnectionStatus.Offline;
				//send notification error connection if no other popup is shown
				if(!Singleton<PopupManager>.Instance.IsAnimating && !Singleton<PopupManager>.Instance.IsPopupShown)
					_theSoundApp.ErrorNetwork();
			}
		}
		this.SetConnectionIcon(_CurrentStatus);
	}

	public bool HasNetworkButNotLoggedIn()
	{
		return _isMismatch;
	}
	
	public bool IsConnected()
	{
		return _hasConnection;
	}

    public void SetConnectionIcon(ConnectionStatus pStatus) 
    {
        // Everything is hidden first so exactly one icon shows for the three known statuses.
        NoConnection.SetActive(false);
        CarrierConnection.SetActive(false);
        LocalConnection.SetActive(false);

        switch (pStatus)
        {
            case ConnectionStatus.Offline:
                NoConnection.SetActive(true);
                break;
            case ConnectionStatus.Carrier:
              
                CarrierConnection.SetActive(true);
                break;
            case ConnectionStatus.LocalNetwork: 
                LocalConnection.SetActive(true);
                break;
        }
    }

    #endregion Methods
}
