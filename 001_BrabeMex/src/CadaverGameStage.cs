/*
 * Holds a settable rep target value on a scene object.
 */
using UnityEngine;

public class CadaverGameStage : MonoBehaviour
{
    public int repTarget { get; set; }
}
