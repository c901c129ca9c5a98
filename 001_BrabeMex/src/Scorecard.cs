using System.Collections.Generic;
using UnityEngine;

public class Scorecard : MonoBehaviour
{
    /// <summary>
    /// ScorecardData lacks [Serializable], so Unity does not serialize this list or show it in the
    /// Inspector.
    /// </summary>
    public List<ScorecardData> scorecards;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

public class ScorecardData
{
    public int revenueGrowth;
    public int customerService;
}
