/*
 * Animates a slider-and-material loading bar across two stages of report generation.
 * BeginFirstHalfLoad eases the bar from 0 to 0.05 during a one-second delay, then towards 0.62
 * while the rubric task runs. BeginSecondHalfLoad moves it towards 0.9 while the summary task
 * runs. If that task faulted or was cancelled, it shows the bar in its fail colour and stops.
 * Otherwise it holds the bar at 100% in the completed state for about a second and then raises
 * OnReportLoadComplete. Each step is driven frame by frame through Unity's Awaitable.
 */
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class TeachingSimLoadingBar : MonoBehaviour
{
    [SerializeField] Bar bar;

    public Action OnReportLoadComplete;
    /// <summary>
    /// async void, so any exception after the first await goes to Unity's synchronization context
    /// rather than to the caller.
    /// </summary>
    public async void BeginFirstHalfLoad(Task rubricTask)
    {
        Task waitTask = DelayAsync(1f);

        await bar.UpdateBarAsync(waitTask, 0, 0.05f, new VXRLTranslation("teaching_load_loading"), 0.5f);

        await bar.UpdateBarAsync(rubricTask, 0.05f, 0.62f, new VXRLTranslation("teaching_load_rubric_generate"), 0.3f);
    }
    public async void BeginSecondHalfLoad(Task summaryTask)
    {

        // The summary stage only starts moving once this is called, so the bar may sit at its
        // rubric value while waiting.
        await bar.UpdateBarAsync(summaryTask, 0.62f, 0.9f, new VXRLTranslation("teaching_load_summary_generate"), 0.3f);

        if (summaryTask.IsFaulted || summaryTask.IsCanceled)
        {
            // On failure the bar keeps its current value and clears the status text. With complete
            // and failed set, it switches EndingColor to FailColor.
            bar.UpdateBar(bar.slider.value, true, null, true);
            return;
        }

        float barTime = 0f;

        // This loop repeats the completed update each frame so DownloadComplete ramps up by
        // deltaTime per call. At 60 fps each frame adds about 0.0167, reaching 1 after about a
        // second.
        while (barTime < 1f)
        {
            bar.UpdateBar(1, true, new VXRLTranslation("teaching_load_ready"));
            barTime += Time.deltaTime;
            await Awaitable.NextFrameAsync();
        }

        OnReportLoadComplete?.Invoke();

    }

    internal static async Task DelayAsync(float seconds)
    {
        await Awaitable.WaitForSecondsAsync(seconds);
    }

    [Serializable]
    public class Bar
    {
        public Slider slider;
        public TextMeshProUGUI percentage;
        public TextMeshProUGUI status;
        public TextMeshProUGUI title;
        public Material material;

        /// <summary>
        /// Each frame the bar lerps towards targetValue by deltaTime times the multiplier, then
        /// clamps into the stage range. Example: slider 0.05, target 0.62, multiplier 0.3,
        /// deltaTime 0.02 gives 0.05 + 0.57 × 0.006 ≈ 0.0534. The bar approaches the target but
        /// does not reach it while the task runs. If asyncOp is already complete, the bar is not
        /// touched at all.
        /// </summary>
        public async Task UpdateBarAsync(Task asyncOp, float preTargetValue, float targetValue, VXRLTranslation status = null,float lerpSpeedMultiplier = 0.5f)
        {
            while (!asyncOp.IsCompleted)
            {
                float newValue = Mathf.Lerp(slider.value, targetValue, Time.deltaTime * lerpSpeedMultiplier);
                newValue = Mathf.Clamp(newValue, preTargetValue, targetValue);
                UpdateBar(newValue, false, status);

                await Awaitable.NextFrameAsync();
            }
        }


        public void UpdateBar(float percentage = 1, bool complete = false, VXRLTranslation status = null,bool failed =false)
        {
            // A null status or one with an empty key clears the status label instead of
            // translating.
            if (status == null || string.IsNullOrEmpty(status.Key))
            {
                VXRLTranslationHandler.ClearImmediate(this.status);
            }
            else
            {
                VXRLTranslationHandler.TranslateImmediate(this.status, status);
            }
            slider.value = percentage;
            // Example: a slider value of 0.6234 displays as "62%".
            this.percentage.text = string.Format("{0}%", Mathf.Round(slider.value * 100));


            material.SetFloat("Progress", percentage);


            if (!complete)
            {
                // Reset the 'DownloadComplete' property to 0 if the download is not complete
                if (material.GetFloat("DownloadComplete") > 0)
                {
                    material.SetFloat("DownloadComplete", 0);
                }
                return;
            }

            // In the completed state DownloadComplete grows by one frame's deltaTime per call and
            // is capped at 1.
            float downloadComplete = material.GetFloat("DownloadComplete");
            if (downloadComplete < 1)
            {
                downloadComplete = Mathf.Clamp01(downloadComplete + Time.deltaTime);
                material.SetFloat("DownloadComplete", downloadComplete);
            }

            if (complete)
            {
                if(failed == true)
                {
                    material.SetColor("EndingColor", material.GetColor("FailColor"));
                }
                else
                {
                    material.SetColor("EndingColor", material.GetColor("SuccessColor"));
                }
            }
        }
    }


}
