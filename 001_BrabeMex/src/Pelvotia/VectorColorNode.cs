/*
 * Outputs a chosen preset color as a Vector3 through the shared Conversions helper. Each mode
 * registers a function with no input, and that function runs when the output socket is asked.
 * Reads go through DoOperation, so the color changes only when the mode changes.
 */
using UnityEngine;

namespace Pelvotia
{
    public class VectorColorNode : AbstractMultiOpNode
    {
        
        public VectorOutputSocket vectorOut;
        protected override void Start()
        {
            base.Start();
            // Each read of vectorOut runs the selected mode's function through DoOperation.
            vectorOut.onAsked.AddListener(DoOperation);
        }
        
        protected override void RegisterOperations()
        {
            AddOperation("color_white", "white", () => GetColor(Color.white), -1, null, vectorOut);
            AddOperation("color_black", "black", () => GetColor(Color.black), -1, null, vectorOut);
            AddOperation("color_gray", "gray", () => GetColor(Color.gray), -1, null, vectorOut);
            AddOperation("color_red", "red", () => GetColor(Color.red), -1, null, vectorOut);
            AddOperation("color_yellow", "yellow", () => GetColor(Color.yellow), -1, null, vectorOut);
            AddOperation("color_blue", "blue", () => GetColor(Color.blue), -1, null, vectorOut);
            // The mode keys do not map one to one onto Color property names. "green" uses
            // Color.limeGreen, while "lime" further down uses Color.green.
            AddOperation("color_green", "green", () => GetColor(Color.limeGreen), -1, null, vectorOut);
            AddOperation("color_orange", "orange", () => GetColor(Color.orange), -1, null, vectorOut);
            AddOperation("color_purple", "purple", () => GetColor(Color.purple), -1, null, vectorOut);
            AddOperation("color_pink", "pink", () => GetColor(Color.hotPink), -1, null, vectorOut);
            AddOperation("color_cyan", "cyan", () => GetColor(Color.cyan), -1, null, vectorOut);
            AddOperation("color_lime", "lime", () => GetColor(Color.green), -1, null, vectorOut);
            // dark_gray and light_gray use Color.gray2 and Color.gray8 rather than Color.gray,
            // which is used by the gray mode.
            AddOperation("color_dark_gray", "dark_gray", () => GetColor(Color.gray2), -1, null, vectorOut);
            AddOperation("color_light_gray", "light_gray", () => GetColor(Color.gray8), -1, null, vectorOut);
        }

        private Vector3 GetColor(Color color)
        {
            // The Color-to-Vector3 mapping is decided entirely by Conversions.Convert, which every
            // mode shares.
            return (Vector3)Conversions.Convert(color, typeof(Vector3));
        }

    }
}
