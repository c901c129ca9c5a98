/*
 * Writes frames per second, computed as one over the last frame time, into this object's text.
 */
using UnityEngine;

using TMPro;

public class FrameRate : MonoBehaviour
{
    private TextMeshProUGUI text;

    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    void Update()
    {
        text.text = ((1 / Time.deltaTime).ToString());
    }
}
