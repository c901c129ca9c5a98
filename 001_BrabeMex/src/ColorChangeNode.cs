/*
 * When a flow pulse arrives on setColor, reads the vector input and an optional wired alpha and
 * caches them. It then tints each assigned renderer's _BaseColor through one reused
 * MaterialPropertyBlock and pulses the output flow. HandleLateJoin packs the cached state into a
 * Vector4 for a newly joined player, with w set to -1 when there is no alpha override.
 * ColorChangeLateJoinRPC decodes that Vector4 and applies it the same way. Awake must run before
 * any apply, since ApplyColor writes through the block it creates.
 */
using UnityEngine;
using UnityEngine.Events;
using Pelvotia;
using NaughtyAttributes;
using System;

public class ColorChangeNode : AbstractNode
{
    [HeaderAttribute("Optional Events")]
    [SerializeField]
    private UnityEvent<Color> onColorChanged = new UnityEvent<Color>();

    public FlowInputSocket setColor;
    public FlowOutputSocket flow;
    public VectorInputSocket color;

    [SerializeField]
    private bool useAlphaInput;

    [ShowIf("useAlphaInput")]
    public NumberInputSocket alpha;

    [SerializeField]
    private Renderer[] toSet;

    /// <summary>
    /// Looked up once per instance, so ApplyColor passes an int ID instead of hashing the property
    /// name for every renderer.
    /// </summary>
    private readonly int BaseColorID = Shader.PropertyToID("_BaseColor");
    private MaterialPropertyBlock block;

    // Cached state for late join.
    private Vector3 cachedVector;
    private float cachedAlpha;
    private bool cachedHasAlphaOverride;
    private bool hasCached;

    private void Awake()
    {
        block = new MaterialPropertyBlock();
    }

    protected override void Start()
    {
        base.Start();

        setColor.onFlow.AddListener(SetColor);
    }

    private void SetColor()
    {
        try
        {
            hasCached = true;

            cachedVector = color.GetSocketValue();
            // An override needs the option on, a socket assigned and at least one wire; with
            // useAlphaInput on but zero wires, each renderer keeps its material alpha.
            cachedHasAlphaOverride = useAlphaInput
                && alpha != null
                && ((Pelvotia.ISocket)alpha).GetWireCount() > 0;

            if (cachedHasAlphaOverride)
            {
                // Convert.ToSingle accepts any numeric socket type the user can wire in.
                cachedAlpha = Mathf.Clamp01(Convert.ToSingle(alpha.GetSocketValue()));
            }

            ApplyColor(cachedVector, cachedHasAlphaOverride, cachedAlpha);
        }
        finally
        {
            // Fire flow even when reading inputs or applying the color throws, so the
            // downstream device chain does not stall on a malformed input.
            flow.Flow();
        }
    }

    private void ApplyColor(Vector3 vector, bool hasAlphaOverride, float alphaValue)
    {
        Color color = (Color)Conversions.Convert(vector, typeof(Color));

        if (hasAlphaOverride)
        {
            color.a = Mathf.Clamp01(alphaValue);
        }

        foreach (Renderer rend in toSet)
        {
            if (rend == null)
                continue;

            // sharedMaterial does not create a per-instance material copy.
            Material sharedMat = rend.sharedMaterial;
            if (sharedMat == null)
                continue;

            if (!sharedMat.HasProperty(BaseColorID))
                continue;

            Color newColor = color;

            // Without an override each renderer keeps its own material alpha, so renderers that
            // start with different alphas stay different after the tint.
            if (!hasAlphaOverride)
            {
                newColor.a = sharedMat.GetColor(BaseColorID).a;
            }

            // The block is shared across renderers, so it is refilled from each renderer first;
            // this keeps other properties already set on that renderer instead of copying the
            // previous renderer's.
            rend.GetPropertyBlock(block);
            block.SetColor(BaseColorID, newColor);
            rend.SetPropertyBlock(block);
        }

        // Listeners get the converted color with the override alpha if there is one, not the
        // per-renderer alpha used when there is none.
        onColorChanged?.Invoke(color);
    }

    public override void RegisterMessages()
    {
        base.RegisterMessages();

        Peer.RegisterMessage(
            "color_change_late_join",
            new Action<Vector4>(ColorChangeLateJoinRPC));
    }

    protected override void HandleLateJoin(int newPlayer)
    {
        base.HandleLateJoin(newPlayer);

        // Nothing to send before a color has been set.
        if (!hasCached)
            return;

        // Real alpha is already clamped to 0..1, so -1 cannot be mistaken for a value; with no
        // override the packet is (x, y, z, -1).
        float encodedAlpha = cachedHasAlphaOverride ? cachedAlpha : -1f;
        Vector4 packedState = new Vector4(
            cachedVector.x,
            cachedVector.y,
            cachedVector.z,
            encodedAlpha);

        Peer.Send(
            newPlayer,
            "color_change_late_join",
            packedState);
    }

    private void ColorChangeLateJoinRPC(Vector4 state)
    {
        try
        {
            hasCached = true;
            cachedVector = new Vector3(state.x, state.y, state.z);
            // Any negative w decodes as no override, matching the -1 written by HandleLateJoin.
            cachedHasAlphaOverride = state.w >= 0f;

            if (cachedHasAlphaOverride)
            {
                // Clamp01 also defends against a malicious peer sending w > 1f.
                cachedAlpha = Mathf.Clamp01(state.w);
            }

            ApplyColor(cachedVector, cachedHasAlphaOverride, cachedAlpha);
        }
        catch (Exception e)
        {
            // Exceptions are logged and not rethrown, and no flow is fired here, so restoring
            // state on join never drives the downstream chain.
            Debug.LogException(e, this);
        }
    }
}
