// Base of scene singletons: Instance is the live T in the scene, found again once the held one is destroyed.
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;
	
	public static T Instance {
		get {
			if (_instance == null) {
				_instance = (T)FindObjectOfType(typeof(T));
			}
			return _instance;
		}
	}
}
