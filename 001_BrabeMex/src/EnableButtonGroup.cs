using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnableButtonGroup : MonoBehaviour
{
    public List<Button> buttons;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// The chosen button is made non-interactable to mark it selected, and all others are
    /// re-enabled.
    /// </summary>
    public void EnableButton(Button enabledButton)
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].interactable = buttons[i] != enabledButton;
        }
    }
}
