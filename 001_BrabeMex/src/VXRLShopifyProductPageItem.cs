/*
 * Fills one product card from a VXRLShopifyProduct: titles, description, formatted price and
 * shadow. It also downloads the product's images into the slots whose shopifyIndex matches each
 * URL's position. Each Init or Clear bumps a load counter, destroys the sprites and textures made
 * for the previous product and blanks the slots, so late downloads for an earlier product are
 * thrown away. The buttons are disabled whenever the runtime settings do not allow the shop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VXR;
using TMPro;
using System.Threading.Tasks;
using NaughtyAttributes;
using VXRLRuntimeSettings = SELSABEXRuntimeSettings;

public class VXRLShopifyProductPageItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI shortTitle;
    [SerializeField] private TextMeshProUGUI longTitle;
    [SerializeField] private TextMeshProUGUI description;
    [SerializeField] protected TextMeshProUGUI price;

    [SerializeField] private Button quickAddButton;
    public ShopifyImage[] images;

    public Image shadow;
    public Button Button;
    private VXRLShopifyProduct product;
    public VXRLShopifyProduct Product => product;
    /// <summary>
    /// Incremented by each SetImage; a download keeps its result only if the counter still holds
    /// the value it had when that download started.
    /// </summary>
    private int loadVersion;
    /// <summary>
    /// Sprites this card created; they are destroyed along with their textures on the next
    /// SetImage.
    /// </summary>
    private readonly List<Sprite> createdSprites = new List<Sprite>();

    public void PreventUse(bool value)
    {
        if (quickAddButton)
            quickAddButton.interactable = !value;
        if (Button)
            Button.interactable = !value;
    }

    public void Clear() => Init(null);

    public virtual void Init(VXRLShopifyProduct product)
    {
        this.product = product;

        string shortTitleValue = "";
        string longTitleValue = "";
        string descriptionValue = "";
        string priceValue = "";
        bool showShadow = false;
        if (product != null)
        {
            shortTitleValue = product.ShortName;
            longTitleValue = product.LongName;
            descriptionValue = product.Description;
            // USD shows as "$12.50"; any other currency shows the two-decimal price followed by
            // its code, such as "12.50 EUR".
            priceValue = product.CurrencyCode == "USD" ? string.Format("${0:F2}", product.Price) : string.Format("{0:F2} {1}", product.Price, product.CurrencyCode);
            showShadow = product.ShowShadow;
        }

        if (shortTitle)
            shortTitle.text = shortTitleValue;
        if (longTitle)
            longTitle.text = longTitleValue;
        if (description)
            description.text = descriptionValue;
        if (price)
            price.text = priceValue;
        if (shadow)
            shadow.gameObject.SetActive(showShadow);

        // Runs on every Init, including Clear, so the buttons follow the current shop setting.
        PreventUse(!VXRLRuntimeSettings.Instance.AllowShopify);
        SetImage();
    }

    private void SetImage()
    {
        loadVersion++;
        foreach (var sprite in createdSprites)
        {
            if (sprite)
            {
                Destroy(sprite.texture);
                Destroy(sprite);
            }
        }
        createdSprites.Clear();

        // Every image slot is blanked first, so an old product's pictures do not stay
        // visible.
        foreach (var image in images)
        {
            if (image.image == null)
                continue;
            image.image.sprite = null;
        }
        if (Product == null)
            return;

        // A URL at position i loads into every slot with shopifyIndex i, each through its own
        // download; empty URLs leave their slots blank.
        for (int i = 0; i < Product.ImageURLs.Count; i++)
        {
            if (!string.IsNullOrEmpty(Product.ImageURLs[i]))
            {
                foreach (var image in images)
                {
                    if (image.shopifyIndex != i)
                        continue;
                    if (image.image == null)
                        continue;
                    // The download is not awaited. A download that finishes after the card
                    // has been refilled or cleared is discarded.
                    LoadImage(Product.ImageURLs[i], image.image);
                }
            }
        }
    }

    private async Task LoadImage(string url, Image imageComponent)
    {
        // Captured before the first await, while it still matches the SetImage call that started
        // this load.
        int version = loadVersion;
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
        var asyncOp = www.SendWebRequest();
        while (!asyncOp.isDone)
            await Awaitable.NextFrameAsync();

        // On failure the error is logged and the slot stays blank.
        if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError(www.error);
        }
        else
        {
            Texture2D texture = ((DownloadHandlerTexture)www.downloadHandler).texture;
            // A newer SetImage has run since this load began, so the texture is destroyed instead
            // of being shown or tracked.
            if (version != loadVersion)
            {
                Destroy(texture);
                return;
            }
            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            createdSprites.Add(sprite);
            imageComponent.sprite = sprite;
        }
    }

    public void RebuildDescriptionLayout(ScrollRect descriptionScrollRect)
    {
        // Does nothing for an empty or inactive card, since a coroutine cannot start on an
        // inactive object.
        if (Product == null || !gameObject.activeInHierarchy)
            return;

        if (!descriptionScrollRect || !description)
            return;

        StartCoroutine(RebuildLayout());

        IEnumerator RebuildLayout()
        {
            // Waits frame by frame until both the scroll view and the description are active, then
            // until the end of the frame. It then rebuilds from the text outward to the scroll
            // rect's own transform, so each parent sizes around its updated children.
            while (!descriptionScrollRect.gameObject.activeSelf)
                yield return null;
            while (!this.description.gameObject.activeSelf)
                yield return null;
            yield return new WaitForEndOfFrame();
            LayoutRebuilder.ForceRebuildLayoutImmediate(description.rectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(descriptionScrollRect.content);
            LayoutRebuilder.ForceRebuildLayoutImmediate(descriptionScrollRect.viewport);
            LayoutRebuilder.ForceRebuildLayoutImmediate(descriptionScrollRect.transform as RectTransform);
        }
    }

    [Serializable]
    public struct ShopifyImage
    {
        public Image image;
        public int shopifyIndex;
        public GameObject marker;
    }
}
