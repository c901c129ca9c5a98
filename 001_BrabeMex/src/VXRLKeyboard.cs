/*
 * Runs an on-screen keyboard that types into one NewVXRLInputField at a time. Connecting a field
 * is asynchronous: it waits frame by frame, showing secondaryLoading, until the base keyboard
 * reports it is initialised. A newer connect request cancels any pending one. Assigning the
 * connected field shows or hides the key sections. Key presses append their output to the field's
 * text, and a non-empty key switches caps lock from On back to Off.
 */
using UnityEngine;
using TMPro;
using System;
using System.Threading.Tasks;
using System.Threading;


/// <summary>
/// A prefab that you can slide in an input field
/// </summary>
public class VXRLKeyboard : VXRLKeyboard_Base
{
    NewVXRLInputField _connectedField;



    /// <summary>
    /// BackspaceLetGo runs first, even when no field is connected.
    /// </summary>
    protected override void KeyClicked(string keyOutput)
    {
        BackspaceLetGo();

        if (!connectedField)
            return;

        // Only the On state is cleared, so it lasts for one typed key. Empty outputs leave it set.
        if (!string.IsNullOrEmpty(keyOutput))
        {
            if (capsLockMode == CapsLockMode.On)
                capsLockMode = CapsLockMode.Off;
        }

        connectedField.SetText(connectedField.InputFieldText + keyOutput, true);
    }

    #region Interactivity
    /// <summary>
    /// Uses Unity's object-to-bool conversion, so this is false for null and for a destroyed field.
    /// </summary>
    public bool IsKeyboardActive => connectedField;
    NewVXRLInputField connectedField
    {
        get => _connectedField; 
        set
        {
            _connectedField = value;

            foreach (var section in sectionObjects)
            {
                // A section is shown only when a field is connected and the section is not marked
                // beginDisabled. Setting null hides them all.
                section.gameObject.SetActive(_connectedField && !section.beginDisabled);
            }
        }
    }
    public void DisconnectInputField()
    {
        ConnectInputFieldToKeyboard(null);
    }

    CancellationTokenSource _connectingCts;
    Task _connectingTask;
    public void ConnectInputFieldToKeyboard(NewVXRLInputField field)
    {
        BackspaceLetGo();

        // The previous field is deselected only when switching to another non-null field.
        // Disconnecting with null leaves its selection state alone.
        if (connectedField && field)
        {
            connectedField.DeselectInputField();
        }

        // Cancels any connect still waiting, so only the latest request can take effect.
        if (_connectingCts != null)
        {
            _connectingCts.Cancel();
            _connectingCts.Dispose();
            _connectingCts = null;
        }
        
        if (field)
        {
            _connectingCts = new CancellationTokenSource();
            _connectingTask = ConnectingToKeyboardAsync(field, _connectingCts.Token);
        }
        else
        {
            // Before initialisation, a null request sets nothing. The cancellation above still
            // stops any pending connect.
            if (_isInitialized)
                connectedField = field;
        }
    }

    /// <summary>
    /// If the keyboard is already initialised, the loop is skipped and the field is assigned during
    /// the calling frame.
    /// </summary>
    async Task ConnectingToKeyboardAsync(NewVXRLInputField field, CancellationToken ct)
    {
        while (!_isInitialized)
        {
            if (ct.IsCancellationRequested)
                return;

            secondaryLoading.gameObject.SetActive(true);
            await Awaitable.NextFrameAsync();
        }

        secondaryLoading.gameObject.SetActive(false);

        connectedField = field;
    }

    #endregion

    protected override void Backspace()
    {
        if (!connectedField)
            return;

        // Skips the call when the text is already empty.
        if (connectedField.InputFieldText.Length <= 0)
            return;

        connectedField.Backspace();
    }

    public override void ClearAll()
    {
        connectedField.SetText("", true);
    }

    public void EnterKey()
    {
        connectedField.EnterKey();
    }
}
