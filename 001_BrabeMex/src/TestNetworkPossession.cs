/*
 * Inspector test component holding a transformable object plus hover and possessed highlight
 * managers, with Possess and Free exposed as buttons.
 */
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.XR.Interaction.Toolkit;

public class TestNetworkPossession : MonoBehaviour
{
    [SerializeField]
    private XRUserTransformable objectToPossess;
    [SerializeField]
    private HighlightManager hoverHighlight;
    [SerializeField]
    private HighlightManager possessedHighlight;

    [Button]
    public void Possess()
    {
    }

    [Button]
    public void Free()
    {
    }
}
