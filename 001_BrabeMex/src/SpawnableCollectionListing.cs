/*
 * Holds one collection button in the spawnable menu and the key used to find it. Deselecting makes
 * the button clickable again, and hides it when the entry is a subcategory.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VXR;
using TMPro;

public class SpawnableCollectionListing : MonoBehaviour
{
    public Button CollectionButton;
    public TextMeshProUGUI CollectionName;
    public bool isSubcategory;
    
    private string _identifier = "";
    
    /// <summary>
    /// Prefers the identifier set through SetIdentifier, then the visible name text, and falls back
    /// to an empty string.
    /// </summary>
    public string Identifier
    {
        get
        {
            if (!string.IsNullOrEmpty(_identifier))
                return _identifier;
            if (CollectionName)
                return CollectionName.text;
            return "";
        }
    }

    public void DeSelect()
    {
        CollectionButton.interactable = true;
        if (isSubcategory)
        {
            CollectionButton.gameObject.SetActive(false);
        }
    }

    public void SetIdentifier(string identifier)
    {
        _identifier = identifier;
    }
}
