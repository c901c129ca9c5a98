/*
 * Keeps the first instance of this component alive across scene loads at the scene root with a
 * reset transform. Any later instance destroys its own GameObject.
 */
using UnityEngine;
namespace BrabeMex.Startup
{
    public class LabsDontDestroyOnLoad : MonoBehaviour
    {
        public static LabsDontDestroyOnLoad Instance;
        public VXRLOtherDDOLData OtherData;

        void Awake()
        {
            if (!Instance)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
                return;
            }
            // DontDestroyOnLoad only works on root objects, so the object is detached first.
            transform.parent = null;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            DontDestroyOnLoad(this);
        }
    }
}
