/*
 * Serializable carrier kinds, with Other at 2 after the two named carriers.
 */
using UnityEngine;

[System.Serializable]
public enum CarrierType
{
    IntegratedCarrier,
    FreightForwarder,
    Other
}
