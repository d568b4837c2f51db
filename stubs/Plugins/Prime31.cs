// Stand-in for the Prime31 Facebook and Twitter plug-ins: a plain sign-in service; nothing leaves the machine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
  /// <summary>
  /// Shared state of the stand-in. Every callback is raised on a later frame (EngineLoop.Later),
  /// never inside the call that asked for it.
  /// </summary>
  public static class StandIn
  {
    // Set by tests only: the next login (Facebook or Twitter) fails; the switch then resets.
    public static bool FailNextLogin;
    // Set by tests only: the next getMe fails, as with an expired token; the switch then resets.
    public static bool FailNextGetMe;
    private static int _tokenCounter;
    private static float _nextAt;

    // For tests: both sessions logged out, handlers and the switch cleared.
    public static void Reset()
    {
      FailNextLogin = FailNextGetMe = false;
      _nextAt = 0f;
      FacebookCombo.LogOut();
      TwitterCombo.LogOut();
      FacebookManager.shareDialogSucceededEvent = null;
      FacebookManager.shareDialogFailedEvent = FacebookManager.loginFailedEvent = FacebookManager.reauthorizationFailedEvent = null;
      FacebookManager.sessionOpenedEvent = FacebookManager.reauthorizationSucceededEvent = null;
      TwitterManager.loginSucceededEvent = TwitterManager.loginFailedEvent = TwitterManager.requestDidFailEvent = null;
      TwitterManager.requestDidFinishEvent = null;
    }

    internal static bool TakeLoginFailure()
    {
      bool fail = FailNextLogin;
      FailNextLogin = false;
      return fail;
    }

    // Answers come one after another, half a second apart, as a network service's would.
    internal static void Raise(Action callback)
    {
      _nextAt = Math.Max(_nextAt, Time.time) + 0.5f;
      EngineLoop.Later(callback, _nextAt - Time.time);
    }

    internal static string NewToken()
    {
      return "token-" + ++_tokenCounter;
    }
  }

  public enum FacebookSessionDefaultAudience
  {
    Friends,
  }

  public class P31Error
  {
    public string message;

    public P31Error(string message)
    {
      this.message = message;
    }
  }

  public class FacebookMeResult
  {
    public string first_name;
    public string last_name;
  }

  public static class FacebookManager
  {
    public static Action<Dictionary<string, object>> shareDialogSucceededEvent;
    public static Action<P31Error> shareDialogFailedEvent, loginFailedEvent, reauthorizationFailedEvent;
    public static Action sessionOpenedEvent, reauthorizationSucceededEvent;
  }

  public static class FacebookCombo
  {
    private static string _token;
    private static List<object> _permissions;

    public static void init()
    {
    }

    public static bool isSessionValid()
    {
      return _token != null;
    }

    public static string getAccessToken()
    {
      return _token;
    }

    // null while there is no session.
    public static List<object> getSessionPermissions()
    {
      return _permissions;
    }

    public static void loginWithReadPermissions(string[] permissions)
    {
      bool fail = StandIn.TakeLoginFailure();
      StandIn.Raise(() =>
      {
        if (fail)
        {
          if (FacebookManager.loginFailedEvent != null)
            FacebookManager.loginFailedEvent(new P31Error("login failed (stand-in)"));
          return;
        }
        _token = StandIn.NewToken();
        _permissions = new List<object>(permissions);
        if (FacebookManager.sessionOpenedEvent != null)
          FacebookManager.sessionOpenedEvent();
      });
    }

    public static void reauthorizeWithPublishPermissions(string[] permissions, FacebookSessionDefaultAudience audience)
    {
      StandIn.Raise(() =>
      {
        if (_token == null)
        {
          if (FacebookManager.reauthorizationFailedEvent != null)
            FacebookManager.reauthorizationFailedEvent(new P31Error("no session"));
          return;
        }
        foreach (string p in permissions)
        {
          if (!_permissions.Contains(p))
            _permissions.Add(p);
        }
        if (FacebookManager.reauthorizationSucceededEvent != null)
          FacebookManager.reauthorizationSucceededEvent();
      });
    }

    /// <summary>
    /// This stub only logs the parameters and always raises shareDialogSucceededEvent, with no
    /// dialog shown. The real plug-in opens Facebook's share dialog, which the user can cancel and
    /// which can fail.
    /// </summary>
    public static void showFacebookShareDialog(Dictionary<string, object> parameters)
    {
      foreach (KeyValuePair<string, object> pair in parameters)
        Debug.Log("Facebook share (stand-in) " + pair.Key + ": " + pair.Value);
      StandIn.Raise(() =>
      {
        if (FacebookManager.shareDialogSucceededEvent != null)
          FacebookManager.shareDialogSucceededEvent(parameters);
      });
    }

    internal static void LogOut()
    {
      _token = null;
      _permissions = null;
    }
  }

  public class Facebook
  {
    public static Facebook instance = new Facebook();

    /// <summary>
    /// This stub answers with a fixed first and last name and fails only when FailNextGetMe is set.
    /// The real plug-in asks the Graph API for the signed-in user's profile.
    /// </summary>
    public void getMe(Action<string, FacebookMeResult> completionHandler)
    {
      bool fail = StandIn.FailNextGetMe;
      StandIn.FailNextGetMe = false;
      StandIn.Raise(() => completionHandler(fail ? "session expired" : null, fail ? null : new FacebookMeResult { first_name = "Test", last_name = "User" }));
    }
  }

  public static class TwitterManager
  {
    public static Action<string> loginSucceededEvent, loginFailedEvent, requestDidFailEvent;
    public static Action<object> requestDidFinishEvent;
  }

  public static class TwitterCombo
  {
    private static bool _loggedIn;

    /// <summary>
    /// Both keys are ignored in this stub; the real plug-in sets up its Twitter access with them.
    /// </summary>
    public static void init(string consumerKey, string consumerSecret)
    {
    }

    public static bool isLoggedIn()
    {
      return _loggedIn;
    }

    public static void showLoginDialog()
    {
      bool fail = StandIn.TakeLoginFailure();
      StandIn.Raise(() =>
      {
        if (!fail)
          _loggedIn = true;
        Action<string> handler = fail ? TwitterManager.loginFailedEvent : TwitterManager.loginSucceededEvent;
        if (handler != null)
          handler(fail ? "login failed (stand-in)" : "testuser");
      });
    }

    public static void postStatusUpdate(string status)
    {
      Debug.Log("Twitter status update (stand-in): " + status);
      StandIn.Raise(() =>
      {
        if (TwitterManager.requestDidFinishEvent != null)
          TwitterManager.requestDidFinishEvent(status);
      });
    }

    internal static void LogOut()
    {
      _loggedIn = false;
    }
  }
}
