/*
 * Gives UI elements public methods that each invoke one matching UnityEvent, whose listeners are
 * wired in the Inspector, passing on an index or a string where the event takes one. It also holds
 * scene references and sets a bool parameter on the mirror's Animator. The component keeps no
 * state of its own beyond these references and events.
 */
using UnityEngine;
using UnityEngine.Events;

public class VXRLMenuExternalReferences : MonoBehaviour
{
    public Transform avatarDummySpawnpoint;
    public AvatarCustomizeController avatarCustomizeController;
    public Animator mirror;

    /// <summary>
    /// The null checks in the methods below skip any event that was never created, rather than
    /// throwing.
    /// </summary>
    public UnityEvent saveAvatarPic, resetAvatarPreview, updateAvatarPoint, rotateAvatar, resetRotate,
        resetRotateSmooth, zoomInAvatar, zoomOutAvatar, fullBodyAvatar, halfBodyAvatar, saveAvatar, revertCustomizations;

    /// <summary>
    /// These generic events hand their argument straight to listeners, such as a target index or an
    /// animation name.
    /// </summary>
    public UnityEvent<int> zoomTargetAvatar;
    public UnityEvent<string> animateAvatar;

    public void SaveAvatarPicture()
    {
        if (saveAvatarPic != null) saveAvatarPic.Invoke();
    }

    public void ResetAvatarPreview()
    {
        if (resetAvatarPreview != null) resetAvatarPreview.Invoke();
    }

    public void UpdateAvatarPoint()
    {
        if (updateAvatarPoint != null) updateAvatarPoint.Invoke();
    }

    public void RotateAvatar()
    {
        if (rotateAvatar != null) rotateAvatar.Invoke();
    }

    public void ResetRotate()
    {
        if (resetRotate != null) resetRotate.Invoke();
    }

    public void ResetRotateSmooth()
    {
        if (resetRotateSmooth != null) resetRotateSmooth.Invoke();
    }

    public void ZoomInAvatar()
    {
        if (zoomInAvatar != null) zoomInAvatar.Invoke();
    }

    public void ZoomOutAvatar()
    {
        if (zoomOutAvatar != null) zoomOutAvatar.Invoke();
    }

    public void ZoomTargetAvatar(int index)
    {
        if (zoomTargetAvatar != null) zoomTargetAvatar.Invoke(index);
    }

    public void FullBodyAvatar()
    {
        if (fullBodyAvatar != null) fullBodyAvatar.Invoke();
    }

    public void HalfBodyAvatar()
    {
        if (halfBodyAvatar != null) halfBodyAvatar.Invoke();
    }

    public void AnimateAvatar(string anim)
    {
        if (animateAvatar != null) animateAvatar.Invoke(anim);
    }

    public void SaveAvatar()
    {
        if (saveAvatar != null) saveAvatar.Invoke();
    }

    public void ToggleMirror(bool enabled)
    {
        // The Animator must define a bool parameter named isShowing; the ?. operator only tests
        // for a missing reference, not Unity's destroyed-object check.
        mirror?.SetBool("isShowing", enabled);
    }

    public void RevertAvatarCustomizations()
    {
        if(revertCustomizations != null) revertCustomizations.Invoke();
    }
}
