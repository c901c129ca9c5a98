/*
 * A tablet event that carries one case type: SerializeData packs it into a one-element array, and
 * DeserializeData reads it back from index 0.
 */
using TelegramSystem;
using UnityEngine;
using BrabeMex.CaseSystem;
[CreateAssetMenu(fileName = "HVCaseSwitchEvent", menuName = "Tablet Scriptable Objects/HVCaseSwitchEvent")]
public class HVCaseSwitchEvent : BaseTabletEvent
{
    public HVCaseType newCaseType;
    public override object[] SerializeData()
    {
        return new object[]{newCaseType};
    }

    public override void DeserializeData(object[] data)
    {
        newCaseType = (HVCaseType)data[0];
    }
}
