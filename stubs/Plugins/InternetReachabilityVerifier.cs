// Stand-in for InternetReachabilityVerifier: checks a URL with WWW now and then and reports whether the expected text came back.
using System.Collections;
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
  public enum Status { Offline, PendingVerification, Error, Mismatch, NetVerified }

  public delegate void StatusChangedDelegate(Status newStatus);

  public static InternetReachabilityVerifier Instance;

  public string checkUrl = "http://reachability.example/check";
  public string expectedText = "reachable";
  public float checkInterval = 5f;
  public event StatusChangedDelegate statusChangedDelegate;
  private Status _status = Status.PendingVerification;

  // Raises statusChangedDelegate when the value changes.
  public Status status
  {
    get { return _status; }
    private set
    {
      if (value == _status)
        return;
      _status = value;
      if (statusChangedDelegate != null)
        statusChangedDelegate(value);
    }
  }

  private void Awake()
  {
    Instance = this;
  }

  // NetVerified when the page answers with expectedText, Mismatch when it answers anything else,
  // Offline (no network) or Error when the request fails.
  private IEnumerator Start()
  {
    while (true)
    {
      WWW www = new WWW(checkUrl);
      while (!www.isDone)
        yield return null;
      if (www.error != null)
        status = Application.internetReachability == NetworkReachability.NotReachable ? Status.Offline : Status.Error;
      else
        status = www.text.Trim() == expectedText ? Status.NetVerified : Status.Mismatch;
      www.Dispose();
      yield return new WaitForSeconds(checkInterval);
    }
  }
}
