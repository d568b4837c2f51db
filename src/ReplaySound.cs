/*
 * Runs a replay button that plays Source after a half-second pause and pulses the button's alpha
 * while pulsing is allowed. Start subscribes to the click and launches an endless GlowFade
 * coroutine that reads _CanFade and _FadeIn each frame.
 */
using UnityEngine;
using System.Collections;

public class ReplaySound : MonoBehaviour {
	
	public AudioSource Source = null;
	public SimpleButton ReplayButton = null;
	private Renderer _Button = null;
	private bool _CanFade = false;
	/// <summary>
	/// Picks the pulse direction: true brightens toward 1, false dims toward MinimumFade.
	/// </summary>
	private bool _FadeIn = false;
	public float FadeSpeed = 0.5f;
	public float MinimumFade = 0.3f;

	private void Start () {
		ReplayButton.OnMouseClicked += OnReplayClicked;
		_Button = ReplayButton.transform.FindChild ("Button").GetComponent<Renderer>();
		HideButton ();
		StartCoroutine("GlowFade");
	}

	public void ShowButton () {
		_CanFade = true;
	}

	public void HideButton () {
		_Button.material.color = Color.white;
		_CanFade = false;
	}
	

	private void OnReplayClicked () {
		Singleton<SoundManager>.Instance.PlaySound(SoundManager.SoundType.Tap);
		if (Source.clip != null) {
			StartCoroutine(BlinkButton());
		}
	}

	/// <summary>
	/// Stops the pulse during the wait, then turns it on afterwards even if HideButton was called
	/// meanwhile.
	/// </summary>
	private IEnumerator BlinkButton () {
		_CanFade = false;
		yield return new WaitForSeconds(0.5f);
		Source.Play ();
		_CanFade = true;
	}
	

	/// <summary>
	/// With FadeSpeed 0.5 and MinimumFade 0.3, a dim from 1 to 0.3 takes 0.7 / 0.5 = 1.4 s and the
	/// rise back another 1.4 s.
	/// </summary>
	private IEnumerator GlowFade () {
		while(true) {
			_FadeIn = true;
			Color prevCol = _Button.material.color;
			prevCol.a = 0.0f;
			while(_CanFade)	{
				Color col = new Color(prevCol.r, prevCol.g, prevCol.b, 1.0f);
				while(!_FadeIn) {
					col.a -= Time.deltaTime * FadeSpeed;
					yield return 0;
					if(col.a < MinimumFade || !_CanFade) {
						_FadeIn = true;
						col.a = MinimumFade;
						break;
					}
					_Button.material.color = col;
				}
				while(_FadeIn) {
					col.a += Time.deltaTime * FadeSpeed;
					yield return 0;
					if(col.a > 1.0f || !_CanFade) {
						_FadeIn = false;
						col.a = 1.0f;
						break;
					}
					_Button.material.color = col;
				}
				_Button.material.color = col;
				yield return 0;
			}
			// prevCol had alpha set to 0, so while pulsing is off the button is held fully
			// transparent every frame.
			_Button.material.color = prevCol;
			yield return 0;
		}
	}
}
