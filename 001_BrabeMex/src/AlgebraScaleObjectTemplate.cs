/*
 * Asset pairing an object name with a mass value.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "BrabeMex/Algebra/Create New Scale Object Template")]
public class AlgebraScaleObjectTemplate : ScriptableObject
{
    public string objectName;
    public float mass;
}
