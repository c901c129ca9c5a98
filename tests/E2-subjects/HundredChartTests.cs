using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: the hundred chart and its number blocks. The chart lays out 1..100 in rows of ten, each
    // slot showing its own part of the chart's picture; a block drawn from the selected slot takes
    // its number, picture and place, from a fixed pool, and goes back when destroyed.
    public class HundredChartTests : EngineRun
    {
        static Mesh Quad() => new Mesh
        {
            vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, Vector3.one },
            uv = new[] { new Vector2(0f, 0.9f), new Vector2(0.1f, 0.9f), new Vector2(0f, 1f), new Vector2(0.1f, 1f) }
        };

        [Fact]
        public void SlotsAreNumberedInRowsOfTenAndBlocksComeFromASmallPool()
        {
            var slotPrefab = new GameObject("Slot prefab");
            slotPrefab.SetActive(false);
            var slotFilter = slotPrefab.AddComponent<MeshFilter>();
            slotFilter.sharedMesh = Quad();
            slotPrefab.AddComponent<AlgebraNumberBlockSlot>().meshFilter = slotFilter;
            var blockPrefab = new GameObject("Block prefab");
            blockPrefab.SetActive(false);
            blockPrefab.AddComponent<BoxCollider>();
            var template = blockPrefab.AddComponent<AlgebraScaleBlock>();
            template.meshFilter = blockPrefab.AddComponent<MeshFilter>();
            template.meshFilter.sharedMesh = Quad();
            template.meshRenderer = blockPrefab.AddComponent<MeshRenderer>();
            var origin = new GameObject("Origin").transform;
            origin.position = new Vector3(0f, 2f, 0f);
            var chart = new GameObject("Chart").AddComponent<AlgebraHundredChart>()
                .With("blockPrefab", blockPrefab).With("blockOrigin", origin)
                .With("distanceBetweenBlocks", 0.1f).With("blockPoolSize", 2);
            chart.numBlockSlotPrefab = slotPrefab;
            EngineLoop.Run(1);

            var slots = chart.GetComponentsInChildren<AlgebraNumberBlockSlot>(true);
            Assert.Equal(Enumerable.Range(1, 100), slots.Select(s => s.value).OrderBy(v => v));
            var slot37 = slots.Single(s => s.value == 37);
            Assert.Equal(0f, Vector3.Distance(new Vector3(0f, 1.7f, 0.6f), slot37.transform.position), 4);
            Assert.Equal(0.6f, slot37.uvs[0].x, 4);
            Assert.Equal(0.6f, slot37.uvs[0].y, 4);
            Assert.Equal(0.1f, slots.Single(s => s.value == 1).uvs[1].x, 4);

            // The right hand's touch selects the slot (a physics overlap, which the stand-in never reports).
            chart.With("selectedSlot", slot37);
            chart.PoolNewBlock();
            var blocks = chart.GetComponentsInChildren<AlgebraScaleBlock>(true);
            Assert.Equal(2, blocks.Length);
            var block = blocks.Single(b => b.gameObject.activeSelf);
            Assert.Equal(37, block.value);
            Assert.Equal(slot37.transform.position, block.transform.position);
            Assert.Equal(slot37.uvs, block.meshFilter.mesh.uv);

            chart.PoolNewBlock();
            chart.PoolNewBlock();
            Assert.All(blocks, b => Assert.True(b.gameObject.activeSelf));

            chart.DestroyBlock(block.GetComponent<Collider>());
            chart.DestroyBlock(blockPrefab.GetComponent<Collider>());
            Assert.False(block.gameObject.activeSelf);
            Assert.Single(blocks, b => b.gameObject.activeSelf);
        }
    }
}
