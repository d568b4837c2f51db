/*
 * Drives one favorite cell in the UI: it holds that entry's VoxxData, ties two data flags to
 * matching buttons and label tints, and toggles drag-scrolling and a remove button. Awake creates
 * the data and caches the child transforms, so it must run before any setter, Show/Hide or Save
 * call. Save writes only the VoxxData object to a caller-supplied stream.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class Favorite : MonoBehaviour {
	
	/// <summary>
	/// Null until Awake runs, so both flag properties throw if used on a cell that has not woken
	/// yet.
	/// </summary>
	public VoxxData VoxxData {get; private set;}
	private Transform _removeFavoriteCellBtn = null;
	private Transform _background = null;
	private Transform _newestVoxxBtn = null;
	private Transform _newestVoxxBtnText = null;
	private Transform _reVoxxBtn = null;
	private Transform _reVoxxBtnText = null;
	public byte[] clipData;
	public AudioClip clip;

	public Transform Background {
		get {
			return _background;
		}
	}

	public bool GetNewestVoxxFromUserEnabled {
		get {
			return VoxxData.GetNewsestVoxxFromUserEnabled;
		}
		// Keeps three things in step: the stored flag, whether the button accepts input, and the
		// label tint (white when on, grey when off).
		set {
			VoxxData.GetNewsestVoxxFromUserEnabled = value;
			_newestVoxxBtn.GetComponent<UIButton>().isEnabled = value;
			if(value)
				_newestVoxxBtnText.GetComponent<UISprite>().color = Color.white;
			else
				_newestVoxxBtnText.GetComponent<UISprite>().color = Color.grey;
		}
	}

	public bool ReVoxxEnabled {
		get {
			return VoxxData.RevoxxEnabled;
		}
		set {
			VoxxData.RevoxxEnabled = value;
			_reVoxxBtn.GetComponent<UIButton>().isEnabled = value;
			if(value)
				_reVoxxBtnText.GetComponent<UISprite>().color = Color.white;
			else
				_reVoxxBtnText.GetComponent<UISprite>().color = Color.grey;
		}
	}

	/// <summary>
	/// FindChild searches direct children by name only; if "NewestVoxxButton" or
	/// "GetRandomReplyButton" is missing, the next lookup throws on null.
	/// </summary>
	private void Awake () {
		VoxxData = new VoxxData();
		_removeFavoriteCellBtn = gameObject.transform.FindChild ("RemoveCellBtn");
		_background = gameObject.transform.FindChild ("Background");
		_newestVoxxBtn = gameObject.transform.FindChild("NewestVoxxButton");
		_newestVoxxBtnText = _newestVoxxBtn.transform.FindChild("NewestTxt");
		_reVoxxBtn = gameObject.transform.FindChild("GetRandomReplyButton");
		_reVoxxBtnText = _reVoxxBtn.transform.FindChild("ReVoxxTxt");

	}

	
	/// <summary>
	/// The caller owns the formatter and stream; clip and clipData are not written.
	/// </summary>
	public void Save (BinaryFormatter bf, FileStream f) {
		bf.Serialize(f, VoxxData);
	}
	
	public void DisableScrolling () {
		// Without the includeInactive argument, inactive children are skipped and keep their
		// current scroll state.
		UIDragScrollView[] views = gameObject.transform.GetComponentsInChildren<UIDragScrollView>();
		foreach (UIDragScrollView view in views) {
			view.enabled = false;
		}
	}
	
	public void EnableScrolling () {
		UIDragScrollView[] views = gameObject.transform.GetComponentsInChildren<UIDragScrollView>();
		foreach (UIDragScrollView view in views) {
			view.enabled = true;
		}
	}
	
	public void ShowRemoveCellBtn () {
		Color color = Color.white;
		color.a = 1;
		// Hides by setting alpha rather than deactivating, so the object stays active.
		_removeFavoriteCellBtn.GetComponent<UISprite>().color = color;
	}
	
	public void HideRemoveCellBtn () {
		Color color = Color.white;
		color.a = 0;
		_removeFavoriteCellBtn.GetComponent<UISprite>().color = color;
	}

	/// <summary>
	/// Returns the cell to its idle look: remove button invisible, scrolling on again.
	/// </summary>
	public void Reset () {
		HideRemoveCellBtn();
		EnableScrolling();
	}

}
