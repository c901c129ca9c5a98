/*
 * Keeps three preview flags set by UI calls and, when UpdatePoint runs, combines them into one bit
 * mask that moves two preview camera rigs; flag changes take effect only on that call.
 */
using UnityEngine;
using Photon.Pun;

public class DummyAvatarHandler : MonoBehaviour
{
    [SerializeField] PreviewCameraRigControl customCam;
    [SerializeField] PreviewCameraRigControl profileCam;
    bool male, zoomed, full, prevMale;

    public void ZoomIn() => zoomed = true;
    public void ZoomOut() => zoomed = false;
    public void FullBody() => full = true;
    public void HalfBody() => full = false;

    public void UpdatePoint()
    {
        int point = 0;
        if (male) point |= (int)PreviewCameraRigControl.Mode.Male;
        if (zoomed) point |= (int)PreviewCameraRigControl.Mode.Zoom;
        if (full) point |= (int)PreviewCameraRigControl.Mode.Full;

        // A male/female switch makes the customisation camera jump without interpolation; other
        // changes go through SnapTo.
        if (male != prevMale) customCam.SnapNoLerp(point);                      //Used bec it's using Female Sprite Kit sizes
        else customCam.SnapTo(point);

        profileCam.SnapNoLerp(point);       //Used bec it's using Profile sizes

        prevMale = male;
    }
}
