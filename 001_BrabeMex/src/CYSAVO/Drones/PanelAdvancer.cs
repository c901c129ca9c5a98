/*
 * Shows one UI panel at a time and runs a two-step lesson load. ConfirmLoad stores the level id in
 * the confirm button's name and shows the blocker. SendLoadByName then parses a sender's name back
 * into an index for LessonManager.Manager.LoadLevel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace CYSAVO.Drones
{
    public class PanelAdvancer : MonoBehaviour
    {
        public List<GameObject> panels;
        public GameObject blocker;
        public Text confirmationTextBox;
        public Button confirmButton;
        public AudioSource bloops;

        private int _currentPanel = 0;

        public void OnAdvance()
        {
            if (panels.Count == 0) return;
            // Wraps around; with 3 panels, index 2 advances to 0.
            _currentPanel = (_currentPanel + 1) % panels.Count;
            bloops.Play();
            ActivePanelUpdate();
        }

        public void ConfirmLoad(int levelID)
        {
            // Displayed one-based, so id 0 reads "Load lesson 1?".
            confirmationTextBox.text = $"Load lesson {levelID + 1}?";
            confirmButton.name = levelID.ToString();
            blocker.SetActive(true);
        }

        public void SendLoadByName(GameObject senderWithName)
        {
            // The sender's name must be a plain integer, as ConfirmLoad writes it.
            var num = int.Parse(senderWithName.name);
            LessonManager.Manager.LoadLevel(num);
        }

        private void ActivePanelUpdate()
        {
            for (int i = 0; i < panels.Count; ++i)
                panels[i].SetActive(_currentPanel == i);
        }

    }
}
