/*
 * On each enable, this places the object relative to Player. It goes distanceMultiplier units
 * along the player's forward, at the player's height plus heightOffset. With OnlyAdjustHeight set,
 * it goes to the player's position shifted by heightOffset instead. It does nothing without a
 * Player.
 */
using UnityEngine;
using UnityEngine.Scripting;

public class PositionOnEnable : MonoBehaviour
{
    [Tooltip("Positional Reference")]
    public Transform Player;
    public float distanceMultiplier = 2f;
    public float heightOffset = -1;
    public bool OnlyAdjustHeight = false;
    private void OnEnable()
    {
        if (Player != null)
        {
            if (OnlyAdjustHeight)
            {
                var pos = Player.position;
                pos.y += heightOffset;
                transform.position = pos;
                return;
            }
            
            var origin = Player.position + Player.forward * distanceMultiplier;
            // Forward can tilt, so the height is taken from the player and not from the offset
            // point.
            origin.y = Player.position.y + heightOffset;
            transform.position = origin;

        }
    }
}
