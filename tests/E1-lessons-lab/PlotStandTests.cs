/*
 * Exercises the plot stands with data cubes. Parse compiles one CSV file through CsvParser and
 * returns its plot. Stand builds, while inactive, a stand of the given AbstractPlot type with
 * every serialized field it reads, and the test's callback adds that type's own fields before the
 * stand is switched on. A data cube is then spawned with PhotonNetwork.Instantiate, carrying the
 * PlotData as instantiation data, and handed to OnDataCubeEnter. After a couple of frames the
 * tests read back bars, line positions, particles, tick marks and labels.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Autohand;
using BrabeMex.Startup;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Utilities.Plotting;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: a CSV file's plot, carried in a data cube, dropped on the bar chart stand (BarPlot).
    public class PlotStandTests : EngineRun
    {
        static GameObject Child(GameObject parent, string name) { var go = new GameObject(name); go.transform.SetParent(parent.transform); return go; }
        static TextMeshPro Tmp(GameObject parent, string name) => Child(parent, name).AddComponent<TextMeshPro>();
        /// <summary>
        /// Templates are built inactive unless asked otherwise, so their components do not awake or
        /// start as live objects.
        /// </summary>
        static GameObject Prefab(string name, bool active = false) { var go = new GameObject(name); go.SetActive(active); return go; }

        /// <summary>
        /// Overwrites plot.csv on each call and clears the static compiled flag so the new parser
        /// compiles again. It waits up to 60 frames and returns the first plot; extraPlots is
        /// emptied so that this plot comes from the file.
        /// </summary>
        static PlotData Parse(params string[] csv)
        {
            var folder = Path.Combine(Application.persistentDataPath, "Plot Data");
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "plot.csv"), csv);
            var compiled = typeof(CsvParser).GetField("_isDataCompiled", BindingFlags.Static | BindingFlags.NonPublic);
            compiled.SetValue(null, false);
            var parser = new GameObject("Plots").AddComponent<CsvParser>().Set("extraPlots", new PlotData[0]);
            Assert.True(EngineLoop.RunUntil(() => (bool)compiled.GetValue(null), 60));
            return parser.Plots[0];
        }

        // The stand as the scene holds it: axes, labels, scalers, grid box, handles and the edit menu.
        static T Stand<T>(int viewId, System.Action<T> fields) where T : AbstractPlot
        {
            var stand = new GameObject(typeof(T).Name + " stand");
            // The stand stays inactive until every field is set, so the Awake and OnEnable of the
            // plot and the edit menu see a complete stand.
            stand.SetActive(false);
            stand.AddComponent<PhotonView>().ViewID = viewId;
            stand.AddComponent<Rigidbody>();
            LineRenderer Axis(string name) { var line = Child(stand, name).AddComponent<LineRenderer>(); line.sharedMaterial = new Material((Shader)null); return line; }
            Grabbable Scaler(string name) { var go = Child(stand, name); go.AddComponent<Rigidbody>(); return go.AddComponent<Grabbable>(); }
            var yUnits = Tmp(stand, "Y units");
            yUnits.gameObject.AddComponent<LookAtLocalPlayer>();
            var box = Child(stand, "Grid");
            box.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            var handleBox = Child(stand, "Handle box");
            handleBox.AddComponent<BoxCollider>();

            var desc = Prefab("Desc", true);
            Tmp(desc, "Text");
            var handle = Prefab("Point handle");
            handle.AddComponent<PhotonView>();
            handle.AddComponent<SphereCollider>();
            handle.AddComponent<LocalPositionConstraint>();
            handle.AddComponent<PointHandle>().positionText = Tmp(handle, "Position");
            var cube = Prefab("Data cube");
            cube.AddComponent<PhotonView>();
            cube.AddComponent<Rigidbody>();
            cube.AddComponent<BoxCollider>();
            cube.AddComponent<DataCube>().Set("title", Tmp(cube, "Title"));

            var menu = Child(stand, "Edit menu");
            menu.SetActive(false);
            // The edit menu takes the next view id after the stand's, so two stands in one scene
            // need ids at least two apart, such as the 30 and 40 used below.
            menu.AddComponent<PhotonView>().ViewID = viewId + 1;
            var edit = menu.AddComponent<PlotEditMenu>();
            SELSABEXInputField Input(string name) => Child(menu, name).AddComponent<SELSABEXInputField>().Set("textField", Child(menu, name + " text").AddComponent<TextMeshProUGUI>());
            edit.plotNameInputField = Input("Name"); edit.xLabelInput = Input("X"); edit.yLabelInput = Input("Y"); edit.zLabelInput = Input("Z");
            var sample = Child(menu, "Sample point");
            edit.samplePoint = sample.AddComponent<SamplePointHandle>();
            edit.samplePoint.particleSystem = Child(Child(sample, "Visual"), "Particle").AddComponent<ParticleSystem>();
            edit.samplePoint.descPrefab = desc;
            edit.samplePoint.positionText = Tmp(sample, "Position");
            edit.samplePoint.sphereCollider = sample.AddComponent<SphereCollider>();

            var plot = stand.AddComponent<T>()
                .Set("title", Tmp(stand, "Title")).Set("plotIcon", Child(stand, "Icon")).Set("grabbable", stand.AddComponent<Grabbable>())
                .Set("timer", stand.AddComponent<Timer>()).Set("descPrefab", desc).Set("markPrefab", Tmp(Prefab("Mark"), "Mark").gameObject)
                .Set("cubePrefab", cube).Set("pointHandlePrefab", handle).Set("editMenu", edit)
                .Set("xAxis", Axis("X axis")).Set("yAxis", Axis("Y axis")).Set("zAxis", Axis("Z axis"))
                .Set("xUnits", Tmp(stand, "X units")).Set("yUnits", yUnits).Set("zUnits", Tmp(stand, "Z units"))
                .Set("xScaler", Scaler("X scaler")).Set("yScaler", Scaler("Y scaler")).Set("zScaler", Scaler("Z scaler"))
                .Set("box", box).Set("handleBox", handleBox).Set("handleSphere", Child(stand, "Handle sphere").AddComponent<SphereCollider>());
            // The menu and the plot refer to each other. The callback runs last, so per-type
            // fields such as barPrefab, line or particles are in place before the stand wakes.
            edit.plot = plot;
            fields(plot);
            stand.SetActive(true);
            return plot;
        }

        [Fact]
        public void ADroppedCubeBuildsOneBarPerNonZeroPointSpreadEvenlyAndTheCubeIsUsedUp()
        {
            Scene.Room();
            new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            new GameObject("Account").AddComponent<VXRAccount>();
            // The header row gives the name and the point (4,6); the next rows give (2,0) and
            // (1,3), followed by four single-cell rows. Day and Height come last, and Height ends
            // up as the y units.
            var data = Parse("Plant growth,4,6", "1,2,0", "1,1,3", "1", "1", "1", "1", "Day", "Height");
            var bar = Prefab("Bar");
            bar.AddComponent<BarPlotBar>();
            var plot = Stand<BarPlot>(20, p => p.Set("barPrefab", bar));
            EngineLoop.Run(1);

            // The cube carries the parsed plot as instantiation data. OnDataCubeEnter is called
            // directly instead of waiting for a physics trigger.
            var cube = PhotonNetwork.Instantiate("Plotting/Data cube", Vector3.zero, Quaternion.identity, 0, new object[] { data });
            plot.OnDataCubeEnter(cube.GetComponent<Collider>());
            EngineLoop.Run(2);

            var bars = plot.GetComponentsInChildren<BarPlotBar>(true).OrderBy(b => b.transform.localPosition.x).ToArray();
            // The point (2,0) has zero height and gets no bar, which leaves two bars. Sorted by x,
            // they sit at 3 and 6 with heights 60 and 120, which are the y values 3 and 6 each
            // multiplied by 20.
            Assert.Equal(2, bars.Length);
            Assert.Equal(new[] { 3f, 6f }, bars.Select(b => b.transform.localPosition.x));
            Assert.Equal(new[] { 60f, 120f }, bars.Select(b => b.transform.localScale.y));
            Assert.Equal("Plant growth -- 1", plot.GetPlotName());
            Assert.Equal("Height", ((TMP_Text)plot.Get("yUnits")).text);
            // Unity's overloaded == reports a destroyed object as null, so this confirms the cube
            // was used up.
            Assert.True(cube == null);

            // Each axis is ticked to its own limit, so one step up adds one tick to each.
            plot.ModifyPlotLimitLocal(true);
            Assert.Equal(5, ((System.Collections.Generic.Dictionary<int, GameObject>)plot.Get("xMarks")).Count);
            Assert.Equal(7, ((System.Collections.Generic.Dictionary<int, GameObject>)plot.Get("yMarks")).Count);
        }

        [Fact]
        public void TheLineStandJoinsTheValidPointsInXOrderAndTheScatterStandPutsADotOnEach()
        {
            Scene.Room();
            new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            new GameObject("Account").AddComponent<VXRAccount>();
            // Same points as above without the label rows. Each stand gets its own cube, because a
            // dropped cube is used up.
            var data = Parse("Plant growth,4,6", "1,2,0", "1,1,3", "1", "1", "1", "1");
            LineRenderer line = null;
            ParticleSystem dots = null;
            // The line renderer and the particle system are captured from the callbacks so the
            // test can read them after the drop.
            var linePlot = Stand<LinePlot>(30, p => p.Set("line", line = Child(p.gameObject, "Line").AddComponent<LineRenderer>()));
            var scatter = Stand<ScatterPlot>(40, p => p.Set("particles", dots = Child(p.gameObject, "Dots").AddComponent<ParticleSystem>()));
            EngineLoop.Run(1);

            foreach (AbstractPlot plot in new AbstractPlot[] { linePlot, scatter })
                plot.OnDataCubeEnter(PhotonNetwork.Instantiate("Plotting/Data cube", Vector3.zero, Quaternion.identity, 0, new object[] { data }).GetComponent<Collider>());
            EngineLoop.Run(2);

            var positions = new Vector3[line.positionCount];
            line.GetPositions(positions);
            // The line holds the three valid points sorted by x (1, 2, 4), including the
            // zero-height point that the bar stand leaves out.
            Assert.Equal(new[] { new Vector3(1, 3, 0), new Vector3(2, 0, 0), new Vector3(4, 6, 0) }, positions);
            // The buffer has room for five particles, so a count of three shows that the
            // single-cell rows add no dots. The dots keep the file's order, unlike the line.
            var particles = new ParticleSystem.Particle[5];
            Assert.Equal(3, dots.GetParticles(particles));
            Assert.Equal(new[] { new Vector3(4, 6, 0), new Vector3(2, 0, 0), new Vector3(1, 3, 0) }, particles.Take(3).Select(p => p.position));
        }
    }
}
