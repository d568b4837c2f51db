// Stand-in for the Unity engine: objects, game objects, components, behaviours and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public class MissingReferenceException : Exception
  {
    public MissingReferenceException(string message) : base(message) {}
  }

  public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

  public class Object
  {
    internal bool _destroyed;
    string _name = "";

    // As in Unity, a destroyed object's members can no longer be read.
    public virtual string name { get { Check(); return _name; } set { _name = value; } }
    internal void Check() { if (_destroyed) throw new MissingReferenceException("The " + GetType().Name + " has been destroyed."); }

    static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }
    public static implicit operator bool(Object o) { return !IsNull(o); }
    public static bool operator ==(Object a, Object b)
    {
      if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
      return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) { return !(a == b); }
    public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && IsNull(this); }
    /// <summary>
    /// Unity's instance IDs are unique per object, while this runtime hash code may repeat for two
    /// live objects.
    /// </summary>
    public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
    public int GetInstanceID() { return GetHashCode(); }
    public override string ToString() { return _destroyed ? "null" : name + " (" + GetType().Name + ")"; }

    public static void Destroy(Object o) { if (!IsNull(o)) EngineLoop.DestroyLater(o); }
    public static void Destroy(Object o, float t) { if (!IsNull(o)) EngineLoop.Later(() => Destroy(o), t); }
    public static void DestroyImmediate(Object o) { if (!IsNull(o)) EngineLoop.DestroyNow(o); }
    /// <summary>
    /// Does nothing here, and EngineLoop.Reset drops every object; Unity keeps an object marked
    /// this way across scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object o) {}

    public static Object Instantiate(Object original) { return Cloner.Instantiate(original); }
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
      Object clone = Cloner.Instantiate(original);
      GameObject go = clone as GameObject ?? ((Component)clone).gameObject;
      go.transform.position = position;
      go.transform.rotation = rotation;
      return clone;
    }

    public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
    public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    public static Object[] FindObjectsOfType(Type type)
    {
      var found = new List<Object>();
      foreach (GameObject go in EngineLoop.SceneObjects())
      {
        if (!go.activeInHierarchy) continue;
        if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
        found.AddRange(go._components.Where(c => !c._destroyed && type.IsInstanceOfType(c)));
      }
      return found.ToArray();
    }
  }

  public sealed class GameObject : Object
  {
    internal readonly List<Component> _components = new List<Component>();
    internal bool _activeSelf = true, _prefab;
    internal Transform _transform;

    public GameObject() : this("New Game Object") {}
    public GameObject(string name, params Type[] components)
    {
      this.name = name;
      _transform = new Transform();
      _transform._gameObject = this;
      _components.Add(_transform);
      EngineLoop.Register(this);
      foreach (Type t in components) AddComponent(t);
    }

    public Transform transform { get { return _transform; } }
    public GameObject gameObject { get { return this; } }
    /// <summary>
    /// Any string is accepted as a tag here; Unity throws when a tag that is not defined is set.
    /// </summary>
    public string tag = "Untagged";
    public int layer;
    public bool activeSelf { get { return _activeSelf; } }
    public bool activeInHierarchy
    {
      get { return _activeSelf && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy); }
    }

    public void SetActive(bool value)
    {
      if (_activeSelf == value) return;
      var before = EngineLoop.ActiveStates(this);
      _activeSelf = value;
      EngineLoop.ApplyActivation(before);
    }

    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
    public Component AddComponent(Type type)
    {
      foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
        if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
      var c = (Component)Activator.CreateInstance(type, true);
      c._gameObject = this;
      _components.Add(c);
      EngineLoop.ComponentAdded(c);
      return c;
    }

    public T GetComponent<T>() { return _components.Where(c => !c._destroyed).OfType<T>().FirstOrDefault(); }
    public Component GetComponent(Type type) { return _components.FirstOrDefault(c => !c._destroyed && type.IsInstanceOfType(c)); }
    public T[] GetComponents<T>() { return _components.Where(c => !c._destroyed).OfType<T>().ToArray(); }
    public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
    public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
      var found = new List<T>();
      foreach (GameObject go in _transform.Subtree())
        if (includeInactive || go.activeInHierarchy) found.AddRange(go.GetComponents<T>());
      return found.ToArray();
    }

    public Renderer renderer { get { return GetComponent<Renderer>(); } }
    public AudioSource audio { get { return GetComponent<AudioSource>(); } }
    public Light light { get { return GetComponent<Light>(); } }
    public Collider collider { get { return GetComponent<Collider>(); } }
    public Camera camera { get { return GetComponent<Camera>(); } }

    public void SendMessage(string methodName) { SendMessage(methodName, null); }
    public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
    {
      bool received = false;
      foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
        received |= mb.Message(methodName, value);
      if (!received && options == SendMessageOptions.RequireReceiver)
        Debug.LogWarning("SendMessage " + methodName + " has no receiver on " + name);
    }

    public static GameObject Find(string path)
    {
      string[] parts = path.Trim('/').Split('/');
      foreach (GameObject go in EngineLoop.SceneObjects())
      {
        if (!go.activeInHierarchy) continue;
        Transform t = go.transform;
        int i = parts.Length - 1;
        while (i >= 0 && t != null && t.name == parts[i]) { t = t._parent; i--; }
        if (i < 0 && (!path.StartsWith("/") || t == null)) return go;
      }
      return null;
    }

    /// <summary>
    /// Every primitive gets a MeshCollider and no MeshFilter here; Unity gives a cube a
    /// BoxCollider, a sphere a SphereCollider and a capsule a CapsuleCollider.
    /// </summary>
    public static GameObject CreatePrimitive(PrimitiveType type)
    {
      var go = new GameObject(type.ToString());
      go.AddComponent<MeshRenderer>();
      go.AddComponent<MeshCollider>();
      return go;
    }
  }

  public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

  public class Component : Object
  {
    internal GameObject _gameObject;

    public GameObject gameObject { get { return _gameObject; } }
    public Transform transform { get { return _gameObject != null ? _gameObject.transform : null; } }
    public override string name { get { Check(); return _gameObject.name; } set { _gameObject.name = value; } }
    public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
    public Renderer renderer { get { return _gameObject.renderer; } }
    public AudioSource audio { get { return _gameObject.audio; } }
    public Light light { get { return _gameObject.light; } }
    public Collider collider { get { return _gameObject.collider; } }
    public Camera camera { get { return _gameObject.camera; } }

    public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
    public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
    public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
    public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
    public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(false); }
    public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
    public void SendMessage(string methodName) { _gameObject.SendMessage(methodName, null); }
    public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
    {
      _gameObject.SendMessage(methodName, value, options);
    }
  }

  public class Behaviour : Component
  {
    internal bool _enabled = true, _awoken, _onEnabled, _started;

    public bool enabled
    {
      get { return _enabled; }
      set
      {
        if (_enabled == value) return;
        _enabled = value;
        EngineLoop.EnabledChanged(this);
      }
    }
    public bool isActiveAndEnabled { get { return _enabled && _gameObject.activeInHierarchy; } }
  }

  public class MonoBehaviour : Behaviour
  {
    static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

    internal MethodInfo Method(string methodName)
    {
      var key = (GetType(), methodName);
      MethodInfo m;
      if (!_methods.TryGetValue(key, out m))
      {
        for (Type t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
          m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
            .FirstOrDefault(mi => mi.Name == methodName && mi.GetParameters().Length <= 1);
        _methods[key] = m;
      }
      return m;
    }

    // Calls a message method if this behaviour has one; false when it has none.
    internal bool Message(string methodName, object value)
    {
      MethodInfo m = Method(methodName);
      if (m == null) return false;
      object result = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
      if (result is IEnumerator) StartCoroutine((IEnumerator)result);
      return true;
    }

    public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine, null); }
    public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
    public Coroutine StartCoroutine(string methodName, object value)
    {
      MethodInfo m = Method(methodName);
      var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
      return EngineLoop.StartCoroutine(this, routine, methodName);
    }
    public void StopCoroutine(string methodName) { EngineLoop.StopCoroutines(this, methodName); }
    public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, null); }
    public void Invoke(string methodName, float time) { EngineLoop.Later(() => { if (this) Message(methodName, null); }, time); }
    public static void print(object message) { Debug.Log(message); }
  }

  public class Transform : Component, IEnumerable
  {
    internal Transform _parent;
    internal readonly List<Transform> _children = new List<Transform>();
    public Vector3 localPosition;
    public Vector3 localScale = Vector3.one;
    public Quaternion localRotation = Quaternion.identity;

    public Transform parent
    {
      get { return _parent; }
      set
      {
        var before = EngineLoop.ActiveStates(gameObject);
        Vector3 world = position;
        if (_parent != null) _parent._children.Remove(this);
        _parent = value;
        if (value != null) value._children.Add(this);
        position = world;
        EngineLoop.ApplyActivation(before);
      }
    }
    public void SetParent(Transform p) { parent = p; }
    public Transform root { get { return _parent == null ? this : _parent.root; } }
    public int childCount { get { return _children.Count; } }
    public Transform GetChild(int i) { return _children[i]; }
    public IEnumerator GetEnumerator() { return _children.ToList().GetEnumerator(); }

    public Vector3 position
    {
      // Position only adds the parents' offsets; Unity also applies each parent's rotation and
      // scale, so the two agree only under unrotated, unscaled parents.
      get { return _parent == null ? localPosition : _parent.position + localPosition; }
      set { localPosition = _parent == null ? value : value - _parent.position; }
    }
    public Quaternion rotation
    {
      // Euler angles are summed here; Unity multiplies the quaternions, and the results agree only
      // when both rotations turn about the same single axis.
      get { return _parent == null ? localRotation : Quaternion.Euler(_parent.rotation.eulerAngles + localRotation.eulerAngles); }
      set { localRotation = _parent == null ? value : Quaternion.Euler(value.eulerAngles - _parent.rotation.eulerAngles); }
    }
    public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
    public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
    public void Rotate(Vector3 euler) { localRotation = Quaternion.Euler(localRotation.eulerAngles + euler); }
    /// <summary>
    /// The move ignores this transform's rotation; Unity's Translate by default moves along its own
    /// rotated axes.
    /// </summary>
    public void Translate(Vector3 v) { localPosition += v; }
    /// <summary>
    /// Rotation and scale are ignored here, unlike Unity: the point is just offset by the world
    /// position.
    /// </summary>
    public Vector3 TransformPoint(Vector3 p) { return position + p; }

    public Transform Find(string path)
    {
      Transform t = this;
      foreach (string part in path.Split('/'))
      {
        t = t._children.FirstOrDefault(c => !c._destroyed && c.name == part);
        if (t == null) return null;
      }
      return t;
    }
    public Transform FindChild(string path) { return Find(path); }

    internal IEnumerable<GameObject> Subtree()
    {
      yield return gameObject;
      foreach (Transform c in _children.ToList())
        foreach (GameObject go in c.Subtree()) yield return go;
    }
  }

  public class YieldInstruction {}

  public sealed class Coroutine : YieldInstruction
  {
    internal MonoBehaviour _owner;
    internal string _methodName;
    internal IEnumerator _routine;
    internal object _waitFor;
    internal float _resumeAt;
    internal int _frame;
    internal bool _done;
  }

  public sealed class WaitForSeconds : YieldInstruction
  {
    internal float _seconds;
    public WaitForSeconds(float seconds) { _seconds = seconds; }
  }

  public sealed class WaitForEndOfFrame : YieldInstruction {}

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class RequireComponent : Attribute
  {
    /// <summary>
    /// Only one type per attribute here; Unity's RequireComponent also has constructors for two and
    /// three types.
    /// </summary>
    public Type m_Type0;
    public RequireComponent(Type type) { m_Type0 = type; }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class SerializeField : Attribute {}

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class HideInInspector : Attribute {}

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class AddComponentMenu : Attribute
  {
    public AddComponentMenu(string menu) {}
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ExecuteInEditMode : Attribute {}
}
