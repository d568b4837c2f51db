/*
 * Turns mouse presses on the collider into OnMouseClicked and OnMouseReleased events, and can also
 * blink BlinkObject on a press. Clicks are raised only while TheSoundApp.Instance.CanPressButtons
 * is true, but releases are always raised. _IsBlinking stops a press during a blink from starting
 * a second one.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(BoxCollider))]
public class SimpleButton : MonoBehaviour {
	
	public GameObject BlinkObject;
	public float BlinkTime = 0.5f;
	public int BlinkCount = 3;
	private bool _IsBlinking;
	
    public event MouseHandler OnMouseClicked, OnMouseReleased;

    void OnMouseDown()
    {
		if (OnMouseClicked != null && TheSoundApp.Instance.CanPressButtons)
		{
			OnMouseClicked();
		}
		
		// Blink the button if an object is assigned
		if (BlinkObject != null && !_IsBlinking)
		{
			StartCoroutine(BlinkButton());
		}
    }
	
	void OnMouseUp()
	{
		if (OnMouseReleased != null)
		{
			OnMouseReleased();
		}
	}

	private IEnumerator BlinkButton()
	{
		_IsBlinking = true;
		// For example, BlinkTime 0.5 and BlinkCount 3 give 6 toggles about 0.083 s apart. No wait
		// follows the last toggle, so the 5 waits take about 0.42 s.
		float blinkWaitTime = BlinkTime / (this.BlinkCount * 2);
		int count = this.BlinkCount * 2;
		
		for (int i = 0; i < count; i++)
		{
			if (BlinkObject.activeInHierarchy)
			{
				BlinkObject.SetActive(false);
			} else
			{
				BlinkObject.SetActive(true);
			}
			
			if (i < count-1)
			{
				yield return new WaitForSeconds(blinkWaitTime);
			}
		}
		BlinkObject.SetActive(false);
		_IsBlinking = false;
	}
	
	public System.Delegate[] GetMouseClickedList()
	{
		if (OnMouseClicked != null)
		{
			return OnMouseClicked.GetInvocationList();
		}
		return new System.Delegate[0];
	}
	
	public System.Delegate[] GetMouseReleasedList()
	{
		if (OnMouseReleased != null)
		{
			return OnMouseReleased.GetInvocationList();
		}
		return new System.Delegate[0];
	}
}
