/*
 * UI entry that shows a Warning's text and counts the seconds it stays active, resetting on enable
 * and disable; CanDisable reports when that count passes the warning's minimum display time.
 */
using TMPro;
using UnityEngine;

public class WarningMessage : MonoBehaviour
{
    Warning warning;
    [SerializeField] TextMeshProUGUI text;

    public float dispayTime = 0;

    public bool CanDisable() => dispayTime > warning.minDisplayTime;
    public bool Active { get => gameObject.activeSelf; set => gameObject.SetActive(value); }
    public Warning Warning
    {
        get => warning;
        set
        {
            warning = value;
            Text = warning.message;
        }
    }
    string Text { get => text.text; set => text.text = value; }

    void OnEnable() => dispayTime = 0;
    void Update() => dispayTime += Time.deltaTime;
    void OnDisable() => dispayTime = 0;
}
