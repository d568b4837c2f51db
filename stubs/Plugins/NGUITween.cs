// Stand-in for NGUI's tweens (UITweener, TweenPosition, TweenAlpha): only what src/ calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves tweenFactor from 0 to 1 (forward) or 1 to 0 (reverse) over duration seconds, after delay
/// seconds, while enabled. At the end it disables itself and runs onFinished. PlayForward and
/// PlayReverse go on from the current factor; ResetToBeginning and tweenFactor rewind it.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
  public float delay;
  public float duration = 1f;
  public float tweenFactor;
  public List<EventDelegate> onFinished = new List<EventDelegate>();
  private int _direction = 1;
  private float _delayLeft;

  public void AddOnFinished(EventDelegate del)
  {
    onFinished.Add(del);
  }

  public void PlayForward()
  {
    Play(1);
  }

  public void PlayReverse()
  {
    Play(-1);
  }

  private void Play(int direction)
  {
    _direction = direction;
    _delayLeft = delay;
    enabled = true;
  }

  // Puts the factor (and the value) at the start of the current direction; does not play.
  public void ResetToBeginning()
  {
    tweenFactor = _direction > 0 ? 0f : 1f;
    Sample(tweenFactor);
  }

  protected void Update()
  {
    if (_delayLeft > 0f)
    {
      _delayLeft -= Time.deltaTime;
      return;
    }
    float end = _direction > 0 ? 1f : 0f;
    tweenFactor = duration > 0f ? Mathf.Clamp01(tweenFactor + _direction * Time.deltaTime / duration) : end;
    Sample(tweenFactor);
    if (tweenFactor == end)
    {
      enabled = false;
      EventDelegate.Execute(onFinished);
    }
  }

  protected abstract void Sample(float factor);
}

public class TweenPosition : UITweener
{
  public Vector3 from;
  public Vector3 to;
  public bool worldSpace;

  // Back to the start: factor 0, the object at from.
  public void ResetToOriginal()
  {
    tweenFactor = 0f;
    Sample(0f);
  }

  protected override void Sample(float factor)
  {
    Vector3 v = Vector3.Lerp(from, to, factor);
    if (worldSpace)
      transform.position = v;
    else
      transform.localPosition = v;
  }
}

public class TweenAlpha : UITweener
{
  public float from = 1f;
  public float to = 1f;

  // Sets the alpha of the widget on the same object, if there is one.
  protected override void Sample(float factor)
  {
    UIWidget widget = GetComponent<UIWidget>();
    if (widget != null)
    {
      Color c = widget.color;
      c.a = Mathf.Lerp(from, to, factor);
      widget.color = c;
    }
  }
}
