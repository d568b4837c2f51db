/*
 * Exposes a static ForceToSpeaker method whose body is empty, so calling it has no effect.
 */
using UnityEngine;

public class iPhoneSpeaker : MonoBehaviour
{	

	public static void ForceToSpeaker() { }		
	
}
