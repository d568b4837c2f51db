// Stand-in for iTween: MoveTo, ScaleTo, FadeFrom and Stop as src/ calls them; each tween is a component on its target.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One running tween. MoveTo moves transform.position, ScaleTo sets localScale towards "scale"
/// (without it the scale stays), FadeFrom sets the alpha of the renderer's "_Color" (only x of the
/// from/to vectors is used). Without loopType
/// "pingPong" it ends after "time" seconds, sends "oncomplete" (with "oncompleteparams") to
/// "oncompletetarget" (default: the target) and removes itself. Several tweens on one object run
/// side by side; each sends its own oncomplete.
/// </summary>
public class iTween : MonoBehaviour
{
  private enum Kind { Move, Scale, Fade }

  private Kind _kind;
  private Vector3 _from, _to;
  private float _time, _elapsed;
  private bool _pingPong, _easeOutQuad;
  private string _onComplete;
  private object _onCompleteParams;
  private GameObject _onCompleteTarget;

  public static Hashtable Hash(params object[] args)
  {
    Hashtable hash = new Hashtable();
    for (int i = 0; i + 1 < args.Length; i += 2)
      hash[args[i]] = args[i + 1];
    return hash;
  }

  public static void MoveTo(GameObject target, Hashtable args)
  {
    Add(target, args, Kind.Move, target.transform.position, (Vector3)args["position"]);
  }

  public static void ScaleTo(GameObject target, Hashtable args)
  {
    Vector3 scale = target.transform.localScale;
    Add(target, args, Kind.Scale, scale, args.ContainsKey("scale") ? (Vector3)args["scale"] : scale);
  }

  public static void FadeFrom(GameObject target, Hashtable args)
  {
    Add(target, args, Kind.Fade, new Vector3(Convert.ToSingle(args["alpha"]), 0f, 0f), new Vector3(GetAlpha(target), 0f, 0f));
  }

  public static void Stop(GameObject target)
  {
    foreach (iTween tween in target.GetComponents<iTween>())
    {
      tween.enabled = false;
      Destroy(tween);
    }
  }

  private static void Add(GameObject target, Hashtable args, Kind kind, Vector3 from, Vector3 to)
  {
    iTween tween = target.AddComponent<iTween>();
    tween._kind = kind;
    tween._from = from;
    tween._to = to;
    tween._time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
    tween._pingPong = (args["loopType"] as string) == "pingPong";
    tween._easeOutQuad = (args["easeType"] as string) == "easeOutQuad";
    tween._onComplete = args["oncomplete"] as string;
    tween._onCompleteParams = args["oncompleteparams"];
    tween._onCompleteTarget = args["oncompletetarget"] as GameObject ?? target;
    tween.Apply(0f);
  }

  private void Update()
  {
    _elapsed += Time.deltaTime;
    float t = _time > 0f ? _elapsed / _time : 1f;
    if (_pingPong)
    {
      t %= 2f;
      if (t > 1f)
        t = 2f - t;
    }
    else
      t = Mathf.Clamp01(t);
    Apply(_easeOutQuad ? t * (2f - t) : t);
    if (!_pingPong && t >= 1f)
    {
      enabled = false;
      Destroy(this);
      if (_onComplete == null)
        return;
      if (_onCompleteParams != null)
        _onCompleteTarget.SendMessage(_onComplete, _onCompleteParams);
      else
        _onCompleteTarget.SendMessage(_onComplete);
    }
  }

  private void Apply(float t)
  {
    Vector3 v = Vector3.Lerp(_from, _to, t);
    if (_kind == Kind.Move)
      transform.position = v;
    else if (_kind == Kind.Scale)
      transform.localScale = v;
    else if (gameObject.renderer != null)
    {
      Color c = gameObject.renderer.material.GetColor("_Color");
      c.a = v.x;
      gameObject.renderer.material.SetColor("_Color", c);
    }
  }

  private static float GetAlpha(GameObject target)
  {
    return target.renderer != null ? target.renderer.material.GetColor("_Color").a : 1f;
  }
}
