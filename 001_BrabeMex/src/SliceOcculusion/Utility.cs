/*
 * Static helpers for hits on a texture: converting UV coordinates to texel indices, choosing which
 * color channel a tool clears, and finding or rotating texel offsets around the texture center.
 * Every method is static and keeps no state.
 */
using UnityEngine;

namespace SliceOcculusion {
    public class Utility : MonoBehaviour {

        public enum ToolType{
            Tools_Scalpel,
            Tools_Scissors,
            Tools_Probe_Tip
        }

        /// <summary>
        /// Example: value 0.5 mapped from 0..1 onto 1..256 gives (0.5 - 0) * 255 / 1 = 127.5.
        /// </summary>
        public static float Map(float value, float low1, float high1, float low2, float high2) {
            return (value - low1) * (high2 - low2) / (high1 - low1);
        }

        /// <summary>
        /// Example: on a 256x256 texture, uv (1,1) maps to 255 per axis. uv (0.5,0.5) maps to
        /// 127.5, which RoundToInt turns into 128.
        /// </summary>
        public static Vector2Int ConvertUVToTextureCoordinates(Vector2 uv, Texture2D targetTexture) {
            Vector2 PixelCoordinates = new Vector2(Map(uv.x, 0, 1, 1, targetTexture.width),
                Map(uv.y, 0, 1, 1, targetTexture.height));

            return new Vector2Int(Mathf.RoundToInt(PixelCoordinates.x), Mathf.RoundToInt(PixelCoordinates.y));
        }

        /// <summary>
        /// Each tool zeroes one channel and keeps the other two, with alpha forced to 1. The
        /// scalpel clears red, the scissors green and the probe tip blue.
        /// </summary>
        public static Color CalcNewPixelCol(ToolType tool, Color currentCol) {
            Color newCol;
            switch (tool)
            {
                case ToolType.Tools_Scalpel:
                    newCol = new Color(0, currentCol.g, currentCol.b, 1);
                    break;
                case ToolType.Tools_Scissors:
                    newCol = new Color(currentCol.r, 0, currentCol.b, 1);
                    break;
                case ToolType.Tools_Probe_Tip:
                    newCol = new Color(currentCol.r, currentCol.g, 0, 1);
                    break;
                // An unknown tool logs a message and yields black.
                default:
                    Debug.Log("Error In New Pixel Col");
                    newCol = Color.black;
                    break;
            }
   
            return newCol;
        }

        public static Vector2Int GetPixelOffsetFromCenter(Vector2Int size, int x, int y) {
            Vector2Int center = GetTextureCenter(size);
            return new Vector2Int(x - center.x, y - center.y);
        }

        /// <summary>
        /// Integer division runs before FloorToInt, so the center is (size - 1) / 2 rounded toward
        /// zero. Example: width 256 gives 127, and width 5 gives 2.
        /// </summary>
        public static Vector2Int GetTextureCenter(Vector2Int size) {
            return new Vector2Int(Mathf.FloorToInt((size.x - 1) / 2), Mathf.FloorToInt((size.y - 1) / 2));
        }

        /// <summary>
        /// Rotates texel (x, y) counterclockwise by angle degrees about the texture center. It
        /// returns the offset from that center, not an absolute texel position.
        /// </summary>
        public static Vector2Int RotateSingleVector2Int(int x, int y, Vector2Int size, float angle) {

            angle = angle * Mathf.PI / 180; // Convert To Radians 

            Vector2Int center = GetTextureCenter(size); // To center around the image

            // Example: size 5x5 (center 2,2), texel (4,2) and angle 90 give the offset (0,2).
            return new Vector2Int (
                Mathf.RoundToInt((Mathf.Cos(angle) * (x - center.x)) - (Mathf.Sin(angle) * (y - center.y))),
                Mathf.RoundToInt((int)((Mathf.Sin(angle) * (x - center.x)) + (Mathf.Cos(angle) * (y - center.y))))); // center adjusted

        }

    }
}
