/*
 * Keeps the player and avatar anchor points and an avatar-sitting flag on one static instance; any
 * later duplicate removes only its own component.
 */
using UnityEngine;

public class ScenarioAnchorManager : MonoBehaviour
{
    public static ScenarioAnchorManager Instance { get; private set; }

    [Header("Player and Avatar Anchor Points")]
    public ExperienceAnchorPoint playerAnchor;
    public ExperienceAnchorPoint avatarAnchor;
    public bool avatarIsSitting = false;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }
}
