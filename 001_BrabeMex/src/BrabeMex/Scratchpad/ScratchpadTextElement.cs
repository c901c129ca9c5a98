/*
 * Text element whose input field and label are styled from the sheet's element data on every
 * Refresh. Typed edits flow back through OnInputChanged to Sheet.SetElementText. BeginEditing and
 * EndEditing toggle the input field together with the EventSystem selection. ContainsGlyph
 * hit-tests a sheet-local point against the quads of the rendered visible characters, which lets
 * callers pick text by its letters rather than by its whole rect.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrabeMex.Scratchpad
{
    public class ScratchpadTextElement : ScratchpadElementView
    {
        [SerializeField]
        private NewVXRLInputField inputField;

        [SerializeField]
        private TextMeshProUGUI label;

        public void BeginEditing()
        {
            if (inputField == null)
            {
                return;
            }

            inputField.SelectInputField();
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public void EndEditing()
        {
            if (inputField == null)
            {
                return;
            }

            inputField.DeselectInputField();
            // The EventSystem selection is cleared only if this object still holds it, so a
            // selection that has moved to another object is left alone.
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        public override void Refresh()
        {
            ScratchpadElementData data = Data;
            if (data == null)
            {
                return;
            }

            ApplyRect(data);
            if (Sheet != null && Sheet.Keyboard != null)
            {
                inputField.SetKeyboard(Sheet.Keyboard);
            }

            inputField.SetTextWithoutNotify(data.text);
            // The label is tinted with the data colour. The placeholder keeps its own colour but
            // takes the size, style and alignment.
            ApplyLabelStyle(label, data, true);
            if (inputField != null)
            {
                ApplyLabelStyle(inputField.PlaceholderHint, data, false);
            }
        }

        private static void ApplyLabelStyle(TextMeshProUGUI target, ScratchpadElementData data, bool tint)
        {
            if (target == null || data == null)
            {
                return;
            }

            if (tint)
            {
                target.color = data.color;
            }
            // The stored size is scaled by 8, so 4 becomes 32.
            target.fontSize = data.fontSize * 8f;
            // The style is reset to Normal before the flags are ORed in, so a flag turned off in
            // the data does not carry over from an earlier Refresh.
            target.fontStyle = FontStyles.Normal;
            if (data.bold)
            {
                target.fontStyle |= FontStyles.Bold;
            }

            if (data.italicize)
            {
                target.fontStyle |= FontStyles.Italic;
            }

            if (data.underline)
            {
                target.fontStyle |= FontStyles.Underline;
            }

            if (data.strikethrough)
            {
                target.fontStyle |= FontStyles.Strikethrough;
            }

            // The vertical value picks the row and the horizontal value picks the column. A
            // vertical value other than Top or Bottom maps to the middle row, and a horizontal
            // value other than Center or Right maps to left. For example, Bottom with Right gives
            // BottomRight.
            target.alignment = data.verticalAlignment switch
            {
                ScratchpadTextAlignV.Top => data.hortizontalAlignment switch
                {
                    ScratchpadTextAlignH.Center => TextAlignmentOptions.Top,
                    ScratchpadTextAlignH.Right => TextAlignmentOptions.TopRight,
                    _ => TextAlignmentOptions.TopLeft
                },
                ScratchpadTextAlignV.Bottom => data.hortizontalAlignment switch
                {
                    ScratchpadTextAlignH.Center => TextAlignmentOptions.Bottom,
                    ScratchpadTextAlignH.Right => TextAlignmentOptions.BottomRight,
                    _ => TextAlignmentOptions.BottomLeft
                },
                _ => data.hortizontalAlignment switch
                {
                    ScratchpadTextAlignH.Center => TextAlignmentOptions.Center,
                    ScratchpadTextAlignH.Right => TextAlignmentOptions.Right,
                    _ => TextAlignmentOptions.Left
                }
            };
        }

        public void OnInputChanged(string text)
        {
            if (Sheet == null)
            {
                return;
            }

            // Every change is forwarded with this element's id, so the sheet updates the matching
            // entry.
            Sheet.SetElementText(ElementId, text);
        }

        /// <summary>
        /// True when a sheet-local point lands on a rendered non-space glyph.
        /// </summary>
        public bool ContainsGlyph(Vector2 sheetLocal)
        {
            if (label == null || Sheet == null || Sheet.SheetRect == null)
            {
                return false;
            }

            TMP_TextInfo info = label.textInfo;
            // Text info can be empty before a mesh has been generated. In that case a mesh update
            // is forced once when the label has text, and the method gives up if the info is still
            // empty.
            if (info == null || info.characterCount == 0)
            {
                if (string.IsNullOrEmpty(label.text))
                {
                    return false;
                }

                label.ForceMeshUpdate();
                info = label.textInfo;
                if (info == null || info.characterCount == 0)
                {
                    return false;
                }
            }

            // Glyph corners are in the label's local space, so the sheet-local point is converted
            // to world space through the sheet rect and then back into label space.
            Vector3 world =
                Sheet.SheetRect.TransformPoint(new Vector3(sheetLocal.x, sheetLocal.y, 0f));
            Vector3 localInLabel = label.rectTransform.InverseTransformPoint(world);
            Vector2 p = new Vector2(localInLabel.x, localInLabel.y);

            for (int i = 0; i < info.characterCount; i++)
            {
                TMP_CharacterInfo ci = info.characterInfo[i];
                // Characters that are not visible, such as spaces, are ignored.
                if (!ci.isVisible)
                {
                    continue;
                }

                if (PointInQuad(p, ci.bottomLeft, ci.topLeft, ci.topRight, ci.bottomRight))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The quad is split along the a–c diagonal into two triangles.
        /// </summary>
        private static bool PointInQuad(Vector2 p, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            return PointInTriangle(p, a, b, c) || PointInTriangle(p, a, c, d);
        }

        /// <summary>
        /// The point is inside when the three cross products do not have mixed signs. A zero counts
        /// as either sign, so points on an edge are inside. The test works for either winding
        /// order.
        /// </summary>
        private static bool PointInTriangle(Vector2 p, Vector3 a, Vector3 b, Vector3 c)
        {
            float s1 = Sign(p, a, b);
            float s2 = Sign(p, b, c);
            float s3 = Sign(p, c, a);
            bool neg = s1 < 0f || s2 < 0f || s3 < 0f;
            bool pos = s1 > 0f || s2 > 0f || s3 > 0f;
            return !(neg && pos);
        }

        /// <summary>
        /// This is the z of the 2D cross product of (p1 − p3) and (p2 − p3); its sign tells which
        /// side of the line through p3 and p2 the point p1 lies on. The z components are ignored.
        /// </summary>
        private static float Sign(Vector2 p1, Vector3 p2, Vector3 p3)
        {
            return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
        }
    }
}
