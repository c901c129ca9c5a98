using UnityEngine;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: the minimap (Minimap, TrackedObject): each tracked object's icon sits where the object stands on the
    // map's world area and follows it; zooming scales the map and pans it against the focus.
    public class MinimapTests : EngineRun
    {
        [Fact]
        public void IconsFollowTheirObjectsAndZoomingScalesAndPansTheMap()
        {
            var minimapGo = new GameObject("Minimap", typeof(RectTransform));
            var mapGo = new GameObject("Map", typeof(RectTransform));
            mapGo.transform.SetParent(minimapGo.transform, false);
            var map = (RectTransform)mapGo.transform;
            var minimap = minimapGo.AddComponent<Minimap>()
                .With("mapSizeX", new Vector2(-50f, 50f))
                .With("mapSizeY", new Vector2(-50f, 50f));

            var player = new GameObject("Player");
            player.transform.position = new Vector3(0f, 0f, 25f);
            var tracked = player.AddComponent<TrackedObject>();
            minimap.With("focus", tracked);
            var cart = new GameObject("Cart");
            cart.transform.position = new Vector3(-50f, 0f, -50f);
            cart.AddComponent<TrackedObject>();
            EngineLoop.Run(1);

            Assert.Equal(2, map.childCount);
            var playerIcon = (RectTransform)map.GetChild(0);
            var cartIcon = (RectTransform)map.GetChild(1);
            Assert.Equal(new Vector2(0.5f, 0.75f), playerIcon.anchorMin);
            Assert.Equal(Vector2.zero, cartIcon.anchorMin);

            player.transform.position = new Vector3(30f, 0f, 25f);
            EngineLoop.Run(1);
            Assert.Equal(new Vector2(0.8f, 0.75f), playerIcon.anchorMax);

            minimap.ToggleZoom();
            EngineLoop.Run(20);
            Assert.Equal(2f, map.localScale.x, 4);
            // Fully blended, the map is moved against the focus by the zoom: 0.5 + (0.5 - 0.8) * 2.
            Assert.Equal(-0.1f, map.anchorMin.x, 3);
            Assert.Equal(0f, map.anchorMin.y, 3);
        }
    }
}
