/*
 * Pages through the slides of a TextSlideCollection, showing translated text, an optional title
 * and an optional image toggle. NextSlide and PreviousSlide wrap the index and both call
 * DisplaySlide, which reads everything from the slide at the current index. Start shows the first
 * slide when the collection has any.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SlideshowManager : MonoBehaviour
{
    [Header("UI Components")]
    [SerializeField] private TextMeshProUGUI info_text;
    [SerializeField] private TextMeshProUGUI info_title_text;
    [SerializeField] private TextMeshProUGUI page_number_text;
    [SerializeField] private GameObject title_panel;
    [SerializeField] private Image image;
    [SerializeField] private Toggle toggle_image;
    private Image image_content;

    [Header("Slide Data")]
    [SerializeField] private TextSlideCollection slide_collection;
    private int current_slide_index = 0;

    void Start()
    {
        image_content = image.GetComponent<Image>();
        if (slide_collection != null && slide_collection.slides.Count > 0)
        {
            DisplaySlide(); // Show first slide
        }
        else
        {
            Debug.LogWarning("Slide collection is empty or not assigned.");
        }
    }

    public void NextSlide()
    {
        if (slide_collection == null || slide_collection.slides.Count == 0) return;

        // Wraps forward: with five slides, index 4 becomes 0.
        current_slide_index = (current_slide_index + 1) % slide_collection.slides.Count;
        DisplaySlide();
    }

    public void PreviousSlide()
    {
        if (slide_collection == null || slide_collection.slides.Count == 0) return;

        current_slide_index--;
        // Wraps backward: from 0 it goes to the last slide, index 4 with five slides.
        if (current_slide_index < 0)
        {
            current_slide_index = slide_collection.slides.Count - 1;
        }
        DisplaySlide();
    }

    private void DisplaySlide()
    {
        // The image toggle is switched off on every page change, even when a null slide then
        // returns early.
        toggle_image.isOn = false;
        TextSlide slide = slide_collection.slides[current_slide_index];
        // A null entry leaves the previous slide's text on screen.
        if (slide == null) return;

        VXRLTranslationHandler.Translate(info_text, slide.GetTextTranslation());

        // The index is zero-based and the page label is one-based.
        page_number_text.text = (current_slide_index + 1).ToString();

        if (!slide.HasTitle)
        {
            title_panel.SetActive(false);
        }
        else
        {
            title_panel.SetActive(true);
            VXRLTranslationHandler.Translate(info_title_text, slide.GetTitleTranslation());
        }
        if (slide.sprite != null)
        {
            image_content.sprite = slide.sprite;
            toggle_image.gameObject.SetActive(true);
        }
        else
        {
            // Without a sprite, the image keeps its old sprite but its toggle is hidden.
            toggle_image.gameObject.SetActive(false);
        }
    }
}
