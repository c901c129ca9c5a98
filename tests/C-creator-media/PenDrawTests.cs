/*
 * Builds a whiteboard with a PenDraw on a 64×32 render texture and an unlit material, and checks
 * that it draws and erases. The pen and eraser are Grabbables whose bodies start kinematic. A Hand
 * grabbing and then releasing the pen switches it live and back. Drawing stamps the pen colour
 * onto the material's texture, and EraseAll restores the pixel first read as blank and plays the
 * private erase sound.
 */
using Autohand;
using UnityEngine;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: the in-world whiteboard pen and eraser (PenDraw): taking a tool in hand makes it live,
    // strokes stamp the pen colour on the board, erase-all restores the blank board.
    public class PenDrawTests : EngineRun
    {
        static Grabbable Tool(string name, out Rigidbody body)
        {
            var go = new GameObject(name);
            body = go.AddComponent<Rigidbody>();
            // Starts kinematic; the test expects a grab to clear this and a release to set it
            // again.
            body.isKinematic = true;
            return go.AddComponent<Grabbable>();
        }

        [Fact]
        public void GrabbedPenDrawsAndEraseAllRestoresTheBoard()
        {
            var board = new GameObject("Board");
            board.SetActive(false);
            var pen = board.AddComponent<PenDraw>();
            pen.renderTex = new RenderTexture(64, 32, 0);
            pen.targetMaterial = new Material(Shader.Find("Unlit/Texture"));
            pen.writerGrabbable = Tool("Pen", out var penBody);
            pen.writerRB = penBody;
            pen.eraserGrabbable = Tool("Eraser", out var eraserBody);
            pen.eraserRB = eraserBody;
            var eraseAll = board.AddComponent<AudioSource>();
            eraseAll.clip = AudioClip.Create("wipe", 44100, 1, 44100, false);
            // eraseAllSound is non-public, so it is assigned by reflection.
            typeof(PenDraw).GetField("eraseAllSound", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(pen, eraseAll);
            board.SetActive(true);
            EngineLoop.Run(1);

            // After one step the material's main texture is a Texture2D as wide as the render
            // texture. Its untouched pixel at (20, 10) is kept as the blank colour.
            var tex = (Texture2D)pen.targetMaterial.mainTexture;
            Assert.Equal(64, tex.width);
            Color blank = tex.GetPixel(20, 10);

            var hand = new GameObject("Hand").AddComponent<Hand>();
            hand.TryGrab(pen.writerGrabbable);
            Assert.True(pen.isWriterActive);
            Assert.False(penBody.isKinematic);

            // A stroke stamps 10x10 squares (pen size 5) along the line; the end point is not stamped.
            pen.DrawBetweenPoints(new Vector2(10, 10), new Vector2(30, 10));
            Assert.Equal(Color.green, tex.GetPixel(20, 10));
            // The first stamp, centred at (10, 10) with size 5, reaches back to (5, 5).
            Assert.Equal(Color.green, tex.GetPixel(5, 5));
            // A stamp at the end point (30, 10) would reach x = 34, so a blank pixel there shows
            // that the end point was not stamped.
            Assert.Equal(blank, tex.GetPixel(34, 10));

            hand.Release();
            Assert.False(pen.isWriterActive);
            Assert.True(penBody.isKinematic);

            pen.EraseAll();
            Assert.Equal(blank, tex.GetPixel(20, 10));
            Assert.True(eraseAll.isPlaying);
        }
    }
}
