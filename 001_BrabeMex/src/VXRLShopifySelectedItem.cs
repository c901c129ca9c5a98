/*
 * Enlarges one product image in the first image slot: SetBigImage copies the sprite of slot index
 * into slot 0 and turns on only that slot's marker.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VXR;
using TMPro;

public class VXRLShopifySelectedItem : VXRLShopifyProductPageItem
{
	private Image BigImage
	{
		get
		{
			if (images.Length == 0)
				return null;
			return images[0].image;
		}
	}

	public void SetBigImage(int index)
	{
		if (BigImage == null)
			return;

		BigImage.sprite = null;

		for (int i = 0; i < images.Length; i++)
		{
			if (images[i].image == null)
				continue;
			if (i == index)
				BigImage.sprite = images[i].image.sprite;
			if (images[i].marker == null)
				continue;
			images[i].marker.SetActive(i == index);
		}
	}
}
