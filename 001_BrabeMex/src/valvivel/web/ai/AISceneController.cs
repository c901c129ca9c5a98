/*
 * Provides one scene-wide controller that shows instruction text and lets subclasses react to the
 * agent list.
 */
using AIPlayer;
using DSMod;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using valvivel.web.ai;

namespace valvivel.web.ai
{
    public class AISceneController : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI instructionsTMP;
        private static AISceneController _instance;
        /// <summary>
        /// Returns the instance recorded in Awake, or searches the scene when none has been
        /// recorded yet.
        /// </summary>
        public static AISceneController GetInstance()
        {

            if (_instance == null)
            {
                _instance = FindAnyObjectByType<AISceneController>();
            }

            return _instance;
        }

        private void Awake()
        {
            _instance = this;
        }


        public void SetInstructions(string instructions)
        {
            if (instructionsTMP != null)
            {
                instructionsTMP.text = instructions;
            }
        }

        /// <summary>
        /// Does nothing here; subclasses override it.
        /// </summary>
        public virtual void SetPropertiesFromAgents(List<Agent> agents)
        {
        }
    }
}
