using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the record of each lifting trial in the nutrition game: what the cadaver ate and how many
/// reps it lifted. A trial opens with the first food or rep after the last one closed, and closes
/// when the timer finishes.
/// </summary>
public class Trials : MonoBehaviour
{
    [System.Serializable]
    public class Trial
    {
        public List<FoodSource> foodsEaten = new List<FoodSource>();
        public float energyEaten;
        public int reps;
    }

    public List<Trial> completedTrials = new List<Trial>();
    private Trial currentTrial;

    private Trial CurrentTrial
    {
        get
        {
            if (currentTrial == null) currentTrial = new Trial();
            return currentTrial;
        }
    }

    public void OnDigestion(FoodSource food)
    {
        CurrentTrial.foodsEaten.Add(food);
        CurrentTrial.energyEaten += food.energyTotal;
    }

    public void OnRep()
    {
        CurrentTrial.reps++;
    }

    public void OnTimerFinished()
    {
        completedTrials.Add(CurrentTrial);
        currentTrial = null;
    }
}
