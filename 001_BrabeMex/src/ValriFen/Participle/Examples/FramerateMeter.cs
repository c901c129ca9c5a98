/*
 * Shows a frame rate on two UI labels by averaging per-frame rates over updateInterval seconds.
 * Start and SetFramerateDisplay show or hide both labels, and Update accumulates rates and
 * publishes the average.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ValriFen.Participle.Examples
{
    public class FramerateMeter : MonoBehaviour
    {
        // UI elements we can use to display our FPS
        public Text textLabel;
        public Text textTarget;
        public bool showFramerate = true;
        public float updateInterval = 0.5F;

        // internal bookkeeping variables
        private float fpsAccum = 0.0f;
        private int fpsFrames = 0;
        /// <summary>
        /// Starts at zero, so the first Update publishes a value from a single frame.
        /// </summary>
        private float fpsTimer = 0.0f;
        private float currentFPS = 0.0f;

        void Start()
        {
            textLabel.enabled = textTarget.enabled = showFramerate;

            if (showFramerate) textLabel.text = "FPS: ";
        }

        // Update is called once per frame
        void Update()
        {
            if (showFramerate)
            {
                fpsTimer -= Time.deltaTime;
                // Per-frame rate scaled by timeScale: a 0.02 s frame at timeScale 1 adds 50.
                fpsAccum += Time.timeScale / Time.deltaTime;
                ++fpsFrames;

                if (fpsTimer <= 0f)
                {
                    // This is the mean of the per-frame rates since the last publish, not frames
                    // divided by elapsed time.
                    currentFPS = fpsAccum / fpsFrames;

                    textTarget.text = currentFPS.ToString("f2");

                    fpsTimer = updateInterval;
                    fpsAccum = 0f;
                    fpsFrames = 0;
                }
            }
        }

        public void SetFramerateDisplay(bool show)
        {
            showFramerate = show;

            textLabel.enabled = showFramerate;
            textTarget.enabled = showFramerate;
        }
    }
}
