// Stand-in for NGUI (UI widgets, buttons, input, grid, event delegates): only what src/ calls; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Object = UnityEngine.Object;

public class UIRoot : MonoBehaviour
{
  // Height of the UI in NGUI pixels; the app divides by it, so the scene must set it.
  public int activeHeight;
}

public class UIWidget : MonoBehaviour
{
  [Serializable]
  public class AnchorPoint
  {
    public Transform target;
    public float relative;
  }

  public Color color = Color.white;
  public int height;
  public AnchorPoint leftAnchor = new AnchorPoint();
  public AnchorPoint rightAnchor = new AnchorPoint();
  public AnchorPoint bottomAnchor = new AnchorPoint();

  // No layout here: the widget keeps the height the scene gave it.
  public void UpdateAnchors()
  {
  }
}

public class UILabel : UIWidget
{
  public string text = "";
}

public class UISprite : UIWidget
{
}

public class UITexture : UIWidget
{
  public Texture mainTexture;
}

public class UIButton : MonoBehaviour
{
  public bool isEnabled = true;
  public List<EventDelegate> onClick = new List<EventDelegate>();

  // Sent by a tap (UICamera.Notify(go, "OnClick", null)).
  private void OnClick()
  {
    if (isEnabled)
      EventDelegate.Execute(onClick);
  }
}

public class UIInput : MonoBehaviour
{
  public string value = "";
  public List<EventDelegate> onSubmit = new List<EventDelegate>();

  // Called once the typed text is in value.
  public void Submit()
  {
    UILabel label = GetComponent<UILabel>();
    if (label)
      label.text = value;
    EventDelegate.Execute(onSubmit);
  }
}

public class UIGrid : MonoBehaviour
{
  public float cellHeight;

  // Lays the active children out top to bottom, one cell apart.
  public void Reposition()
  {
    int i = 0;
    foreach (Transform child in transform)
    {
      if (child.gameObject.activeSelf)
        child.localPosition = new Vector3(0f, -i++ * cellHeight, 0f);
    }
  }
}

public class UIScrollView : MonoBehaviour
{
  // Nothing scrolls here, so there is no offset to undo.
  public void ResetPosition()
  {
  }
}

public class UIDragScrollView : MonoBehaviour
{
}

public static class UICamera
{
  public static Camera mainCamera
  {
    get { return Camera.main; }
  }

  public static void Notify(GameObject go, string funcName, object obj)
  {
    if (go != null && go.activeInHierarchy)
      go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
  }
}

public static class NGUITools
{
  // Draw order only: nothing is drawn here.
  public static void PushBack(GameObject go)
  {
  }

  public static void BringForward(GameObject go)
  {
  }
}

/// <summary>
/// A call to a method (private too) of a target, found by name. Each parameter's argument is read
/// when the delegate runs: the member of obj named field, or obj itself when field names no member
/// (such as "this").
/// </summary>
public class EventDelegate
{
  public class Parameter
  {
    public Object obj;
    public string field;

    // The argument handed to the method.
    public object Value()
    {
      if ((object)obj == null || string.IsNullOrEmpty(field))
        return obj;
      for (Type t = obj.GetType(); t != null; t = t.BaseType)
      {
        FieldInfo f = t.GetField(field, Flags);
        if (f != null)
          return f.GetValue(obj);
        PropertyInfo p = t.GetProperty(field, Flags);
        if (p != null)
          return p.GetValue(obj, null);
      }
      return obj;
    }
  }

  private const BindingFlags Flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

  public Parameter[] parameters = new Parameter[0];
  public bool oneShot;
  private MonoBehaviour _target;
  private MethodInfo _method;

  public EventDelegate(MonoBehaviour target, string methodName)
  {
    _target = target;
    for (Type t = (object)target != null ? target.GetType() : null; t != null && _method == null; t = t.BaseType)
    {
      foreach (MethodInfo m in t.GetMethods(Flags))
      {
        if (m.Name == methodName)
        {
          _method = m;
          break;
        }
      }
    }
    if (_method == null)
    {
      Debug.LogError("EventDelegate: no method " + methodName + " on " + target);
      return;
    }
    parameters = new Parameter[_method.GetParameters().Length];
    for (int i = 0; i < parameters.Length; i++)
      parameters[i] = new Parameter();
  }

  public bool Execute()
  {
    if (_method == null || _target == null)
      return false;
    object[] args = new object[parameters.Length];
    for (int i = 0; i < args.Length; i++)
      args[i] = parameters[i].Value();
    try
    {
      _method.Invoke(_target, args);
    }
    catch (TargetInvocationException e)
    {
      ExceptionDispatchInfo.Capture(e.InnerException).Throw();
    }
    return true;
  }

  // Runs every delegate in the list; one-shot delegates are taken out before they run.
  public static void Execute(List<EventDelegate> list)
  {
    if (list == null)
      return;
    foreach (EventDelegate del in list.ToArray())
    {
      if (del.oneShot)
        list.Remove(del);
      del.Execute();
    }
  }
}
