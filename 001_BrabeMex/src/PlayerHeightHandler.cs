/*
 * Manages the player's height in meters as two values: a pending value that the arrows edit, and a
 * confirmed value held in VXRSettingsManager. The arrows step by one centimeter or one inch
 * depending on HeightCMSetting, and the unit switches snap both values to that step.
 * OnUserSettingsUpdated seeds the pending value and refreshes both text lists. It rescales the
 * local avatar only when the confirmed height differs from the last height applied. HeightUpdated
 * fires after arrow presses and calibration, and Awake hooks it to ForceDropItems.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using BrabeMex.Startup;

public class PlayerHeightHandler : VXRLCallbacks
{
    /// <summary>
    /// Zero means there is no pending value yet, and OnUserSettingsUpdated then seeds it from the
    /// confirmed height.
    /// </summary>
    private float tempHeight = 0f;

    public List<TextMeshProUGUI> temporaryTexts;
    public List<TextMeshProUGUI> texts;

    /// <summary>
    /// Limits are in meters, because heights are divided by 0.0254 to get inches.
    /// </summary>
    public const float BOTTOM_LIMIT = 1.27f;
    public const float TOP_LIMIT = 2.29f;

    private LocalAvatarController localController;

    public UnityEngine.Events.UnityEvent HeightUpdated;

    private void Awake()
    {
        localController = GameObject.FindFirstObjectByType<LocalAvatarController>();
        HeightUpdated.AddListener(localController.ForceDropItems);
    }

    public void ConfirmTempHeight()
    {
        VXRSettingsManager.Instance.HeightSetting = tempHeight;
        VXRSettingsManager.Instance.SaveSettings();
    }

    public void ResetTempHeight()
    {
        tempHeight = 0f;

        OnUserSettingsUpdated();
    }

    public void SwitchToCentimeters()
    {
        // Convert temporary height
        int centimeterHeight = Mathf.RoundToInt(tempHeight * 100);
        // Snaps to the nearest centimeter, e.g. 1.7526 rounds to 175 and becomes 1.75.
        tempHeight = (float)Math.Round(centimeterHeight / 100f, 5);

        // Convert confirmed height
        centimeterHeight = Mathf.RoundToInt(VXRSettingsManager.Instance.HeightSetting * 100);
        VXRSettingsManager.Instance.HeightSetting = centimeterHeight / 100f;

        VXRSettingsManager.Instance.HeightCMSetting = true; // must be last
    }

    public void SwitchToInches()
    {
        // Convert temporary height
        int inchHeight = Mathf.RoundToInt(tempHeight / 0.0254f);
        // Snaps to the nearest inch, e.g. 1.75 / 0.0254 ≈ 68.9 rounds to 69 and becomes about
        // 1.7526.
        tempHeight = (float)Math.Round(inchHeight * 0.0254f, 5);

        // Convert confirmed height
        inchHeight = Mathf.RoundToInt(VXRSettingsManager.Instance.HeightSetting / 0.0254f);
        VXRSettingsManager.Instance.HeightSetting = inchHeight * 0.0254f;

        VXRSettingsManager.Instance.HeightCMSetting = false; // must be last
    }

    public void UpArrow(bool temporary)
    {
        float increment = VXRSettingsManager.Instance.HeightCMSetting ? 0.01f : 0.0254f;
        
        // A step that would pass the limit is refused, e.g. 2.27 plus one inch is 2.2954, which is
        // above 2.29. HeightUpdated still fires either way.
        if (temporary && tempHeight + increment - float.Epsilon <= TOP_LIMIT)
        {
            tempHeight += increment;
            OnUserSettingsUpdated();
        }
        else if (!temporary && VXRSettingsManager.Instance.HeightSetting + increment - float.Epsilon <= TOP_LIMIT)
        {
            VXRSettingsManager.Instance.HeightSetting += increment;
        }
        HeightUpdated?.Invoke();
    }

    public void DownArrow(bool temporary)
    {
        float increment = VXRSettingsManager.Instance.HeightCMSetting ? 0.01f : 0.0254f;
        
        if (temporary && tempHeight - increment + float.Epsilon >= BOTTOM_LIMIT)
        {
            tempHeight -= increment;
            OnUserSettingsUpdated();
        }
        else if (!temporary && VXRSettingsManager.Instance.HeightSetting - increment + float.Epsilon >= BOTTOM_LIMIT)
        {
            VXRSettingsManager.Instance.HeightSetting -= increment;
        }
        HeightUpdated?.Invoke();
    }

    public void StartCalibration()
    {
        if (!localController)
        {
            Debug.LogError("No reference to LocalAvatarController in PlayerHeightHandler", this);
            return;
        }

        localController.ResetCalibration();
    }

    /// <summary>
    /// Out-of-range input is clamped, e.g. 2.5 becomes 2.29. The avatar scale is set here directly,
    /// without updating lastCachedHeight.
    /// </summary>
    public float Calibrate(float height)
    {
        // clamp the calibrated height
        height = Mathf.Clamp(height, BOTTOM_LIMIT, TOP_LIMIT);

        VXRSettingsManager.Instance.HeightSetting = height;
        HeightUpdated?.Invoke();

        localController.SetHeightScale(VXRSettingsManager.Instance.HeightSetting);
        return height;
    }

    private string GenerateText(bool temporary)
    {
        // check if things are ready, this is needed because this method gets called before VXRSM Awake
        float value = (temporary || !VXRSettingsManager.IsReady) ? tempHeight : VXRSettingsManager.Instance.HeightSetting;
        float feetAsFloat = value / 0.0254f;

        // The int cast applies before the division, so this is whole-number division, e.g. 68.9
        // inches gives 5 feet with 8.9 inches left.
        int feet = (int) feetAsFloat/12;
        feetAsFloat -= feet * 12;

        // Metric text shrinks the inch fraction, e.g. 1.75 gives 1.75m (5'8<size=80%>.90</size>").
        // If the formatted inches contain no '.', the whole F2 string is used.
        if (VXRSettingsManager.IsReady && VXRSettingsManager.Instance.HeightCMSetting)
        {
            string inches = feetAsFloat.ToString("F2");
            int startIndex = inches.IndexOf('.');
            if (startIndex >= 0)
            {
                inches = $"{(int)feetAsFloat}<size=80%>{inches.Substring(startIndex, inches.Length - startIndex)}</size>";
            }

            return $"{value:F2}m ({feet}\'{inches}\"" + ")";
        }

        // Imperial text truncates the inches, e.g. 5'8" (1.750m).
        return $"{feet}\'{(int)feetAsFloat}\" ({value:F3}m)";
    }

    public override void OnUserSettingsUpdated()
    {
        // reset temporary height to actual height
        if (VXRSettingsManager.IsReady && Mathf.Abs(tempHeight) < float.Epsilon)
        {
            // ResetTempHeight relies on this step by zeroing tempHeight before it calls this
            // method.
            tempHeight = VXRSettingsManager.Instance.HeightSetting;
        }
            
        string tempTxt = GenerateText(true);
        string txt = GenerateText(false);
        
        foreach (var tMP in temporaryTexts)
            tMP.text = tempTxt;

        foreach (var tMP in texts)
            tMP.text = txt;

        // only override avatar scale IF confirmed height changed
        // if we override it when setting temp height, it scrambles the tpose bone positions
        if (lastCachedHeight != VXRSettingsManager.Instance.HeightSetting)
        {
            localController.SetHeightScale(VXRSettingsManager.Instance.HeightSetting);
            lastCachedHeight = VXRSettingsManager.Instance.HeightSetting;
        }
    }

    /// <summary>
    /// Starts at 0, so the first call with a nonzero confirmed height applies the scale.
    /// </summary>
    private float lastCachedHeight;
}
