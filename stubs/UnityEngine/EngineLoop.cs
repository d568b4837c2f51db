// Stand-in for the Unity engine: the frame loop, the life cycle of behaviours, coroutines, time and
// input. player/ and the tests drive it through EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
  public static class EngineLoop
  {
    static List<GameObject> _objects = new List<GameObject>();
    static List<Coroutine> _coroutines = new List<Coroutine>();
    static List<Object> _toDestroy = new List<Object>();
    static List<(float at, Action action)> _later = new List<(float, Action)>();
    static Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
    static readonly Stopwatch _clock = Stopwatch.StartNew();
    static double _lastFrame = -1;
    static GameObject _tapped, _releasePending;
    static bool _tapPending;
    static KeyCode _keyPending = KeyCode.None;

    public static bool Loading;
    public static bool QuitRequested;
    internal static bool _mouseDown, _mouseUp;
    internal static KeyCode _keyDown = KeyCode.None;
    internal static Collider _hit;
    internal static float _time, _deltaTime;
    internal static int _frameCount;
    internal static float Realtime { get { return (float)_clock.Elapsed.TotalSeconds; } }

    // Drops the whole world, for a fresh scene.
    public static void Reset()
    {
      foreach (GameObject go in _objects)
        foreach (Component c in go._components) c._destroyed = true;
      foreach (GameObject go in _objects) go._destroyed = true;
      _objects = new List<GameObject>();
      _coroutines = new List<Coroutine>();
      _toDestroy = new List<Object>();
      _later = new List<(float, Action)>();
      _prefabs = new Dictionary<string, GameObject>();
      _tapped = _releasePending = null;
      _tapPending = false;
      _keyPending = _keyDown = KeyCode.None;
      _mouseDown = _mouseUp = false;
      _lastFrame = -1;
      _time = _deltaTime = 0;
      _frameCount = 0;
      Loading = QuitRequested = false;
      PlayerPrefs.ResetCache();
      Application.platform = RuntimePlatform.LinuxPlayer;
      Microphone.Reset();
    }

    internal static void Register(GameObject go) { _objects.Add(go); }
    internal static IEnumerable<GameObject> SceneObjects() { return _objects.Where(go => !go._prefab && !go._destroyed).ToList(); }

    public static void RegisterPrefab(string resourcePath, GameObject prefab)
    {
      foreach (GameObject go in prefab.transform.Subtree()) go._prefab = true;
      _prefabs[resourcePath] = prefab;
    }
    internal static GameObject Prefab(string path) { GameObject go; return _prefabs.TryGetValue(path, out go) ? go : null; }

    // Runs Awake, then OnEnable, on every scene object built while loading.
    public static void StartScene()
    {
      Loading = false;
      foreach (GameObject go in SceneObjects().Where(go => go.transform._parent == null)) Awaken(go);
    }

    internal static void Awaken(GameObject root)
    {
      foreach (GameObject go in root.transform.Subtree().ToList())
        if (go.activeInHierarchy && !go._prefab)
          foreach (Behaviour b in go._components.OfType<Behaviour>().ToList()) Activate(b);
    }

    static void Activate(Behaviour b)
    {
      if (b._destroyed) return;
      MonoBehaviour mb = b as MonoBehaviour;
      if (!b._awoken) { b._awoken = true; Send(mb, "Awake"); }
      if (b._enabled && !b._onEnabled && b._gameObject.activeInHierarchy) { b._onEnabled = true; Send(mb, "OnEnable"); }
    }

    static void Deactivate(Behaviour b)
    {
      if (b._onEnabled) { b._onEnabled = false; Send(b as MonoBehaviour, "OnDisable"); }
    }

    internal static void ComponentAdded(Component c)
    {
      Behaviour b = c as Behaviour;
      if (b != null && !Loading && !c._gameObject._prefab && c._gameObject.activeInHierarchy) Activate(b);
    }

    internal static void EnabledChanged(Behaviour b)
    {
      if (Loading || b._gameObject._prefab || !b._gameObject.activeInHierarchy || !b._awoken) return;
      if (b._enabled) Activate(b); else Deactivate(b);
    }

    internal static Dictionary<GameObject, bool> ActiveStates(GameObject root)
    {
      return root.transform.Subtree().ToDictionary(go => go, go => go.activeInHierarchy);
    }

    internal static void ApplyActivation(Dictionary<GameObject, bool> before)
    {
      if (Loading) return;
      foreach (var pair in before)
      {
        GameObject go = pair.Key;
        if (go._prefab || go._destroyed || go.activeInHierarchy == pair.Value) continue;
        foreach (Behaviour b in go._components.OfType<Behaviour>().ToList())
        {
          if (go.activeInHierarchy) Activate(b);
          else { Deactivate(b); StopCoroutines(b as MonoBehaviour, null); }
        }
      }
    }

    static void Send(MonoBehaviour mb, string message, object value = null)
    {
      if (mb == null) return;
      try { mb.Message(message, value); }
      catch (Exception e) { Debug.LogError((e.InnerException ?? e).ToString()); }
    }

    internal static void DestroyLater(Object o) { if (!_toDestroy.Contains(o)) _toDestroy.Add(o); }

    internal static void DestroyNow(Object o)
    {
      if (o._destroyed) return;
      GameObject go = o as GameObject;
      Component c = o as Component;
      if (go != null)
      {
        foreach (GameObject g in go.transform.Subtree().Reverse().ToList())
        {
          foreach (Component comp in g._components.ToList()) DestroyComponent(comp);
          g._destroyed = true;
          _objects.Remove(g);
        }
        if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
      }
      else if (c != null) { DestroyComponent(c); c._gameObject._components.Remove(c); }
      else o._destroyed = true;
    }

    static void DestroyComponent(Component c)
    {
      Behaviour b = c as Behaviour;
      if (b != null)
      {
        Deactivate(b);
        StopCoroutines(b as MonoBehaviour, null);
        if (b._awoken) Send(b as MonoBehaviour, "OnDestroy");
      }
      c._destroyed = true;
    }

    public static void Later(Action action) { Later(action, 0f); }
    public static void Later(Action action, float delay) { _later.Add((_time + delay, action)); }

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
    {
      var co = new Coroutine { _owner = owner, _routine = routine, _methodName = methodName };
      // A coroutine on an inactive object is dropped silently here; Unity logs an error that it
      // could not be started.
      if (!owner.gameObject.activeInHierarchy) { co._done = true; return co; }
      _coroutines.Add(co);
      Step(co);
      return co;
    }

    internal static void StopCoroutines(MonoBehaviour owner, string methodName)
    {
      foreach (Coroutine co in _coroutines.Where(co => co._owner == (object)owner && (methodName == null || co._methodName == methodName)))
        co._done = true;
    }

    static void Step(Coroutine co)
    {
      try
      {
        if (!co._routine.MoveNext()) { co._done = true; return; }
      }
      catch (Exception e)
      {
        co._done = true;
        Debug.LogError(e.ToString());
        return;
      }
      co._waitFor = co._routine.Current;
      co._frame = _frameCount;
      WaitForSeconds wait = co._waitFor as WaitForSeconds;
      if (wait != null) co._resumeAt = _time + wait._seconds;
    }

    static bool Ready(Coroutine co, bool endOfFrame)
    {
      object w = co._waitFor;
      if (w is WaitForEndOfFrame) return endOfFrame;
      // As in Unity, a yield resumes in a later frame than the step that made it.
      if (endOfFrame || co._frame == _frameCount) return false;
      if (w is WaitForSeconds) return _time >= co._resumeAt;
      if (w is WWW) return ((WWW)w).isDone;
      if (w is Coroutine) return ((Coroutine)w)._done;
      return true;
    }

    static void RunCoroutines(bool endOfFrame)
    {
      foreach (Coroutine co in _coroutines.ToList())
        if (!co._done && co._owner && Ready(co, endOfFrame)) Step(co);
      _coroutines.RemoveAll(co => co._done || !co._owner);
    }

    // A tap on an object (null: on empty space), as a finger on the screen.
    public static void Tap(GameObject go) { _tapped = go; _tapPending = true; }
    public static void Key(KeyCode key) { _keyPending = key; }

    public static void Pause(bool paused)
    {
      foreach (MonoBehaviour mb in Behaviours()) Send(mb, "OnApplicationPause", paused);
      foreach (MonoBehaviour mb in Behaviours()) Send(mb, "OnApplicationFocus", !paused);
    }

    static List<MonoBehaviour> Behaviours()
    {
      return SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go._components.OfType<MonoBehaviour>()).ToList();
    }

    public static void Frame()
    {
      double now = _clock.Elapsed.TotalSeconds;
      _deltaTime = _lastFrame < 0 ? 0.02f : (float)(now - _lastFrame);
      _lastFrame = now;
      _time += _deltaTime;
      _frameCount++;

      foreach (var later in _later.Where(l => l.at <= _time).ToList())
      {
        _later.Remove(later);
        try { later.action(); }
        catch (Exception e) { Debug.LogError(e.ToString()); }
      }

      _mouseUp = _releasePending != null;
      if (_mouseUp)
      {
        if (_releasePending) foreach (MonoBehaviour mb in _releasePending.GetComponents<MonoBehaviour>()) Send(mb, "OnMouseUp");
        _releasePending = null;
      }
      _mouseDown = _tapPending;
      _hit = null;
      if (_tapPending)
      {
        _tapPending = false;
        if (_tapped && _tapped.activeInHierarchy)
        {
          _hit = _tapped.GetComponent<Collider>();
          // OnMouseDown is sent whether or not the tapped object has a collider; Unity sends it
          // only to objects with a collider.
          foreach (MonoBehaviour mb in _tapped.GetComponents<MonoBehaviour>()) Send(mb, "OnMouseDown");
          _releasePending = _tapped;
        }
      }
      _keyDown = _keyPending;
      _keyPending = KeyCode.None;

      List<MonoBehaviour> behaviours = Behaviours();
      foreach (MonoBehaviour mb in behaviours)
        if (mb.isActiveAndEnabled && !mb._started && !mb._destroyed)
        {
          mb._started = true;
          Send(mb, "Start");
        }
      foreach (MonoBehaviour mb in behaviours)
        if (mb.isActiveAndEnabled && !mb._destroyed) Send(mb, "Update");
      RunCoroutines(false);
      foreach (MonoBehaviour mb in behaviours)
        if (mb.isActiveAndEnabled && !mb._destroyed) Send(mb, "LateUpdate");
      RunCoroutines(true);

      foreach (Object o in _toDestroy.ToList()) DestroyNow(o);
      _toDestroy.Clear();
    }

    // Runs frames in real time for that many seconds.
    public static void Run(float seconds)
    {
      RunUntil(() => false, seconds);
    }

    // Runs frames until the condition holds or the time is up; returns the condition.
    public static bool RunUntil(Func<bool> condition, float maxSeconds)
    {
      double end = _clock.Elapsed.TotalSeconds + maxSeconds;
      while (_clock.Elapsed.TotalSeconds < end && !QuitRequested)
      {
        Frame();
        if (condition()) return true;
        Thread.Sleep(10);
      }
      return condition();
    }
  }

  public static class Time
  {
    public static float deltaTime { get { return EngineLoop._deltaTime; } }
    public static float time { get { return EngineLoop._time; } }
    public static float realtimeSinceStartup { get { return EngineLoop.Realtime; } }
    public static int frameCount { get { return EngineLoop._frameCount; } }
  }

  public enum KeyCode { None, Escape, Return, Space, Backspace, Menu }

  public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

  public struct Touch
  {
    public Vector2 position;
    public TouchPhase phase;
  }

  public static class Input
  {
    /// <summary>
    /// No touches are ever reported; a tap shows up only as mouse button 0.
    /// </summary>
    public static Touch[] touches { get { return new Touch[0]; } }
    public static int touchCount { get { return 0; } }
    public static bool GetMouseButtonDown(int button) { return button == 0 && EngineLoop._mouseDown; }
    public static bool GetMouseButtonUp(int button) { return button == 0 && EngineLoop._mouseUp; }
    /// <summary>
    /// True only in the frame of a tap, as the press is never held; Unity reports true for every
    /// frame the button stays down.
    /// </summary>
    public static bool GetMouseButton(int button) { return GetMouseButtonDown(button); }
    /// <summary>
    /// Always the centre of the screen, wherever the tap was.
    /// </summary>
    public static Vector3 mousePosition { get { return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f); } }
    public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && EngineLoop._keyDown == key; }
  }

  public static class Physics
  {
    // The ray of a tap hits the tapped object's collider.
    public static bool Raycast(Ray ray, out RaycastHit hit)
    {
      // Only the collider of the hit is set; the ray itself is never looked at.
      hit = new RaycastHit { collider = EngineLoop._hit };
      return EngineLoop._hit;
    }
  }

  public static class Resources
  {
    public static Object Load(string path) { return Load(path, typeof(Object)); }
    public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
    public static Object Load(string path, Type type)
    {
      GameObject prefab = EngineLoop.Prefab(path);
      if (prefab != null) return type.IsInstanceOfType(prefab) ? prefab : null;
      return ResourceFiles.Load(path, type);
    }
  }
}
