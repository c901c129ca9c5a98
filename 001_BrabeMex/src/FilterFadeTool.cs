/*
 * Thin wrappers that forward to VXRLPlayerColorFilter: timed fades using black, plus a
 * pass-through for a manual value.
 */
using UnityEngine;

public class FilterFadeTool : MonoBehaviour
	{
		public void FadeIn(float time)
		{
			VXRLPlayerColorFilter.ColorFilterChange(Color.black, time, true);
		}

		public void FadeOut(float time)
		{
			VXRLPlayerColorFilter.ColorFilterChange(Color.black, time, false);
		}

		public void ManualFade(float value)
		{
			VXRLPlayerColorFilter.ManualChange(value);
		}
	}
