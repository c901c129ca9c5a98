/*
 * Shows one lesson image. Once an image id is set and the object is enabled, it asks the asset
 * downloader for the texture and waits for the callback in a coroutine. It then fits the raw image
 * to the texture's aspect ratio and paints the background with a radial gradient built from the
 * picture's dominant hue. A blank id or the text "null" shows the error group instead, and a
 * failed download does the same with its own message. The isLoaded flag is set after either
 * outcome and stops later enables from starting another download, while the spinner is shown only
 * while the request is pending.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

namespace AIPlayer
{
    public class LessonImage : MonoBehaviour
    {
        public TextMeshProUGUI numberTextObj;

        [Header("Image Formatting")]
        public Canvas canvas;
        public RawImage imageRef;
        public AspectRatioFitter aspectFitter;
        /// <summary>
        /// Written by the download callback and read after the wait; a null value after the wait
        /// means the download failed.
        /// </summary>
        Texture2D texture;
        public Image backgroundImage;

        [Header("Loading")]
        string imageId;
        /// <summary>
        /// Loading happens only in OnEnable, so SetImageId must run before the object is enabled;
        /// if it runs while the object is already active, nothing loads until the next OnEnable.
        /// </summary>
        bool imageIdSet;
        public GameObject loadingSpinner;
        bool isLoaded;

        [Header("Error Handling")]
        public GameObject errorGroup;
        public TextMeshProUGUI errorText;
        bool errored;

        void OnEnable()
        {
            if (isLoaded)
                return;
            if (!imageIdSet)
                return;

            // An id of only whitespace, or the word null in any letter case with surrounding
            // spaces such as " NULL ", counts as missing and never reaches the downloader.
            if (string.IsNullOrWhiteSpace(imageId) || string.Equals(imageId.Trim(), "null", System.StringComparison.OrdinalIgnoreCase))
            {
                errored = true;
                if (errorGroup != null)
                    errorGroup.SetActive(true);

                // Half-transparent black dims the image area behind the error group.
                if (imageRef != null)
                    imageRef.color = new Color(0, 0, 0, 0.5f);

                // Set the error text if it exists and is empty
                if (errorText != null && string.IsNullOrEmpty(errorText.text))
                    errorText.text = "No filename found";
            }
            else
            {
                StartCoroutine(LoadImage());
            }
        }

        /// <summary>
        /// Only stores the id; no download starts here.
        /// </summary>
        public void SetImageId(string id)
        {
            imageId = id;
            imageIdSet = true;
        }

        public string GetImageId()
        {
            return imageId;
        }

        // Set the error text of the error group (helps bubble up errors to the player based on what kind fails to load)
        public void SetErrorText(string text)
        {
            errorText.text = text;
        }

        // Reads the image asset from the platform
        IEnumerator LoadImage()
        {
            //If the file is an image, open it and show it
            errored = false;
            if (errorGroup != null)
                errorGroup.SetActive(false);
            if (imageRef != null)
                imageRef.color = Color.white;
            if (loadingSpinner != null)
                loadingSpinner.SetActive(true);

            bool imageDone = false;

            // The callback only records the texture and raises a flag, and the coroutine polls
            // that flag each frame, so all UI changes happen back in the coroutine.
            ExperienceAssetDownloader.Instance.RequestImage(imageId, ExperienceDeserializer.Instance.ExperienceId, (loadedTexture) =>
            {
                texture = loadedTexture;
                imageDone = true;
            });

            // wait for all to finish
            yield return new WaitUntil(() => imageDone);

            // Set lesson image
            if (texture == null)
            {
                errored = true;
                if (errorGroup != null)
                    errorGroup.SetActive(true);

                if (imageRef != null)
                    imageRef.color = new Color(0, 0, 0, 0.5f);

                if (errorText != null)
                    errorText.text = "Error downloading image file";
            }
            else
            {
                imageRef.texture = texture;

                // Width over height, e.g. 1920 x 1080 gives about 1.78, so the fitter sizes the
                // raw image without stretching it.
                aspectFitter.aspectRatio = (float)texture.width / (float)texture.height;

                ApplyDominantColorToBackground(texture);
            }

            isLoaded = true;

            // Turn off loading spinner
            if (loadingSpinner != null)
                loadingSpinner.SetActive(false);
        }

        // Sets the dominant and radial gradient colors
        public void ApplyDominantColorToBackground(Texture2D sourceTexture)
        {
            // Logs an error and leaves the background unchanged when either input is missing.
            if (sourceTexture == null || backgroundImage == null)
            {
                Debug.LogError("ImageObject: sourceTexture or backgroundImage is null!");
                return;
            }

            Color dominantColor = GetDominantColor(sourceTexture);
            // The gradient is a fixed 256 x 256 whatever the source size; clamp wrapping keeps the
            // edge pixels from blending with the opposite side, and bilinear filtering smooths it
            // when stretched over the background.
            Texture2D gradientTexture = CreateRadialGradientTexture(dominantColor, 256, 256);
            gradientTexture.wrapMode = TextureWrapMode.Clamp;
            gradientTexture.filterMode = FilterMode.Bilinear;

            Sprite gradientSprite = Sprite.Create(
                gradientTexture,
                new Rect(0, 0, gradientTexture.width, gradientTexture.height),
                new Vector2(0.5f, 0.5f)
            );

            backgroundImage.sprite = gradientSprite;
            // White leaves the sprite untinted, because the Image multiplies its color into the
            // sprite.
            backgroundImage.color = Color.white;
        }

        // Determines the dominant color of the image and corrects low saturation and brightness
        private Color GetDominantColor(Texture2D texture)
        {
            Texture2D readableTexture = texture;

            // Make the texture readable
            try
            {
                // GetPixel throws on a texture whose pixels are not readable on the CPU; the catch
                // then copies it through a temporary render texture into a new, readable
                // Texture2D.
                texture.GetPixel(0, 0);
            }
            catch
            {
                RenderTexture temp = RenderTexture.GetTemporary(
                    texture.width,
                    texture.height,
                    0,
                    RenderTextureFormat.ARGB32,
                    RenderTextureReadWrite.Linear
                );

                Graphics.Blit(texture, temp);
                // ReadPixels reads from whichever render texture is active, so temp is made active
                // for the copy and the previous target is restored afterwards.
                RenderTexture previous = RenderTexture.active;
                RenderTexture.active = temp;
                readableTexture = new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, false);
                readableTexture.ReadPixels(new Rect(0, 0, temp.width, temp.height), 0, 0);
                readableTexture.Apply();

                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(temp);
            }

            // About 48 samples per row: a 1024-wide image steps 21 pixels (1024 / 48), and any
            // image under 96 pixels wide steps by 1. The same step is used for rows.
            int sampleStep = Mathf.Max(1, readableTexture.width / 48);

            // A 10% border on each side is skipped; for 1024 wide the margin rounds from 102.4 to
            // 102, so x runs from 102 to 921.
            int margin = Mathf.RoundToInt(readableTexture.width * 0.10f);
            int marginY = Mathf.RoundToInt(readableTexture.height * 0.10f);

            int minX = margin;
            int maxX = readableTexture.width - margin;
            int minY = marginY;
            int maxY = readableTexture.height - marginY;

            // 48 hue buckets
            float[] weightSum = new float[48];
            // Each channel is summed already multiplied by the pixel's weight, so dividing by the
            // bucket's weight sum later gives a weighted average color.
            float[] rSum = new float[48];
            float[] gSum = new float[48];
            float[] bSum = new float[48];

            Color32[] px = readableTexture.GetPixels32();
            int w = readableTexture.width;
            int h = readableTexture.height;

            float cx = (w - 1) * 0.5f;
            float cy = (h - 1) * 0.5f;
            // Reciprocal of the center-to-corner distance, so a pixel's distance becomes 0 at the
            // center and 1 at a corner.
            float invMaxDist = 1f / Mathf.Sqrt(cx * cx + cy * cy);

            float totalWeight = 0f;

            for (int y = minY; y < maxY; y += sampleStep)
            {
                int row = y * w;

                for (int x = minX; x < maxX; x += sampleStep)
                {
                    Color32 c = px[row + x];
                    // Pixels with alpha under 200 of 255, or whose brightest channel is under
                    // 0.12, are skipped, so transparent areas and near-black shadows cast no vote.
                    if (c.a < 200) continue;

                    float r = c.r * (1f / 255f);
                    float g = c.g * (1f / 255f);
                    float b = c.b * (1f / 255f);

                    float maxRGB = Mathf.Max(r, Mathf.Max(g, b));
                    if (maxRGB < 0.12f) continue;

                    // Convert to HSV so we can weight pixels by saturation and brightness
                    Color.RGBToHSV(new Color(r, g, b, 1f), out float hue, out float s, out float v);

                    // 1) Weight by saturation
                    float weight = Mathf.Lerp(1.00f, 0.25f, Mathf.Clamp01((s - 0.05f) / 0.75f));

                    // 2) Penalize colors that are too dark to meaningfully tint the UI
                    float brightnessBias = Mathf.Lerp(0.35f, 1.0f, Mathf.Clamp01((v - 0.15f) / 0.70f));

                    // 3) Subject-center bias (downweight edges)
                    float dx = x - cx;
                    float dy = y - cy;
                    float dist = Mathf.Clamp01(Mathf.Sqrt(dx * dx + dy * dy) * invMaxDist);
                    // Edge falloff is gentle: dist 0.5 gives 0.5^1.5 ≈ 0.354 and a factor of about
                    // 0.86, while a corner (dist 1) keeps 0.60.
                    float centerBias = Mathf.Lerp(1.0f, 0.60f, Mathf.Pow(dist, 1.5f));

                    // Example: a center pixel with s 0.05 and v 0.85 gets 1.00 * 1.00 * 1.00,
                    // while a center pixel with s 0.8 or more gets 0.25, so muted tones outweigh
                    // vivid ones.
                    float weight2 = weight * brightnessBias * centerBias;

                    // Bucket by hue
                    int bucket = Mathf.Clamp(Mathf.FloorToInt(hue * 48f), 0, 48 - 1);

                    // Hue 0..1 maps to 48 slices; hue 0.5 lands in bucket 24, and the clamp keeps
                    // hue 1.0 in bucket 47.
                    weightSum[bucket] += weight2;
                    rSum[bucket] += r * weight2;
                    gSum[bucket] += g * weight2;
                    bSum[bucket] += b * weight2;

                    totalWeight += weight2;
                }
            }

            // Picks the heaviest bucket; on a tie the lower index wins, because only a strictly
            // greater sum replaces the current best.
            int bestBucket = -1;
            float bestWeight = 0f;

            for (int i = 0; i < 48; i++)
            {
                if (weightSum[i] > bestWeight)
                {
                    bestWeight = weightSum[i];
                    bestBucket = i;
                }
            }

            Color dominant = Color.gray;
            // If no pixel passed the filters, as with a fully transparent or black image, gray is
            // used; the caps below then lift its brightness from 0.5 to 0.65.
            if (bestBucket >= 0 && bestWeight > 0.0001f)
            {
                dominant = new Color(
                    rSum[bestBucket] / bestWeight,
                    gSum[bestBucket] / bestWeight,
                    bSum[bestBucket] / bestWeight,
                    1f
                );
            }
            else
            {
                Debug.LogWarning("ImageObject: Could not determine dominant color (HSV), using gray fallback");
            }

            // Whatever color wins is forced into a soft range, with saturation at most 0.55 and
            // brightness at least 0.65; a dark red with v 0.3 comes back at v 0.65 with the same
            // hue.
            Color.RGBToHSV(dominant, out float bh, out float bs, out float bv);

            // Saturation helps it not be neon (cap extremes)
            bs = Mathf.Min(bs, 0.55f);

            // Brightness lower bound: don't go too dark
            bv = Mathf.Max(bv, 0.65f);

            dominant = Color.HSVToRGB(bh, bs, bv);

            return dominant;
        }

        // Returns a radial gradient texture from the dominant color
        private Texture2D CreateRadialGradientTexture(Color baseColor, int width, int height)
        {
            Texture2D texture = new Texture2D(width, height);
            float centerX = width / 2f;
            float centerY = height / 2f;
            // Distances are divided by the center-to-corner length, giving 0 at the center and
            // about 1 at the corners.
            float maxDistance = Mathf.Sqrt(centerX * centerX + centerY * centerY);
            // The center color is the base moved 12% toward white, and the edge color is the base
            // moved 55% toward black.
            Color centerColor = Color.Lerp(baseColor, Color.white, 0.12f);
            Color outerColor = Color.Lerp(baseColor, Color.black, 0.55f);

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    float dx = x - centerX;
                    float dy = y - centerY;
                    float distance = Mathf.Sqrt(dx * dx + dy * dy) / maxDistance;
                    // Cubing keeps most of the area near the center color: halfway out, 0.5
                    // becomes 0.125, so the blend is only 12.5% of the way to the outer color.
                    distance = Mathf.Pow(distance, 3f);
                    Color color = Color.Lerp(centerColor, outerColor, distance);
                    texture.SetPixel(x, y, color);
                }
            }

            // Apply uploads the SetPixel changes to the GPU; without it the sprite would not show
            // the gradient.
            texture.Apply();
            return texture;
        }
    }
}
