/*
 * Copies a template LineRenderer's width, color, material, corner and cap vertex counts, texture
 * and space settings onto another line, so lines made at runtime match a configured template.
 */
using UnityEngine;

public static class LineRendererExtension
{
    public static void CopyFromTemplate(this LineRenderer line, LineRenderer template)
    {
        line.widthMultiplier = template.widthMultiplier;
        line.startColor = template.startColor;
        line.endColor = template.endColor;
        line.widthCurve.CopyFrom(template.widthCurve);
        line.startWidth = template.startWidth;
        line.endWidth = template.endWidth;
        line.numCapVertices = template.numCapVertices;
        line.numCornerVertices = template.numCornerVertices;
        line.materials = template.materials;
        line.alignment = template.alignment;
        line.applyActiveColorSpace = template.applyActiveColorSpace;
        // The gradient is assigned after startColor and endColor, so its ends decide the line's
        // final colors.
        line.colorGradient = template.colorGradient;
        line.generateLightingData = template.generateLightingData;
        line.loop = template.loop;
        line.maskInteraction = template.maskInteraction;
        // Only the number of points is copied; the positions themselves are not, so they must be
        // set separately.
        line.positionCount = template.positionCount;
        line.shadowBias = template.shadowBias;
        line.textureMode = template.textureMode;
        line.useWorldSpace = template.useWorldSpace;
        line.textureScale = template.textureScale;
    }
}
