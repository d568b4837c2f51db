/*
 * Exposes a ShowPopup(bool) method whose body, like Start, is empty.
 */
using UnityEngine;

public class FollowPopup : MonoBehaviour {

	void Start ()
	{
	}
	
	public void ShowPopup(bool pShow)
	{
		
	}
}
