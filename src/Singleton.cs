using UnityEngine;

// Inherit from this base class to create a singleton.
// e.g. public class MyClassName : Singleton<MyClassName> {}
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

    private static readonly object SyncRoot = new Object();
	private static volatile T instance;

	/// <summary>
	/// Keeps the instance alive across scene loads; subclasses that override Start must call base.
	/// </summary>
	public virtual void Start()
	{
		DontDestroyOnLoad (gameObject);
	}

    /// <summary>
    /// Access singleton instance through this propriety.
    /// </summary>
    public static T Instance {
        get {
			// Double-checked lock: search the scene first, and create a new GameObject only if
			// none exists.
			if(instance == null)
			{
				lock(SyncRoot)
				{
					if (instance == null)
					instance = (T)FindObjectOfType(typeof(T));
					
					if (instance == null) {
						instance = new GameObject(typeof(T).Name).AddComponent(typeof(T)) as T;
				    }
				}
			}
			return instance;
		}
    }
}
