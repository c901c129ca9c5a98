/*
 * After every scene load, finds each TextMeshPro in the scene, inactive ones included, and passes
 * it to Apply. Where a direct child SpriteRenderer shares the text's sorting layer, Apply adds a
 * SortingGroup and lifts the text above those sprites.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;


public static class TextBackgroundSorting
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Register()
    {
        // Removing the handler before adding it keeps it from being attached twice if Register
        // runs again.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

    static void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        foreach (GameObject go in scene.GetRootGameObjects())
        {
            foreach (TextMeshPro text in go.GetComponentsInChildren<TextMeshPro>(true))
            {
                Apply(text);
            }
        }

    }

    public static void Apply(TextMeshPro text)
    {
        bool matchFound = false;
        {
            // first, find if there is a 'background' sprite, and also get min/max ordering stuff
            int minSpriteOrder = text.sortingOrder;
            // The minimum starts at the text's own order, so the group's order is never above it.
            // For example, with text order 5 and child sprites at 2 and 7, the group gets 2 and
            // the text becomes 8.
            int maxSpriteOrder = int.MinValue;
            // Enumerating a Transform yields only its direct children, so deeper sprites are
            // ignored.
            foreach (Transform checkTransform in text.transform)
            {
                SpriteRenderer sr;
                if (checkTransform.TryGetComponent<SpriteRenderer>(out sr))
                {
                    if (sr.sortingLayerID == text.sortingLayerID)
                    {
                        matchFound = true;
                        minSpriteOrder = Mathf.Min(minSpriteOrder, sr.sortingOrder);
                        maxSpriteOrder = Mathf.Max(maxSpriteOrder, sr.sortingOrder);
                    }
                }
            }

            // do we already have our SortingGroup?
            SortingGroup sortingGroup;
            // With no sprite on the same layer, the text is left unchanged.
            if (matchFound)
            { 

            // An existing SortingGroup keeps its own layer and order.
            if (text.TryGetComponent<SortingGroup>(out sortingGroup))
            {
                // this one already has one, do nothing
            }
            else
            {
                // add sorting group, because those happen to work
                SortingGroup group = text.gameObject.AddComponent<SortingGroup>();
                group.sortingLayerID = text.sortingLayerID;
                group.sortingOrder = minSpriteOrder;
            }

            // check text is on top
            if (text.sortingOrder <= maxSpriteOrder)
            {
                text.sortingOrder = maxSpriteOrder + 1;
            }
        }
        }
    }
}
