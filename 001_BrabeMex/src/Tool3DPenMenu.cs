/*
 * Tool menu for the 3D pen. It stores the chosen thickness, opacity and blend mode, and forwards
 * undo, finalize and color actions to the pen it is connected to. ConnectTool links the menu only
 * when the spawned object carries a ThreeD_Pen_Draw, and enables the undo and finalize buttons
 * only in that case. Disconnecting finalizes the current drawing before the base class unlinks the
 * tool.
 */
using System;
using MPUIKIT;
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BrabeMex.MiniMenu;
using BrabeMex.Startup;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using SELSABEXToolMenu = VXRLToolMenu;

public class Tool3DPenMenu : SELSABEXToolMenu
{
    public SimpleColorPicker startColor;
    public SimpleColorPicker endColor;
    [SerializeField] private Button undoButton;
    [SerializeField] private Button finalizeButton;

    [Range(1f, 10f)]
    [ReadOnly] public float storedThickness = 1f;
    [Range(0.1f, 1f)]
    [ReadOnly] public float storedOpacity = 1f;

    [ReadOnly] public SyncedLinesContainer.PenBlendMode storedBlendMode = SyncedLinesContainer.PenBlendMode.Alpha;

    public SyncedLinesContainer storedLinesContainer;

    private ThreeD_Pen_Draw ConnectedPen;
    private bool IsConnected;
    
    public override void ConnectTool(SELSABEXToolSpawned spawnedTool)
    {
        base.ConnectTool(spawnedTool);
        
        // A null tool or a tool without a pen component leaves the menu unconnected, and every pen
        // action then does nothing.
        IsConnected = spawnedTool && spawnedTool.TryGetComponent(out ConnectedPen);
        
        undoButton.interactable = IsConnected;
        finalizeButton.interactable = IsConnected;
        
        if (!IsConnected)
        {
            return;
        }

        ConnectedPen.ConnectMenu(this);
    }

    public override void DisconnectTool()
    {
        // The drawing is finalized before base disconnect, so an in-progress drawing is completed
        // rather than left open when the tool is despawned.
        if (IsConnected)
        {
            ConnectedPen.FinalizeDrawing();
        }

        base.DisconnectTool();
    }

    public void SetThickness(float Thickness)
    {
        storedThickness = Thickness;
    }

    public void SetOpacity(float Opacity)
    {
        storedOpacity = Opacity;
    }

    public void SetBlendMode(int blendMode)
    {
        // A value of 1 selects additive blending; any other integer falls back to alpha.
        storedBlendMode = blendMode == 1 ? SyncedLinesContainer.PenBlendMode.Additive : SyncedLinesContainer.PenBlendMode.Alpha;
    }

    public void SetAdditiveBlend(bool additive)
    {
        storedBlendMode = additive ? SyncedLinesContainer.PenBlendMode.Additive : SyncedLinesContainer.PenBlendMode.Alpha;
    }

    public void FinalizeDrawingButton()
    {
        if (IsConnected)
        {
            ConnectedPen.FinalizeDrawing();
        }
    }
    
    public void UndoButton()
    {
        if (IsConnected)
        {
            ConnectedPen.UndoStroke();
        }
    }
    
    public void SetEndColorToStartButton()
    {
        if (IsConnected)
        {
            ConnectedPen.SetEndColorToStart();
        }
    }
}
