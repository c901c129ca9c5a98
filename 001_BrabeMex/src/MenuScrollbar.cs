/*
 * Holds two inspector-set endpoint transforms and caches the required Scrollbar on Start for other
 * code to read.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Scrollbar))]
public class MenuScrollbar : MonoBehaviour
{
    public Transform startPoint;
    public Transform endPoint;
    [HideInInspector] public Scrollbar scrollbar;

    void Start()
    {
        scrollbar = GetComponent<Scrollbar>();
    }
}
