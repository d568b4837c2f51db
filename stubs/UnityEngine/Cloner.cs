// Stand-in for the Unity engine: Instantiate, which copies an object's hierarchy and the serialized
// fields of its components as Unity's serializer would (lists and arrays are copied, not shared;
// references inside the copied hierarchy point at the copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  static class Cloner
  {
    internal static Object Instantiate(Object original)
    {
      // A null original fails here with a NullReferenceException from the cast; Unity throws an
      // ArgumentException instead.
      GameObject source = original as GameObject ?? ((Component)original).gameObject;
      var map = new Dictionary<Object, Object>();
      bool loading = EngineLoop.Loading;
      EngineLoop.Loading = true;
      GameObject copy = CopyHierarchy(source, null, map);
      foreach (var pair in map.ToList())
        if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
      EngineLoop.Loading = loading;
      copy.name = source.name + "(Clone)";
      copy.transform.localPosition = source.transform.position;
      if (!loading) EngineLoop.Awaken(copy);
      return map[original];
    }

    static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
    {
      var copy = new GameObject(source.name);
      copy._activeSelf = source._activeSelf;
      map[source] = copy;
      Transform t = copy.transform, s = source.transform;
      map[s] = t;
      t._parent = parent;
      if (parent != null) parent._children.Add(t);
      t.localPosition = s.localPosition;
      t.localScale = s.localScale;
      t.localRotation = s.localRotation;
      foreach (Component c in source._components.Where(c => !(c is Transform) && !c._destroyed))
      {
        var cc = (Component)Activator.CreateInstance(c.GetType(), true);
        cc._gameObject = copy;
        if (c is Behaviour) ((Behaviour)cc)._enabled = ((Behaviour)c)._enabled;
        copy._components.Add(cc);
        map[c] = cc;
      }
      foreach (Transform child in s._children.ToList())
        CopyHierarchy(child.gameObject, t, map);
      return copy;
    }

    static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
      for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly)
            yield return f;
    }

    static void CopyFields(object from, object to, Dictionary<Object, Object> map)
    {
      foreach (FieldInfo f in SerializedFields(from.GetType()))
        f.SetValue(to, Copy(f.GetValue(from), map));
    }

    static object Copy(object value, Dictionary<Object, Object> map)
    {
      if (value == null || value is string || value.GetType().IsValueType || value is Delegate) return value;
      Object o = value as Object;
      if (!ReferenceEquals(o, null)) { Object mapped; return map.TryGetValue(o, out mapped) ? mapped : o; }
      Type type = value.GetType();
      if (value is Array)
      {
        var src = (Array)value;
        Array arr = Array.CreateInstance(type.GetElementType(), src.Length);
        for (int i = 0; i < src.Length; i++) arr.SetValue(Copy(src.GetValue(i), map), i);
        return arr;
      }
      if (value is IList && type.IsGenericType)
      {
        var list = (IList)Activator.CreateInstance(type);
        foreach (object item in (IList)value) list.Add(Copy(item, map));
        return list;
      }
      // A field holding an instance of a class not marked Serializable ends up sharing that same
      // instance in the clone; Unity's serializer does not carry such a value over.
      if (!type.IsSerializable) return value;
      object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
      for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          f.SetValue(copy, f.IsNotSerialized ? null : Copy(f.GetValue(value), map));
      return copy;
    }
  }
}
