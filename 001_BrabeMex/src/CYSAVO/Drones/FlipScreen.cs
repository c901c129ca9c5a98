/*
 * Turns this object 180 degrees about its up axis once the main camera has stayed behind it for
 * over three seconds. FlippingScreen then eases toward the new rotation over the next three
 * seconds. _screenState is a three-state machine, and _lastTime holds when the current state
 * started. None waits for the camera to go behind, Tracking times how long it stays there, and
 * Spinning runs the easing until it ends.
 */
using UnityEngine;

namespace CYSAVO.Drones
{
    public class FlipScreen : MonoBehaviour
    {
        enum ScreenMode
        {
            None,
            Tracking,
            Spinning,
        }

        public Transform FlippingScreen;
        ScreenMode _screenState = ScreenMode.None;
        float _lastTime;
        private Camera cachedCamera;
        // Start is called before the first frame update
        void Start()
        {
            cachedCamera = Camera.main;
        }


        // Update is called once per frame
        void Update()
        {
            // Camera position in this object's local space; a negative z means the camera is
            // behind it.
            var toPlayer = transform.InverseTransformPoint(cachedCamera.transform.position);

            // continue lerping the screen after flipping.
            if (_screenState == ScreenMode.Spinning)
            {
                if (Time.time - _lastTime > 3f)
                {
                    _screenState = ScreenMode.None;
                    FlippingScreen.rotation = transform.rotation;
                }
                else
                {
                    // The factor shrinks from 2.3*deltaTime just after the flip to 0.8*deltaTime
                    // at three seconds; at deltaTime 0.02 that is 0.046 down to 0.016.
                    FlippingScreen.rotation = Quaternion.Lerp(FlippingScreen.rotation, transform.rotation, 0.8f * Time.deltaTime + (0.5f * Time.deltaTime * (3 - (Time.time - _lastTime))));
                }
            }

            // flip board upright if player comes back around.
            if (toPlayer.z < 0)
            {
                if (_screenState == ScreenMode.None)
                {
                    _lastTime = Time.time;
                    _screenState = ScreenMode.Tracking;
                }
                else if (_screenState == ScreenMode.Tracking)
                {
                    if (Time.time - _lastTime > 3f)
                    {
                        // While Spinning, the checks below change nothing, so a second flip can
                        // only start after the easing ends.
                        transform.Rotate(0, 180, 0);
                        _lastTime = Time.time;
                        _screenState = ScreenMode.Spinning;
                    }
                }
            }
            else
            {
                // Returning in front within three seconds cancels the timer; a Spinning state is
                // not interrupted.
                if (_screenState == ScreenMode.Tracking)
                {
                    _screenState = ScreenMode.None;
                }
            }
        }
    }
}
