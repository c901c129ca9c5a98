/*
 * Holds two inspector-set endpoint transforms and caches the required Slider on Start for other
 * code to read.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class MenuSlider : MonoBehaviour
{
    public Transform startPoint;
    public Transform endPoint;
    [HideInInspector] public Slider slider;

    void Start()
    {
        slider = GetComponent<Slider>();
    }
}
