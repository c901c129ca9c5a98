/*
 * Swaps hand renderers to a glove material. EquipRightGlove and EquipLeftGlove change one hand
 * each, and a collider tagged Player entering the trigger calls RemoveGloves.
 */
using UnityEngine;


public class EquipGlove : MonoBehaviour
{
    [SerializeField] private Renderer rightHandRenderer;
    [SerializeField] private Renderer leftHandRenderer;
    [SerializeField] private Material gloveMaterial;
    private Material startMaterial;


    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player")
        {
            RemoveGloves();
        }
        
    }

    private void Start()
    {
        // Reading .material gives this renderer its own material instance.
        startMaterial = rightHandRenderer.material;
        

    }

    public void EquipRightGlove()
    {
        rightHandRenderer.material = gloveMaterial;
    }
    public void EquipLeftGlove()
    {
        leftHandRenderer.material = gloveMaterial;
    }

    public void RemoveGloves()
    {
    }
}
