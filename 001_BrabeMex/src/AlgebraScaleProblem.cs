/*
 * Attaches debug logging to a scale's balanced, left-takeover and right-takeover events when it
 * starts, alongside inspector flags for hiding and blocking sides.
 */
using UnityEngine;


public class AlgebraScaleProblem : MonoBehaviour
{
    [SerializeField]
    private AlgebraScale scale;

    [SerializeField]
    private bool hideBalance, hideLeft, hideRight, blockLeft, blockRight;

    void Start()
    {
        scale.onBalanced += () => Debug.Log("Balanced");
        scale.onLeftTakeover += () => Debug.Log("Left Takeover");
        scale.onRightTakeover += () => Debug.Log("Right Takeover");
    }

}
