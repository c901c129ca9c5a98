using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BrabeMex.Startup;
using UnityEngine;
using Utilities.Plotting;
using Xunit;

namespace Program.Tests.E1LessonsLab
{
    // Job: plot CSV data. The parser reads every .csv in the data folder's "Plot Data" on Start.
    public class PlotCsvTests : EngineRun
    {
        [Fact]
        public void ABlankRowIsASkippedPointAndASavedPlotReadsBackTheSame()
        {
            var folder = Path.Combine(Application.persistentDataPath, "Plot Data");
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "growth.csv"), new[] { "Plant growth,1,2", "2,2,4", "", "1,3,9,,#FF0000,tall" });
            new GameObject("Account").AddComponent<VXRAccount>();
            var compiled = typeof(CsvParser).GetField("_isDataCompiled", BindingFlags.Static | BindingFlags.NonPublic);
            compiled.SetValue(null, true);
            var parser = new GameObject("Plots").AddComponent<CsvParser>().Set("extraPlots", new PlotData[0]);
            PlotData Parse(int count)
            {
                compiled.SetValue(null, false);
                parser.StartCoroutine(parser.CompilePlotData());
                Assert.True(EngineLoop.RunUntil(() => (bool)compiled.GetValue(null), 60));
                Assert.Equal(count, parser.Plots.Length);
                return parser.Plots.Single(p => p.Name == "Plant growth" && (count == 1 || p.Points.Length > 4));
            }

            var growth = Parse(1);
            Assert.True(growth.IsValid);
            Assert.Equal(new[] { true, true, false, true }, growth.Points.Select(p => p.Valid));
            Assert.Equal(9f, growth.LimY);
            Assert.Equal("tall", growth.Points[3].Desc);

            parser.WritePlotDataToCsv("growth", growth);
            var saved = Parse(2);
            Assert.True(saved.IsValid);
            Assert.Equal(growth.Points.Where(p => p.Valid).Select(p => p.Point), saved.Points.Where(p => p.Valid).Select(p => p.Point));
            Assert.Equal(Color.red, saved.Points.Last(p => p.Valid).Color);
        }

        [Fact]
        public void CsvFilesBecomePlotsAndAFileWithOnlyANameRowOrNoRowsIsInvalid()
        {
            var folder = Path.Combine(Application.persistentDataPath, "Plot Data");
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "growth.csv"), new[] { "Plant growth,1,1", "2,2,-4", "1,3,9", "x,," });
            File.WriteAllLines(Path.Combine(folder, "empty.csv"), new[] { "Only a name" });
            File.WriteAllText(Path.Combine(folder, "blank.csv"), "");
            new GameObject("Account").AddComponent<VXRAccount>();
            typeof(CsvParser).GetField("_isDataCompiled", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            var compiled = false;
            System.Action done = () => compiled = true;
            CsvParser.OnPlotDataCompiled += done;
            try
            {
                var parser = new GameObject("Plots").AddComponent<CsvParser>().Set("extraPlots", new PlotData[0]);
                EngineLoop.RunUntil(() => compiled, 60);

                Assert.Equal(3, parser.Plots.Length);
                var growth = parser.Plots.Single(p => p.Name == "Plant growth");
                Assert.True(growth.IsValid);
                Assert.Equal(2f, growth.XScale);
                Assert.Equal(1f, growth.YScale);
                Assert.Equal(new Vector3(2, -4, 0), growth.Points[1].Point);
                Assert.True(growth.HasNegative);
                Assert.False(growth.HasZAxis);
                Assert.Equal(9f, growth.LimY);
                Assert.False(growth.Points[3].Valid);
                Assert.False(parser.Plots.Single(p => p.Name == "Only a name").IsValid);
                Assert.False(parser.Plots.Single(p => p.Name == null).IsValid);
            }
            finally { CsvParser.OnPlotDataCompiled -= done; }
        }

        [Fact]
        public void FractionsReadAndSaveWithADecimalPointUnderACommaDecimalCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var folder = Path.Combine(Application.persistentDataPath, "Plot Data");
                Directory.CreateDirectory(folder);
                File.WriteAllLines(Path.Combine(folder, "growth.csv"), new[] { "Plant growth", "0.5,2.5,4" });
                new GameObject("Account").AddComponent<VXRAccount>();
                var compiled = typeof(CsvParser).GetField("_isDataCompiled", BindingFlags.Static | BindingFlags.NonPublic);
                compiled.SetValue(null, false);
                var parser = new GameObject("Plots").AddComponent<CsvParser>().Set("extraPlots", new PlotData[0]);
                Assert.True(EngineLoop.RunUntil(() => (bool)compiled.GetValue(null), 60));
                Assert.Equal(0.5f, parser.Plots[0].XScale);
                Assert.Equal(new Vector3(2.5f, 4, 0), parser.Plots[0].Points[1].Point);

                parser.WritePlotDataToCsv("growth", parser.Plots[0]);
                Assert.Equal("0.5,2.5,4,0,,", File.ReadLines(Path.Combine(folder, "Plant growth.csv")).ElementAt(1));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void AnAccountFileWhoseDownloadFaultsIsAnInvalidPlotAndThrowsNothing()
        {
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Plot Data"));
            var account = new GameObject("Account").AddComponent<VXRAccount>();
            account.IsLoggedIn = true;
            account.UserFilesPulledFromNexus = true;
            account.apiKey = null;
            var files = new GameObject("Files").AddComponent<NexusUserFileManager>();
            files.UserFiles = new System.Collections.Generic.List<VXRUserFile> { new VXRUserFile { id = "f1", name = "readings.csv", mime_type = "text/csv" } };
            account.Set("userFileManager", files);
            var compiled = typeof(CsvParser).GetField("_isDataCompiled", BindingFlags.Static | BindingFlags.NonPublic);
            compiled.SetValue(null, false);
            var thrown = 0;
            Application.logMessageReceived += (message, stack, type) => thrown += type == LogType.Exception ? 1 : 0;
            var parser = new GameObject("Plots").AddComponent<CsvParser>().Set("extraPlots", new PlotData[0]);

            Assert.True(EngineLoop.RunUntil(() => (bool)compiled.GetValue(null), 60));
            Assert.False(parser.Plots.Single().IsValid);
            Assert.Equal(0, thrown);
        }
    }
}
