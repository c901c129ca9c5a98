/*
 * Holds a GIF's decoded frames and their display delays as parallel lists, one delay per frame.
 * Dispose passes each non-null frame texture to Object.Destroy, then clears both lists and sets
 * them to null, so the object must not be read afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex.GIF
{
    public class GIF
    {
        public List<Texture2D> Frames = new List<Texture2D>();
        public List<float> Delays = new List<float>();

        public GIF(List<Texture2D> frames, List<float> delays) {
            Frames = frames;
            Delays = delays;
        }

        public void Dispose()
        {
            DestroyWithFrames();
        }

        private void DestroyWithFrames()
        {
            if (Frames != null)
            {
                foreach (var frame in Frames)
                {
                    if (frame == null)
                        continue;
                    Object.Destroy(frame);
                }

                Frames.Clear();
                Frames = null;
            }

            if (Delays != null)
            {
                Delays.Clear();
                Delays = null;
            }
        }
    }

}
