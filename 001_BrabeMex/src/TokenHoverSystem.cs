using Autohand;
using Autohand.Demo;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.ARFoundation;

/// <summary>
/// Walks the player through tokens in array order: only interactable tokens are highlighted by
/// distance to the right hand, and completing one unlocks the next.
/// </summary>
public class TokenHoverSystem : MonoBehaviour
{

    [SerializeField] private XRHandControllerLink rightHandControllerLink;
    [SerializeField] private Hand rightHand;

    private int currentTokenIndex = 0;
    
    [SerializeField] private Token[] tokens;

    private Transform[] tokenTransforms;
    private Token currentlyHighlightedToken;
    private Token currentlySelectedToken;

    private CommonButton grabButton;
    private CommonButton squeezeButton;
    
    private Transform currentClosestTokenTransform;

    void Start()
    {
        // Create a list to hold all the positions of the tokens in the scene in the order they were assigned in the array.
        tokenTransforms = new Transform[tokens.Length];
        for (int i = 0; i < tokens.Length; i++)
        {
            tokenTransforms[i] = tokens[i].transform;
        }
        grabButton = rightHandControllerLink.grabButton;
        squeezeButton = rightHandControllerLink.squeezeButton;

        foreach(Token token in tokens)
        {
            token.OnPrint += SetNextTokenInteractable;
        }

        // Only the first token starts interactable; the rest unlock one by one as earlier ones
        // complete.
        tokens[currentTokenIndex].isInteractable = true;
        tokens[currentTokenIndex].arrowObject.SetActive(true);
    }

    void Update()
    {
        // Sets the closest token transform to be highlighted
        SetClosestToken();
        // Checks if the button is pressed to select the right token
        CheckSelectToken();
    }

    private void SetClosestToken()
    {
        // Cache the closest token and the distance to the closest token.
        // Uses the tokenTransforms list and loops through it to calculate the distance from the right hand to each token.
        // Once it's done, it will have the 2 fields filled with the closest Transform and its distance.

        Transform closestTokenTransform = null;
        
        // Set best distance to max value, closest target will be determined by looking through the array.
        float bestDistance = float.PositiveInfinity;

        // Calculate distance between the right hand and each token.
        Vector3 position = rightHand.transform.position;
        // Keep a count for the amount of active tokens.
        int tokenCount = 0; // keep track of the number of tokens
        for (int i = 0; i < tokenTransforms.Length; i++)
        {
            if (tokens[i].isInteractable == true)
            {
                Vector3 directionToTarget = tokenTransforms[i].position - position;
                float dSqrToTarget = directionToTarget.sqrMagnitude;
                // Compares squared distances, which orders tokens the same as true distance
                // without the square root.
                if (dSqrToTarget < bestDistance)
                {
                    bestDistance = dSqrToTarget;
                    closestTokenTransform = tokenTransforms[i];
                }
                tokenCount++; // increment the token count
            }
        }

        // Check if the closest token is different than the previous one.
        if (tokenCount > 0) // Use the token count instead of tokenTransforms.Length
        {
            Debug.LogError("Interactable Count > 0");
            if (closestTokenTransform != currentClosestTokenTransform)
            {
                Debug.LogError("Best Target != closest");
                if (closestTokenTransform.GetComponent<Token>().isInteractable)
                {
                    Debug.LogError("Best Target is interactable");
                    // Check if there is already a closest token transform assigned
                    if (currentClosestTokenTransform != null)
                    {
                        // Unhighlight the current closest token
                        currentClosestTokenTransform
                            .GetComponent<Token>()
                            .UnHighlightToken();
                    }
                    // Assign the new closest token
                    currentClosestTokenTransform = closestTokenTransform;
                    // Highlight closest token 
                    HighlightClosestToken();
                }
                
            }
        }
    }

    /// <summary>
    /// Earlier tokens stay interactable, so the player can still return to them.
    /// </summary>
    private void SetNextTokenInteractable()
    {
        // Only completing the current token advances the sequence.
        bool completedCurrentToken = currentlySelectedToken == tokens[currentTokenIndex];

        // Turn off the highlight particle and the currently selected token
        DeselectCurrentToken();

        if (!completedCurrentToken)
        {
            return;
        }
        
        // Turns off the active arrow of the previously selected token.
        tokens[currentTokenIndex].arrowObject.SetActive(false);
        // Check if there are more tokens in the array
        if (currentTokenIndex < tokens.Length - 1)
        {
            // Increment the token index
            currentTokenIndex += 1;
            
            // Set the next token in the array to interactable
            tokens[currentTokenIndex].isInteractable = true;
            
            // Turns on the arrow of the next active token
            tokens[currentTokenIndex].arrowObject.SetActive(true);
            // Cleared so the next frame's search highlights the new closest token again.
            currentClosestTokenTransform = null;
        }
    }
    
    private void HighlightClosestToken()
    {
        // Get the Token component on the currentClosestTokenTransform
        currentlyHighlightedToken = currentClosestTokenTransform
            .GetComponent<Token>();

        currentlyHighlightedToken.HighlightToken();
    }

    // Selects the highlighted token when the right hand grab and squeeze buttons are pressed
    private void CheckSelectToken()
    {
        // If there are 0 devices detected, it will not poll the value
        if (rightHandControllerLink.Devices().Count > 0)
        {
            // If these two buttons are pressed at the same time
            if (rightHandControllerLink.Devices()[0].TryGetFeatureValue(XRHandControllerLink.GetCommonButton(grabButton), out bool isPressedGrab) && isPressedGrab)
            {
                if (rightHandControllerLink.Devices()[0].TryGetFeatureValue(XRHandControllerLink.GetCommonButton(squeezeButton), out bool isPressedSqueeze) && isPressedSqueeze)
                {
                    // Select the highlighted token
                    SelectToken();
                }
            }
        }
    }
    
    // Selects the closest token and assigns the currentlySelectedToken to it if it is not already selected.
    private void SelectToken()
    {
        // Holding the buttons over several frames reselects nothing once the token is already
        // selected.
        if (currentlySelectedToken != currentlyHighlightedToken)
        {
            if (currentlySelectedToken != null)
            {
                DeselectCurrentToken();
            }
            currentlySelectedToken = currentlyHighlightedToken;
            currentlyHighlightedToken.SelectToken();
        }
    }

    /// <summary>
    /// Expects a selected token; currentlySelectedToken is dereferenced directly.
    /// </summary>
    public void DeselectCurrentToken()
    {
        currentlySelectedToken.DeselectToken();
        currentlySelectedToken = null;
        
        // Reset the closest token to begin the highlight process for the next new closest token.
        currentClosestTokenTransform = null;
    }
}
