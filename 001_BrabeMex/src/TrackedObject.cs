/*
 * Registers itself with MinimapRegister while enabled and reports each frame in which its
 * transform's hasChanged flag is set.
 */
using UnityEngine;

public class TrackedObject : MonoBehaviour
{
    [SerializeField] Sprite iconSprite;
    public Sprite IconSprite => iconSprite;
    public Vector2 iconSize = new Vector2(100, 100);

    void OnEnable()
    {
        MinimapRegister.RegisterTrackedObject(this);
    }

    void OnDisable()
    {
        MinimapRegister.UnregisterTrackedObject(this);
    }

    private void Update()
    {
        if (transform.hasChanged)
            MinimapRegister.TrackeObjectChanged(this);
    }
}
