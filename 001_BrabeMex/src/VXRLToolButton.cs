using UnityEngine;
using UnityEngine.UI;
using VXRLTool = SELSABEXTools.SELSABEXTool;
using System;

/// <summary>
/// Per-entry row in a tool selection menu. Each row knows which <see cref="VXRLTool"/>
/// it represents and exposes @ref Select to fire the menu's handler when the user picks it.
/// </summary>
public class VXRLToolButton : MonoBehaviour
{
    public Image icon;
    public VXRLTool tool;
    /// <summary>
    /// Assigned by the owning menu; with no handler, Select does nothing.
    /// </summary>
    public Action<VXRLTool> onSelect;

    /// <summary> Fires <c>onSelect</c> with the attached <see cref="tool"/>. Hook the
    /// onClick event of the <see cref="Button"/> on the same GameObject to this so
    /// the parent menu can react. </summary>
    public void Select()
    {
        // Passes the tool as currently set, so changing it later changes what Select reports.
        onSelect?.Invoke(tool);
    }
}
