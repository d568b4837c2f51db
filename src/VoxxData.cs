using System;
using UnityEngine;

/// <summary>
/// The saved record of a favourite: whose sound it is, its id, its name and the button states from
/// the server. The clip is kept in memory only.
/// </summary>
[Serializable]
public class VoxxData
{
	public string UserId;
	public string VoxxId;
	public string Name;

	public bool GetNewsestVoxxFromUserEnabled;
	public bool RevoxxEnabled;

	[NonSerialized] public AudioClip clip;
}
