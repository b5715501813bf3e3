using UnityEngine;

public abstract class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    /// <summary>
    /// Returns the first instance of type <typeparamref name="T"/> found in the scene.
    /// </summary>
    public static T Instance
    {
        get
        {
            // The lookup is cached. A destroyed instance compares equal to null, so it is searched
            // for again. Returns null if none exists.
            if (_instance == null)
            {
                _instance = (T)FindObjectOfType(typeof(T));
            }

            return _instance;
        }
    }
}
