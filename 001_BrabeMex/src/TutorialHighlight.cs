/*
 * On start, gives every mesh renderer of each listed button the highlight material if that
 * button's Highlight flag is set, otherwise the default material. The nested serializable
 * ControllerButton groups a title, its renderers and the flag so the list can be edited in the
 * inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialHighlight : MonoBehaviour
{
    [SerializeField] List<ControllerButton> ControllerButtons;
    [SerializeField] Material DefaultMaterial;
    [SerializeField] Material HighlightMaterial;

    /// <summary>
    /// Runs once, so changing a Highlight flag later does not repaint the buttons.
    /// </summary>
    private void Start()
    {
        foreach (ControllerButton button in ControllerButtons)
        {
            if (button.Highlight)
            {
                foreach (MeshRenderer item in button.Components)
                {
                    item.material = HighlightMaterial;
                }
            }
            else
            {
                foreach (MeshRenderer item in button.Components)
                {
                    item.material = DefaultMaterial;
                }
            }
        }
    }

    private void Update()
    {
        
    }

    [System.Serializable]
    class ControllerButton
    {
        public string Title;
        public List<MeshRenderer> Components;
        public bool Highlight;
    }
}
