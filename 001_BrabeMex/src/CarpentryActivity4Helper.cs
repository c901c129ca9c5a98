/*
 * Caches the PlacePoint component on the same object during Awake.
 */
using Autohand;
using OldQuiz;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public class CarpentryActivity4Helper : MonoBehaviour
{
    private PlacePoint placePoint;

    private void Awake()
    {
        placePoint = GetComponent<PlacePoint>();

    }

    public void CheckFalse(Grabbable grabbable)
    {
    }
}
