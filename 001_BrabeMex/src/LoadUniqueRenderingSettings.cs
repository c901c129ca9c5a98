/*
 * Swaps the active render pipeline for as long as this component exists. On enable, it records the
 * current default pipeline and installs urpAsset in both GraphicsSettings and QualitySettings. On
 * destroy, it puts the recorded asset back in both places.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadUniqueRenderingSettings : MonoBehaviour
{
    [SerializeField]private RenderPipelineAsset urpAsset;
    
    private RenderPipelineAsset OriginalurpAsset;

    private void OnEnable()
    {
        LoadURP(true);
    }

    private void OnDestroy()
    {
        LoadURP(false);
    }


    public void LoadURP(Boolean DoIt)
    {
        if (urpAsset != null & DoIt)
        {
            OriginalurpAsset = GraphicsSettings.defaultRenderPipeline;

            // First, fully reset the RP system
            GraphicsSettings.defaultRenderPipeline = null;
            QualitySettings.renderPipeline = null;

            // Now apply your URP profile
            GraphicsSettings.defaultRenderPipeline = urpAsset;
            QualitySettings.renderPipeline = urpAsset;
        }

        // Runs on destroy, or when LoadURP is called directly with false, whether or not urpAsset
        // is assigned.
        if (!DoIt)
        {
            // Reset it back out
            GraphicsSettings.defaultRenderPipeline = null;
            QualitySettings.renderPipeline = null;

            GraphicsSettings.defaultRenderPipeline = OriginalurpAsset;
            QualitySettings.renderPipeline = OriginalurpAsset;
        }
        
    }   
    
   


}
