/*
 * Plays a GIF by copying its current frame into a RenderTexture. SetGIF takes the new GIF,
 * disposes the previous one and its textures, and rejects a GIF with no frames or with a delay
 * count that differs from its frame count. Update adds Time.deltaTime against the current frame's
 * delay and wraps the frame index. Every frame change and every Update ends in
 * UpdateTargetTexture, which resizes the target to the frame and blits into it. OnDestroy disposes
 * the loaded GIF and releases the texture.
 */
using UnityEngine;

namespace BrabeMex.GIF
{
    public class GIFPlayer : MonoBehaviour
    {
        private RenderTexture _rt;
        public RenderTexture targetTexture {
            get {
                // Created lazily at 256x256. UpdateTargetTexture later resizes it to each frame's
                // size, so this size only shows before the first blit.
                if (_rt == null) {
                    _rt = new RenderTexture(256, 256, 0, RenderTextureFormat.ARGB32);
                    _rt.filterMode = FilterMode.Trilinear;
                    _rt.anisoLevel = 8;
                    _rt.mipMapBias = -0.5f;
                    _rt.Create();
                }
                return _rt;
            }
        }

        public GIF LoadedGif { get; private set; } = null;
        public bool IsPaused { get; private set; } = false;

        private float _betweenTime = 0;

        /// <summary>
        /// Current frame.
        /// </summary>
        public int CurrentFrame { get; private set; } = 0;

        /// <param name="newGif">GIF to play.</param>
        public void SetGIF(GIF newGif) {
            // Disposing the previous GIF destroys its frame textures, so callers must not keep
            // using them.
            LoadedGif?.Dispose();
            LoadedGif = newGif;
            //validate gif
            if (LoadedGif != null) {
                if (LoadedGif.Frames.Count <= 0 || LoadedGif.Delays.Count != LoadedGif.Frames.Count) {
                    LoadedGif = null;
                }
            }

            IsPaused = false;
            CurrentFrame = 0;
            _betweenTime = 0;

            UpdateTargetTexture();
        }

        /// <summary>
        /// Forces current frame.
        /// </summary>
        /// <param name="newFrame">Frame index.</param>
        public void SetFrame(int newFrame)
        {
            // With no GIF loaded, any non-negative index is accepted. An out-of-range index is
            // ignored, but the current frame is still re-blitted.
            if (newFrame >= 0 && (LoadedGif == null || newFrame < LoadedGif.Frames.Count))
                CurrentFrame = newFrame;
            UpdateTargetTexture();
        }

        /// <summary>
        /// Pauses playback.
        /// </summary>
        /// <param name="isPaused">New 'pause' state.</param>
        public void SetPaused(bool isPaused) {
            IsPaused = isPaused;
            if(isPaused) {
                // Clearing the accumulated time on pause means that after resuming, the current
                // frame shows for its full delay again.
                _betweenTime = 0;
            }
        }

        private void Update() {
            if (LoadedGif == null) {
                if (CurrentFrame != 0)
                    CurrentFrame = 0;
                if (_betweenTime != 0)
                    _betweenTime = 0;
                return;
            }
            if (IsPaused)
                return;

            _betweenTime += Time.deltaTime;
            // A loop rather than an if, so a long frame skips several GIF frames. Delays of 0.1
            // and a deltaTime of 0.25 advance two frames and leave 0.05. At most one full cycle
            // of frames is advanced per Update.
            int steps = 0;
            // The step cap also ends the loop when every delay is zero, because _betweenTime would
            // then never fall below the delay.
            while(steps < LoadedGif.Frames.Count && _betweenTime >= LoadedGif.Delays[CurrentFrame]) {
                _betweenTime -= LoadedGif.Delays[CurrentFrame];
                CurrentFrame = (CurrentFrame+1) % LoadedGif.Frames.Count;
                steps++;
            }
            UpdateTargetTexture();
        }

        private void UpdateTargetTexture() {
            if (LoadedGif == null || targetTexture == null)
                return;

            Texture2D txt = LoadedGif.Frames[CurrentFrame];
            if (txt == null)
                return;

            // A size change needs Release, new dimensions, then Create. A 256x256 target and a
            // 100x50 frame give a 100x50 target before the blit.
            if (targetTexture.width != txt.width || targetTexture.height != txt.height) {
                targetTexture.Release();
                targetTexture.width = txt.width;
                targetTexture.height = txt.height;
                targetTexture.Create();
            }

            Graphics.Blit(txt, targetTexture);
        }

        private void OnDestroy() {
            LoadedGif?.Dispose();
            LoadedGif = null;
            if (_rt != null) {
                _rt.Release();
                Destroy(_rt);
                _rt = null;
            }
        }
    }

}
