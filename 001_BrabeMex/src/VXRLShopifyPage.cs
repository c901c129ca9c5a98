/*
 * Fetches up to 20 products from the Shopify Storefront GraphQL API. Each product is built from
 * its first variant's ID and price and up to 8 image URLs, and one page item per product is
 * instantiated beside the productDisplayPrefab template. GetShopifyProducts must finish before
 * SelectSpecificProduct can find entries in ShopEntries, which maps product IDs to their page
 * items. A network failure or cancellation returns false, and a response that cannot be parsed
 * swaps the scroll view for the error screen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using VXRLRuntimeSettings = SELSABEXRuntimeSettings;

public class VXRLShopifyPage : MonoBehaviour
{
    /// <summary>
    /// Template entry; copies are created under its parent, and the template itself is hidden after
    /// display.
    /// </summary>
    public VXRLShopifyProductPageItem productDisplayPrefab;
    /// <summary>
    /// The detail view; SetSelectedProduct re-initialises it with the chosen item's product.
    /// </summary>
    public VXRLShopifyProductPageItem selectedProduct;
    [SerializeField] private GameObject notAvailable;
    [SerializeField] private GameObject storeScrollview;
    [SerializeField] private GameObject storeErrorScreen;
    /// <summary>
    /// Collects every product parsed by PopulateShopifyProducts.
    /// </summary>
    private readonly List<VXRLShopifyProduct> shopifyProducts = new List<VXRLShopifyProduct>();
    public Dictionary<string, VXRLShopifyProductPageItem> ShopEntries = new Dictionary<string, VXRLShopifyProductPageItem>();

    public const string shopifyShopName = "rennomex";
    public const string storefrontAccessToken = "YOUR_STOREFRONT_ACCESS_TOKEN";
    /// <summary>
    /// Only the first variant is requested, so each product's price and variant ID come from that
    /// variant.
    /// </summary>
    private const string query = @"
    {
        products(first: 20) {
            edges {
                node {
                    id
                    title
                    descriptionHtml
                    images(first: 8) {
                        edges {
                            node {
                                url
                            }
                        }
                    }
                    variants(first: 1) {
                        edges {
                            node {
                                id
                                priceV2 {
                                    amount
                                    currencyCode
                                }
                            }
                        }
                    }
                }
            }
        }
    }";
    
    public void SetSelectedProduct(VXRLShopifyProductPageItem pageItem)
    {
        selectedProduct.Init(pageItem.Product);
    }
    
    public async Task<bool> GetShopifyProducts()
    {
        // Showing the scroll view and hiding the error screen up front clears any earlier error
        // state before each fetch.
        storeScrollview.SetActive(true);
        storeErrorScreen.SetActive(false);
        
        string url = $"https://{shopifyShopName}.myshopify.com/api/2025-04/graphql";

        UnityWebRequest www = new UnityWebRequest(url, "POST")
        {
            uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes("{\"query\": \"" + query.Replace("\n", "\\n") + "\"}")),
            downloadHandler = new DownloadHandlerBuffer()
        };
        
        www.SetRequestHeader("Accept", "application/json");
        www.SetRequestHeader("Content-Type", "application/json");
        www.SetRequestHeader("X-Shopify-Storefront-Access-Token", storefrontAccessToken);

        UnityWebRequestAsyncOperation asyncOp = www.SendWebRequest();
        
        while (!asyncOp.isDone)
        {
            await Awaitable.NextFrameAsync();
        }
        
        // This is checked after the request finishes, so a reload in progress drops the result
        // before anything is parsed.
        if (VXRLReload.ShouldCancelAsap)
        {
            return false;
        }
        
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(www.error);
            return false;
        }
       
        // Any missing field makes the indexing chain throw, and the exception is caught below; in
        // that case the method still returns true.
        try
        {
            string response = www.downloadHandler.text;
            JObject json = JObject.Parse(response);
            
            PopulateShopifyProducts(json);
            DisplayProducts();
        }
        catch
        {
            storeScrollview.SetActive(false);
            storeErrorScreen.SetActive(true);
        }
        
        return true;
    }

    private void PopulateShopifyProducts(JObject json)
    {
        foreach (JToken productToken in json["data"]["products"]["edges"])
        {
            string id = productToken["node"]["id"].ToString();
            // Index 0 is the single variant that the query asks for.
            string variantID = productToken["node"]["variants"]["edges"][0]["node"]["id"].ToString();
            string title = productToken["node"]["title"].ToString();
            string description = productToken["node"]["descriptionHtml"].ToString();
            
            JToken imagesObj = productToken["node"]["images"]["edges"];
            List<string> images = new List<string>();

            foreach (JToken imagesToken in imagesObj)
            {
                var image = imagesToken["node"]["url"].ToString();
                images.Add(image);
            }
            
            var price = productToken["node"]["variants"]["edges"][0]["node"]["priceV2"]["amount"].ToString();
            var currency = productToken["node"]["variants"]["edges"][0]["node"]["priceV2"]["currencyCode"].ToString();
            VXRLShopifyProduct shopifyProduct = new VXRLShopifyProduct(id, variantID, title, description, images, price, currency);
            shopifyProducts.Add(shopifyProduct);
        }
    }

    private void DisplayProducts()
    {
        // Entries follow SortOrder rather than API order, and ShopEntries keeps the last entry for
        // a repeated ID.
        foreach (VXRLShopifyProduct product in shopifyProducts.OrderBy(p => p.SortOrder))
        {
            VXRLShopifyProductPageItem newEntry =
                Instantiate(productDisplayPrefab, productDisplayPrefab.transform.parent);
            newEntry.Init(product);
            ShopEntries[product.ProductId] = newEntry;
        }
        
        productDisplayPrefab.gameObject.SetActive(false);
        // Products are still built when AllowShopify is off; the notAvailable overlay is then
        // shown over them.
        notAvailable.SetActive(!VXRLRuntimeSettings.Instance.AllowShopify);
    }

    public void SelectSpecificProduct(string productId)
    {
        if (VXRLRuntimeSettings.Instance.AllowShopify && ShopEntries.TryGetValue(productId, out VXRLShopifyProductPageItem productItem))
        {
            // Opening a product simulates a click on its page item's button. If Shopify is off or
            // the ID is unknown, the Store sidebar button is invoked instead.
            productItem.Button.onClick?.Invoke();
            return;
        }
        
        VXRLMenu.SidebarButtons.Store.Invoke();
    }
}
