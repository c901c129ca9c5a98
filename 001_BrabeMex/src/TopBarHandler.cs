/*
 * Keeps a row of top-bar buttons in step so the clicked one looks selected and the rest look
 * normal. OnEnable hooks each button's click to Select. When a button has no transition syncs set,
 * OnEnable also picks up the ButtonTransitionSync components on its GameObject. Select then sets
 * every button's image color or sprite, depending on useColor, and tells each sync whether its own
 * button is the selected one.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

public class TopBarHandler : MonoBehaviour
{
    [SerializeField] private TopBarButton[] buttons;

    void OnEnable()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            // TopBarButton is a struct, so this is a copy; after SetSync the copy has to be
            // written back to buttons[i] or the found syncs would be lost.
            var button = buttons[i];
            // The lambda captures this iteration's copy, so each click passes its own Button to
            // Select.
            button.button.onClick?.AddListener(() =>
            {
                Select(button.button);
            });

            if (button.syncs == null || button.syncs.Length == 0)
            {
                var syncs = button.button.gameObject.GetComponents<ButtonTransitionSync>();
                if (syncs.Length > 0)
                {
                    button.SetSync(syncs);
                    buttons[i] = button;
                }
            }
        }
    }

    void OnDisable()
    {
        foreach (var button in buttons)
        {
            button.button.onClick?.RemoveListener(() =>
            {
                Select(button.button);
            });
        }
    }

    public void Select(Button selected)
    {
        foreach (var buttonData in buttons)
        {
            // useColor chooses between tinting the image and swapping its sprite; a button without
            // an image skips this step but still updates its syncs.
            if (buttonData.useColor)
            {
                if (buttonData.button.image != null)
                    buttonData.button.image.color = buttonData.button == selected ? buttonData.selectedColor : buttonData.normalColor;
            }
            else
            {
                if (buttonData.button.image != null)
                    buttonData.button.image.sprite = buttonData.button == selected ? buttonData.selected : buttonData.normal;
            }

            if (buttonData.syncs != null)
                foreach (var sync in buttonData.syncs)
                {
                    // Each sync is selected only when its own button is the chosen one.
                    sync.ForceSelect(buttonData.button == selected);
                }
        }
    }


    [System.Serializable]
    public struct TopBarButton
    {
        public Button button;

        [HideIf("useColor")]
        [AllowNesting]
        public Sprite normal;

        [HideIf("useColor")]
        [AllowNesting]
        public Sprite selected;

        [ShowIf("useColor")]
        [AllowNesting]
        public Color normalColor;

        [ShowIf("useColor")]
        [AllowNesting]
        public Color selectedColor;

        public bool useColor;

        private ButtonTransitionSync[] syncsValue;

        public ButtonTransitionSync[] syncs
        {
            get
            {
                return syncsValue;
            }

            set
            {
                syncsValue = value;
                Debug.Log(syncs.Length);
            }
        }

        public void SetSync(ButtonTransitionSync[] s)
        {
            syncs = s;
        }
    }
}
