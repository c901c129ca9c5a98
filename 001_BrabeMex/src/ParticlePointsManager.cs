/*
 * Pools floating points labels: Start hides each one and marks it free, and each label's
 * completion event marks it free again. AddPoints adds to a running total and plays the amount on
 * a label taken from GetAvailablePointsUI.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticlePointsManager : MonoBehaviour
{
    [SerializeField] private List<ParticlePointsUI> pointsUIInstances = new List<ParticlePointsUI>();

    private Queue<ParticlePointsUI> availableUIQueue = new Queue<ParticlePointsUI>();
    private Dictionary<ParticlePointsUI, bool> activeUIs = new Dictionary<ParticlePointsUI, bool>();

    private int totalPoints = 0;

    private void Start()
    {
        foreach (var ui in pointsUIInstances)
        {
            ui.gameObject.SetActive(false);
            availableUIQueue.Enqueue(ui);
            activeUIs[ui] = false;

            ui.OnAnimationComplete += () => MarkAsAvailable(ui);
        }
    }

    public void AddPoints(int points, Transform targetTransform)
    {
        totalPoints += points;

        var pointsUI = GetAvailablePointsUI();
        pointsUI.PlayAnimation(targetTransform, points);
    }

    /// <summary>
    /// The first free label in list order wins. When all are busy, the queue head is reused
    /// mid-animation and moved to the back, so with A, B and C busy, A is returned and the queue
    /// becomes B, C, A.
    /// </summary>
    private ParticlePointsUI GetAvailablePointsUI()
    {
        foreach (var pointsUI in pointsUIInstances)
        {
            if (!activeUIs[pointsUI])
            {
                activeUIs[pointsUI] = true;
                return pointsUI;
            }
        }

        var oldestUI = availableUIQueue.Dequeue();
        activeUIs[oldestUI] = true;
        availableUIQueue.Enqueue(oldestUI);
        return oldestUI;
    }

    private void MarkAsAvailable(ParticlePointsUI pointsUI)
    {
        activeUIs[pointsUI] = false;
    }
}
