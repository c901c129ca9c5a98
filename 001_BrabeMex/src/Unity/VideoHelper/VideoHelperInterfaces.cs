/*
 * Video helper contracts: activate and deactivate hooks, switching a display to fullscreen over a
 * target rect and back, and formatting a normalized timeline position.
 */
using UnityEngine;

namespace Unity.VideoHelper
{
    public interface IActivate
    {
        void Activate();
    }

    public interface IDeactivate
    {
        void Deactivate();
    }

    public interface IDisplayController
    {
        bool IsFullscreen { get; }
        void ToFullscreen(RectTransform target);
        void ToNormal();
    }

    public interface ITimelineProvider
    {
        string GetFormattedPosition(float normalizedTime);
    }
}
