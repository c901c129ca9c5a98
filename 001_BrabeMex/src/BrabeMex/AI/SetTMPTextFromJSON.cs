/*
 * Copies one value from the JSON parser into the TextMeshPro label once, at Start, when label,
 * parser and key are all set; a non-string value leaves the text null.
 */
using TMPro;
using UnityEngine;

namespace BrabeMex.AI
{
    public class SetTMPTextFromJSON : MonoBehaviour
    {
        [SerializeField] private NexusJsonParserComponent jsonParser;
        [SerializeField] private string key;
        [SerializeField] private TextMeshProUGUI tmp;

        private void Start()
        {
            if (tmp == null) return;
            if (jsonParser == null) return;
            if (key == null) return;
            Set();
        }

        private void Set()
        {
            tmp.text = jsonParser.GetValue(key) as string;
        }
    }
}
