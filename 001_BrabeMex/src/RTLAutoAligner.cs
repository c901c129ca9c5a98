using TMPro;
using RTLTMPro;
using UnityEngine;

/// <summary>
/// Drop this on an RTLTextMeshPro (and its input field, if present) to auto-align based on current text.
/// Sets isRightToLeftText and alignment (Right when RTL, Left otherwise) on enable and whenever text changes.
/// </summary>
public class RTLAutoAligner : MonoBehaviour
{
    [Tooltip("If not set, this script will try to find an RTLTextMeshPro on this object (or from an input field).")]
    [SerializeField] private RTLTextMeshPro rtlTextMeshPro;

    private TMP_InputField _tmpInputField;

    private void OnEnable()
    {
        CacheComponents();
        ApplyAlignmentFromCurrentText();

        // The TMP event fires for every text object, so the handler filters by the tracked
        // component.
        TMPro_EventManager.TEXT_CHANGED_EVENT.Add(HandleTMPTextChanged);

        if (_tmpInputField != null)
        {
            _tmpInputField.onValueChanged.AddListener(HandleInputValueChanged);
        }
    }

    private void OnDisable()
    {
        TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(HandleTMPTextChanged);

        if (_tmpInputField != null)
        {
            _tmpInputField.onValueChanged.RemoveListener(HandleInputValueChanged);
        }
    }

    private void CacheComponents()
    {
        // Searches inactive parents too, so an input field found here can supply the RTL text
        // component.
        _tmpInputField = GetComponentInParent<TMP_InputField>(true);

        // If we don't have a direct RTL component, try to get it from the input field.
        if (rtlTextMeshPro == null && _tmpInputField != null)
        {
            rtlTextMeshPro = _tmpInputField.textComponent as RTLTextMeshPro;
        }

        // Fallbacks
        if (rtlTextMeshPro == null)
        {
            rtlTextMeshPro = GetComponent<RTLTextMeshPro>();
        }

        if (rtlTextMeshPro == null)
        {
            rtlTextMeshPro = GetComponentInChildren<RTLTextMeshPro>(true);
        }
    }

    private void HandleTMPTextChanged(Object changedObject)
    {
        // Only react to the RTLTextMeshPro we are tracking
        if (rtlTextMeshPro == null || changedObject != rtlTextMeshPro) return;
        ApplyAlignmentFromCurrentText();
    }

    private void HandleInputValueChanged(string _)
    {
        ApplyAlignmentFromCurrentText();
    }

    private void ApplyAlignmentFromCurrentText()
    {
        if (rtlTextMeshPro == null) return;

        // A single Arabic or Hebrew character anywhere in the text makes the whole block
        // right-aligned.
        bool isRtl = TextUtility.IsRightToLeft(rtlTextMeshPro.text);
        rtlTextMeshPro.isRightToLeftText = isRtl;
        rtlTextMeshPro.alignment = isRtl
            ? TextAlignmentOptions.TopRight
            : TextAlignmentOptions.TopLeft;
    }
}
