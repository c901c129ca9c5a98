/*
 * Mirrors a dropdown choice onto a set of toggles, turning on only the toggle at that index.
 */
using UnityEngine.UI;
using UnityEngine;

public class DropDownToToggle : MonoBehaviour
{
    public Toggle[] toggles;

    public void OnDropDownValueChanged(int index)
    {
        // An index equal to the toggle count passes this guard and switches every toggle off.
        if (toggles.Length == 0 || index > toggles.Length)
        {
            return;
        }

        for (var i = 0; i < toggles.Length; ++i)
        {
            toggles[i].isOn = i == index;
        }
    }
}
