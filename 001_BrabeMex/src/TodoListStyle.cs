/*
 * Styles a list of step texts to follow a state manager's current step. While enabled it listens
 * to onStateChange; each change compares the new state with the last one it saw and moves the
 * highlight forward or back, then raises onAnyStepComplete. Going forward, the current step turns
 * bold cyan and the previous one is struck through in grey. Going back, the current step is
 * highlighted again and the one after it returns to plain white. Disabling unsubscribes and clears
 * every step's style.
 */
using UnityEngine;
using UnityEngine.Events;

public class TodoListStyle : MonoBehaviour
{
    public UnityEvent onAnyStepComplete;
    
    [SerializeField] private SetTextStyle[] steps;
    [SerializeField] private StateManager stateManager;

    private Color highLightColor = Color.cyan;
    
    /// <summary>
    /// Starts at 0, so a first change to state 0 counts as moving forward.
    /// </summary>
    private int lastState;

    [ExecuteAlways]
    private void OnEnable()
    {
        stateManager.onStateChange += NewStep;
    }

    private void OnDisable()
    {
        stateManager.onStateChange -= NewStep;
        ResetStyle();
    }

    public void ResetStyle()
    {
        foreach (var text in steps)
        {
            text.UnsetBold();
            text.UnsetStrikethrough();
            text.SetColor(Color.white);
        }
    }

    public void NewStep()
    {
        int state = stateManager.GetState;

        // Equal counts as forward, so a repeated state 2 highlights step 2 again and keeps step 1
        // crossed out.
        if (state >= lastState)
        {
            GoNext(state);
        }
        else
        {
            GoPrevious(state);
        }

        lastState = state;
        
        onAnyStepComplete?.Invoke();
    }

    private void GoPrevious(int currentState)
    {
        // State -1 means before the first step, so only step 0 loses its bold.
        if (currentState == -1)
        {
            steps[currentState + 1].UnsetBold();
            return;
        }

        // States past the last step have no text to highlight when going back.
        if (currentState >= steps.Length)
        {
            return;
        }
        
        steps[currentState].SetColor(highLightColor);
        steps[currentState].SetBold();
        steps[currentState].UnsetStrikethrough();

        if (currentState + 1 < steps.Length)
        {
            steps[currentState + 1].UnsetBold();
            steps[currentState + 1].SetColor(Color.white);
        }
    }

    private void GoNext(int currentState)
    {
        if (currentState == 0)
        {
            steps[currentState].SetBold();
            steps[currentState].SetColor(highLightColor);
            return;
        }

        // A state equal to the step count means the last step is done; with 4 steps, state 4
        // crosses out step 3 and highlights nothing.
        if (currentState == steps.Length)
        {
            steps[currentState - 1].UnsetBold();
            steps[currentState - 1].SetStrikethrough();
            steps[currentState - 1].SetColor(Color.gray);
            return;
        }
        
        // With 4 steps, state 2 makes step 2 bold cyan and step 1 plain, struck through and grey.
        steps[currentState].SetBold();
        steps[currentState].SetColor(highLightColor);
        steps[currentState - 1].UnsetBold();
        steps[currentState - 1].SetStrikethrough();
        steps[currentState - 1].SetColor(Color.gray);
    }
}
