/*
 * Only holds a prefab reference set in the inspector; its Awake runs no code.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Autohand;

public class InitializeFingers : MonoBehaviour
{
    [SerializeField] GameObject refPrefab;

    void Awake()
    {

    }
}
