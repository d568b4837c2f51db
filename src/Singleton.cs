using UnityEngine;

/// <summary>
/// Base class for the one-per-scene managers. Instance is the scene's T; when there is none, or
/// after that object has been destroyed, a new object named after T is made with a T on it.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	protected Singleton() {}

	public static T Instance
	{
		get
		{
			// A destroyed object compares equal to null, so a new instance is found or made.
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(T)) as T;

				if (_instance == null)
				{
					GameObject singleton = new GameObject(typeof(T).Name);
					_instance = singleton.AddComponent<T>();
				}
			}
			return _instance;
		}
	}
}
