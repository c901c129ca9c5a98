/*
 * Animates a UI image in edit mode and play mode, either by cycling sprites or by spinning this
 * transform. OnEnable and OnDisable both call ResetToOriginal, which shows the off sprite or
 * clears the image's rotation.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class SimpleUISpriteAnimation : MonoBehaviour
{
    private enum AnimationType
    {
        Frames, Rotation
    }

    bool _selectedFrames => animationType == AnimationType.Frames;
    bool _selectedRotation => animationType == AnimationType.Rotation;

    [SerializeField] int offIndex;

    /// <summary>
    /// This is seconds per frame: a sprite advances each time the accumulated time reaches this
    /// value.
    /// </summary>
    [SerializeField, ShowIf(nameof(_selectedFrames)), Min(0)] float frameRate = 1f;
    /// <summary>
    /// Revolutions per second: 1 turns 360 degrees a second.
    /// </summary>
    [SerializeField, ShowIf(nameof(_selectedRotation))] float rotationRate = 1f;
    [SerializeField, ShowIf(nameof(_selectedRotation))] Vector3 rotationAxis = Vector3.right;

    [SerializeField] Image image;
    [SerializeField] AnimationType animationType;
    [SerializeField, ShowIf(nameof(_selectedFrames))] Sprite[] frames;

    float _frameTime;
    int _frameIndex;

    void Update()
    {
        if (!image) return;

        if (_selectedFrames)
        {
            _frameTime += Time.deltaTime;

            if (frames.Length == 0 || frameRate <= 0) return;

            if (_frameTime < frameRate) return;

            // With frameRate 0.5 and 0.6 seconds gathered, 0.1 carries over. The modulo drops
            // extra whole periods, so a long hitch advances just one frame.
            _frameTime = (_frameTime - frameRate) % frameRate;

            _frameIndex = (_frameIndex + 1) % frames.Length;
            image.sprite = frames[_frameIndex];
        }
        else if (_selectedRotation)
        {
            float rotateAmount = rotationRate * 360f * Time.deltaTime;
            // This spins this component's own transform, while ResetToOriginal resets the image's
            // transform.
            transform.Rotate(rotationAxis, rotateAmount);
        }
    }

    void OnEnable()
    {
        ResetToOriginal();
    }

    void OnDisable()
    {
        ResetToOriginal();
    }

    public void ResetToOriginal()
    {
        if (!image)
        {
            return;
        }

        if (_selectedFrames && frames.Length > 0)
        {
            _frameTime = 0;
            // With the index reset to 0, the next advance shows frame 1 whatever offIndex
            // displays.
            _frameIndex = 0;
            // offIndex must be a valid index into frames.
            image.sprite = frames[offIndex];
        }
        else if (_selectedRotation)
        {
            image.transform.localRotation = Quaternion.identity;
        }
    }
}
