using UnityEngine;

/// <summary>
/// Scales the BoxCollider proportionally to the RectTransform (attach to the RectTransform object).
/// </summary>
[ExecuteAlways]
[RequireComponent(typeof(BoxCollider), typeof(RectTransform))]
public class BoxRectScaler : MonoBehaviour
{
    [SerializeField] private float scale = 1;

    private BoxCollider _box;
    private RectTransform _rect;
        
    /// <summary>
    /// ExecuteAlways: this also runs in the editor, so the collider follows panel resizes while
    /// editing.
    /// </summary>
    void Update()
    {
        if (!_box)
            _box = GetComponent<BoxCollider>();
        if (!_rect)
            _rect = GetComponent<RectTransform>();
            
        if (!_box || !_rect)
            return;
            
        // rect.rect.size gives width & height in local scaled units
        var r = _rect.rect.size;
            
        // keep Z at whatever it was in the collider
        _box.size = new Vector3(
            r.x * scale,
            r.y * scale,
            _box.size.z
        );
    }
}
