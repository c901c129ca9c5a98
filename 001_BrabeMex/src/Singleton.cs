using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;
    /// <summary>
    /// Lazily finds an existing T in the scene or creates one; the first check uses Unity's
    /// overloaded null test, so a destroyed instance counts as empty.
    /// </summary>
    public static T Instance
    {
        get
        {
            // check if instance is empty
            if (instance == null)
            {
                // First search for it
                // it is already in scene?
                instance = (T)FindObjectOfType(typeof(T));

                // if there is no Instance, then just create a new one
                if (instance == null)
                {
                    // so that "instance.instance" in another script return the same "instance" object
                    GameObject T_Instance = new GameObject(typeof(T).ToString());
                    instance = T_Instance.AddComponent<T>();
                }
            }
            return instance;
        }
    }

}
