/*
 * A scriptable asset that finds a sprite by key and puts it on a given UI image, leaving the image
 * unchanged when no entry matches.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "newDynamicButton", menuName = "BrabeMex/AvatarDynamicButton")]
public sealed class AvatarDynamicButton : ScriptableObject
{
    [System.Serializable]
    public struct DynamicButtonDictionary { public string key; public Sprite value; }
	public DynamicButtonDictionary[] possibilities;

	public void UpdateImage(Image displayImage, string key)
	{
		// For "a_b_c" the key becomes "b"; a key without an underscore is used whole.
		if (key.Split('_').Length > 1)
			key = key.Split('_')[1];

		Sprite newSprite = null;
		for (int i = 0; i < possibilities.Length; i++)
		{
			if (possibilities[i].key == key)
			{
				newSprite = possibilities[i].value;
				break;
			}
		}

		if (newSprite != null)
			displayImage.sprite = newSprite;
	}
}
