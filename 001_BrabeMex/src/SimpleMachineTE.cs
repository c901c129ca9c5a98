using UnityEngine;

/// <summary>
/// Task evaluator with no behaviour of its own.
/// </summary>
public class SimpleMachineTE : TaskEvaluator
{

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
