/*
 * Runs a tabbed panel: each entry pairs a header button with its window, and selecting one shows
 * only that window while disabling its own button. Start opens the first entry and wires every
 * button to SelectWindow.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class CurrentRoomMenuWindow : MonoBehaviour
{
    [SerializeField] ButtonAndWindow[] headerButtons;

    void Start()
    {
        for (int i = 0; i < headerButtons.Length; i++)
        {
            // A per-iteration copy, so each listener captures its own index rather than the shared
            // loop variable.
            int buttonIndex = i;
            headerButtons[i].SetActive(i == 0);
            headerButtons[i].button.onClick.AddListener(() =>
            {
                SelectWindow(buttonIndex);
            });
        }
    }

    void SelectWindow(int clickedIndex)
    {
        for (int i = 0; i < headerButtons.Length; i++)
        {
            headerButtons[i].SetActive(i == clickedIndex);
        }
    }

    public void ShowDefaultWindow()
    {
        if (headerButtons==null || headerButtons.Length == 0)
        {
            return;
        }
        SelectWindow(0);
    }

    [System.Serializable]
    public class ButtonAndWindow
    {
        public UnityEngine.UI.Button button;
        public GameObject window;

        public void SetActive(bool value)
        {
            window.SetActive(value);
            button.interactable = !value;
        }
    }
}
