/*
 * Serializable UnityEvent subclasses for float, Vector3, Quaternion and int payloads, plus a
 * serializable float paired with a value that code can only read.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SolreTix
{
    [System.Serializable] public class FloatEvent : UnityEvent<float> { }
    [System.Serializable] public class Vector3Event : UnityEvent<Vector3> { }
    [System.Serializable] public class QuaternionEvent : UnityEvent<Quaternion> { }
    [System.Serializable] public class IntEvent : UnityEvent<int> { }

    [System.Serializable]
    public class FloatPair<T>
    {
        [SerializeField] float _float;
        [SerializeField] T value;

        public float Float => _float;
        public T Value => value;

    }

    [System.Serializable]
    public class FloatString : FloatPair<string>{}
}
