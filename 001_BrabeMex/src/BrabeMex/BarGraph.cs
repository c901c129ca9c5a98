/*
 * Keeps a list of named bars and recomputes every height after each add or change, so the tallest
 * bar always has height 1. Adding appends without checking names; changing looks bars up by name
 * and leaves unknown names alone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex
{
    /// <summary>
    /// A bar graph of named bars. Bars are added once, optionally with a description, and later
    /// changed by name; each bar's height is its value over the largest value.
    /// </summary>
    public class BarGraph : MonoBehaviour
    {
        private class Bar
        {
            public string name;
            public float value;
            public string description;
            /// <summary>
            /// Set only by Rescale. With values 2, 5 and 10 the heights are 0.2, 0.5 and 1.
            /// </summary>
            public float height;
        }

        private readonly List<Bar> bars = new List<Bar>();

        public void AddElements(params (string name, float value)[] elements)
        {
            foreach (var e in elements)
                bars.Add(new Bar { name = e.name, value = e.value, description = e.name });
            Rescale();
        }

        public void AddElements(params (string name, float value, string description)[] elements)
        {
            foreach (var e in elements)
                bars.Add(new Bar { name = e.name, value = e.value, description = e.description });
            Rescale();
        }

        public void ChangeElements(params (string name, float value)[] elements)
        {
            foreach (var e in elements)
            {
                // Find returns the first bar with that name, so with duplicate names only the
                // first one changes.
                Bar bar = bars.Find(x => x.name == e.name);
                if (bar != null)
                    bar.value = e.value;
            }
            Rescale();
        }

        public void ChangeElements(params (string name, float value, string description)[] elements)
        {
            foreach (var e in elements)
            {
                Bar bar = bars.Find(x => x.name == e.name);
                if (bar != null)
                {
                    bar.value = e.value;
                    bar.description = e.description;
                }
            }
            Rescale();
        }

        private void Rescale()
        {
            // Because max starts at 0, when no value is above 0 every height becomes 0 instead of
            // dividing by 0 or a negative.
            float max = 0;
            foreach (Bar b in bars)
                max = Mathf.Max(max, b.value);
            foreach (Bar b in bars)
                b.height = max > 0 ? b.value / max : 0;
        }
    }
}
