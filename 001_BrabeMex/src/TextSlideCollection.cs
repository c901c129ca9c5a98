/*
 * Ordered list of TextSlide assets that SlideshowManager pages through, created from the asset
 * menu.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "New Info Slide Collection", menuName = "Info Slideshow/Info Slide Collection")]
public class TextSlideCollection : ScriptableObject
{
    public List<TextSlide> slides = new List<TextSlide>();
}
