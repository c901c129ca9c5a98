/*
 * Shows one page object at a time from _pageObjects, starting at page 0 each time the component is
 * enabled. Next and Prev step the index one page at a time and stop at the ends rather than
 * wrapping.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiPartMenu : MonoBehaviour
{
    [SerializeField] private List<GameObject> _pageObjects;
    [SerializeField] private GameObject _pageIconParent;
    [SerializeField] private Sprite _pageImage;
    [SerializeField] private Color _activePageColor;
    [SerializeField] private Color _inactivePageColor;
    private int _currentPage;

    private void OnEnable()
    {
        for (int i = 0; i < _pageObjects.Count; i++)
        {
        }

        _currentPage = 0;
        ShowPage();
    }

    public void ShowPage()
    {
        ShowPage(_currentPage);
    }

    /// <summary>
    /// Deactivates every page, then activates the requested one; a page outside 0 to Count - 1
    /// makes the list indexer throw.
    /// </summary>
    public void ShowPage(int page)
    {
        foreach (GameObject obj in _pageObjects)
        {
            obj.SetActive(false);
        }

        _pageObjects[page]?.SetActive(true);
        _currentPage = page;
    }

    public void Next()
    {
        // Example: with 3 pages, index 2 is the last, so Next returns without change.
        if (_currentPage >= _pageObjects.Count - 1)
            return;

        _currentPage++;
        ShowPage();
    }

    public void Prev()
    {
        if (_currentPage == 0)
            return;

        _currentPage--;
        ShowPage();
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
