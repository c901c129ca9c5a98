/*
 * Asset holding the same authoring fields as AlgebraScaleObject: name, unit, a fixed mass or a
 * mass range, a mass curve and the custom rigidbody mass flag. Only the unit is readable from
 * code, through GetUnit; the other private fields are serialized for the inspector.
 */
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(menuName = "BrabeMex/Algebra/New AlgebraScaleObjectData")]
public class AlgebraScaleObjectData : ScriptableObject
{
    public string objectName;
    public bool useMassRange;
    [SerializeField] private AlgebraScaleObject.Unit unit;
    
    [SerializeField, HideIf("useMassRange")] private float unscaledMass;
    
    [ShowIf("useMassRange")] public Vector2 massRange = new Vector2(.5f, 1f);

    [Tooltip(
        "Check if you wish to set the rigidbody mass manually. Useful for faking mass of scaled objects")]
    [SerializeField, ShowIf("scaleWithMass")] private AnimationCurve massScaleCurve = new AnimationCurve();

    [SerializeField, ShowIf("useMassRange")] private bool scaleWithMass;
    [SerializeField] private bool useCustomRigidbodyMass;

    public AlgebraScaleObject.Unit GetUnit
    {
        get { return unit; }
    }
}
