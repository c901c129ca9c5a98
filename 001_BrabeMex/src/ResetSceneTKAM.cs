/*
 * Returns the scene to its starting state: chapter tracking back to 1, completion UI hidden,
 * welcome UI shown and the local player teleported to the spawn point.
 */
using UnityEngine;

public class ResetSceneTKAM : MonoBehaviour
{
    [SerializeField]
    private IndicatorManager indicatorManager;

    [SerializeField]
    private GameObject welcomeUI;

    [SerializeField]
    private GameObject completeUI;

    [SerializeField]
    private Transform SpawnTransform;

    private void Awake()
    {
    }

    public void ResetScene()
    {
        indicatorManager.ResetChapter();
        completeUI.SetActive(false);
        welcomeUI.SetActive(true);
        LocalPlayerManager.GetInstance.Teleporter.TeleportPlayer(SpawnTransform);
    }
}
