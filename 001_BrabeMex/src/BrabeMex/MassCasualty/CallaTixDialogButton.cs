/*
 * Styles a dialog button by event type. Awake applies the serialized type. InitializeType hides
 * every icon, shows the one matching the type and tints the border. InitializeType can be called
 * again later to restyle the same button.
 */
using UnityEngine;
using UnityEngine.UI;
using static BrabeMex.MassCasualty.SimulationEvent;
using TMPro;

namespace BrabeMex.MassCasualty
{
    public class CallaTixDialogButton : MonoBehaviour
    {
        public TextMeshProUGUI tmp;
        public Button button;
        
        public Image talkIcon;
        public Image sendIcon;
        public Image treatIcon;
        public Image observationIcon;
        public Image border;
        
        /// <summary>
        /// Awake styles the button from this serialized default. InitializeType uses its own
        /// argument and does not store it back here.
        /// </summary>
        [SerializeField] private Type type;
        
        private Color dialogColor = Color.gray;
        private Color observationColor = Color.blue;
        private Color sendColor = Color.red;

        private void Start()
        {
            // Start runs after Awake, so this sets the same translucent black background that
            // InitializeType already applied.
            button.image.color = new Color(0,0,0,0.85f);
        }

        private void Awake()
        {
            InitializeType(type);
        }

        public void InitializeType(Type type)
        {
            Color mainColor = new Color(0, 0, 0, 0.85f);
            Color borderColor = Color.white;
            
            talkIcon.enabled = false;
            sendIcon.enabled = false;
            treatIcon.enabled = false;
            observationIcon.enabled = false;

            // Assess keeps all icons hidden and the border white. Treat reuses the blue
            // observation border color.
            switch(type)
            {
                case Type.Talk:
                    borderColor = dialogColor;
                    talkIcon.enabled = true;
                    break;
                case Type.Send:
                    sendIcon.enabled = true;
                    borderColor = sendColor;
                    break;
                case Type.EnterDiagnosisMode:
                    observationIcon.enabled = true;
                    borderColor = observationColor;
                    break;
                case Type.Treat:
                    treatIcon.enabled = true;
                    borderColor = observationColor;
                    break;
                case Type.Assess:
                    break;
            }

            button.image.color = mainColor;
            // Only the hue comes from borderColor and alpha is forced to 0.5, so Talk gives a
            // half-transparent gray border.
            border.color = new Color(borderColor.r, borderColor.g, borderColor.b, 0.5f);
        }
    }
}
