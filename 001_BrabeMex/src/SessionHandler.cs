/*
 * Holds a scenario ID with maximum and pass scores; no behaviour of its own.
 */
using UnityEngine;

public class SessionHandler : MonoBehaviour
{
    public string scenarioID;
    public float maximumScore;
    public float passScore;
}
