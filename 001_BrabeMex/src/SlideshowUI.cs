/*
 * Shows one slide at a time from mySlides and keeps the arrow objects in step with the position.
 * Each slide's title and content are written either as plain text or through
 * VXRLTranslationHandler translation keys. Start shows slide 0, and IncrementIndex moves one step
 * and refreshes the texts and arrows.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Autohand;

/// <summary>
/// Slideshow Slide UI.
/// </summary>
public class SlideshowUI : MonoBehaviour
{
    /// <summary>
    /// Must hold at least one slide, because Start indexes slides[0] directly and an empty list
    /// throws.
    /// </summary>
    public SlideList mySlides = new SlideList();

    [SerializeField] private GameObject rightArrow;
    [SerializeField] private GameObject leftArrow;

    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text contentText;

    /// <summary>
    /// Whether the slide texts are shown through their translation keys instead of the plain text.
    /// </summary>
    public bool useTranslation;

    /// <summary>
    /// Index of the current slide, kept between 0 and slides.Count - 1 by IncrementIndex.
    /// </summary>
    private int index = 0;
    void Start()
    {
        // A null first slide skips the text setup, but the arrows are still set.
        if (mySlides.slides[0] != null)
        {
            if (titleText)
            {
                if (useTranslation) 
                {
                    VXRLTranslationHandler.Translate(titleText, mySlides.slides[index].titleTranslationKey);
                }
                else
                {
                    titleText.text = mySlides.slides[index].title;
                }
            }
            if (contentText)
            {
                if (useTranslation) 
                {
                    VXRLTranslationHandler.Translate(contentText, mySlides.slides[index].contentTranslationKey);
                }
                else
                {
                    contentText.text = mySlides.slides[index].content;
                }
            }
        }

        SetArrows();
    }

    /// <summary>
    /// Clamps rather than wraps: stepping forward at the last slide or back at the first leaves
    /// index unchanged, yet the texts and arrows are still rewritten.
    /// </summary>
    public void IncrementIndex(bool forward)
    {
        if (forward)
        {
            if (index < mySlides.slides.Count - 1)
                index += 1;
        }
        else
        {
            if (index > 0)
                index -= 1;
        }

        if (titleText)
        {
            if (useTranslation) 
            {
                VXRLTranslationHandler.Translate(titleText, mySlides.slides[index].titleTranslationKey);
            }
            else
            {
                titleText.text = mySlides.slides[index].title;
            }            
        }
        if (contentText)
        {
            if (useTranslation) 
            {
                VXRLTranslationHandler.Translate(contentText, mySlides.slides[index].contentTranslationKey);
            }
            else
            {
                contentText.text = mySlides.slides[index].content;
            }            
        }

        SetArrows();
    }

    /// <summary>
    /// The left arrow shows unless on the first slide, the right arrow unless on the last. Example:
    /// with 3 slides at index 2, only the left arrow is active.
    /// </summary>
    public void SetArrows()
    {
        if (leftArrow != null)
        {
            leftArrow.SetActive(index > 0);
        }
        if (rightArrow != null)
        {
            rightArrow.SetActive(index < mySlides.slides.Count - 1);
        }
    }

    /// <summary>
    /// Sets the right arrow regardless of position; the next SetArrows call, made by
    /// IncrementIndex, recomputes it from the index.
    /// </summary>
    public void SetForwardArrowActive(bool active)
    {
        if (rightArrow != null)
        {
            rightArrow.SetActive(active);
        }
    }

    [Serializable]
    public class Slide
    {
        public string title;

        /// <summary>
        /// TextArea gives the inspector text box between 10 and 20 lines.
        /// </summary>
        [TextArea(10, 20)]
        public string content;

        /// <summary>
        /// These keys are used instead of title and content when useTranslation is set.
        /// </summary>
        public string titleTranslationKey;
        public string contentTranslationKey;
    }

    [Serializable]
    public class SlideList
    {
        public List<Slide> slides;
    }
}
