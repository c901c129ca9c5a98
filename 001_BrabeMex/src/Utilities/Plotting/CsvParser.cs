/*
 * Builds the PlotData array from CSV text: files in a "Plot Data" folder under the persistent data
 * path, plus account files that look like CSV, followed by the serialized extra plots. Each source
 * is wrapped in a PlotFileWrapper, whose coroutine yields a StreamReader once the file or download
 * is ready. Account downloads start as soon as they are found, so they can finish while earlier
 * files are parsed. Column 0 of the first twelve rows carries plot settings and columns 1 to 7 of
 * every row carry a point, so one row can hold both. A static flag makes Start compile only once,
 * OnPlotDataCompiled fires when Plots is filled, and WritePlotDataToCsv writes a plot back in the
 * same row layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Photon.Pun;
using BrabeMex.Startup;
using WebSocketSharp;

namespace Utilities.Plotting
{
    public class CsvParser : MonoBehaviourPun
    {
        public PlotData[] Plots;
        /// <summary>
        /// This flag is static, so it stays set across instances, and a later CsvParser's Start
        /// then skips compiling.
        /// </summary>
        private static bool _isDataCompiled;
        public static event System.Action OnPlotDataCompiled;

        /// <summary>
        /// Named colours accepted in the plot and mark colour rows, mapped to hex strings; several
        /// names share one value.
        /// </summary>
        private static readonly Dictionary<string, string> ColorNames = new()
        {
            { "red", "#FF0000" },
            { "orange", "#F7931E" },
            { "yellow", "#FFFF00" },
            { "light_green", "#00FF00" },
            { "lime", "#00FF00" },
            { "green", "#00FF00" },
            { "blue", "#0000FF" },
            { "dark_blue", "#0000FF" },
            { "indigo", "#4B0082" },
            { "dark_purple", "#4B0082" },
            { "violet", "#8F00FF" },
            { "purple", "#8F00FF" },
            { "pink", "#FF7BAC" },
            { "bubblegum", "#FF7BAC" },
            { "aqua", "#00FFFF" },
            { "teal", "#00FFFF" },
            { "white", "#FFFFFF" },
            { "black", "#000000" },
            { "brown", "#8C6239" },
            { "dark_orange", "#8C6239" },
            { "off_white", "#FFFFF0" },
            { "tan", "#FFFDD0" },
            { "cream", "#FFFDD0" },
            { "sky", "#3FA9F5" },
            { "sky_blue", "#3FA9F5" },
            { "magenta", "#ff00ff" },
            { "peach", "#F6A192" },
            { "salmon", "#F6A192" },
            { "forest_green", "#002D0B" },
            { "dark_green", "#002D0B" },
            { "lavender", "#E8BFFB" },
            { "mint", "#AAF0D1" },
            { "mint_green", "#AAF0D1" },
            { "gross_green", "#AAF0D1" }
        };

        [SerializeField] private PlotData[] extraPlots;

        string _dataPath;
        private string DataPath
        {
            // Built on first read and cached; an empty cached value is rebuilt.
            get { return _dataPath.IsNullOrEmpty() ? _dataPath = Application.persistentDataPath + "/Plot Data" : _dataPath; }
        }

        public static CsvParser Instance;

        private void Awake()
        {
            // If several instances exist, the one whose Awake runs last is kept.
            Instance = this;
        }

        private void Start()
        {
            if (!_isDataCompiled)
                StartCoroutine(CompilePlotData());
        }

        public IEnumerator CompilePlotData()
        {
            // The folder is created so GetFiles below has a directory to list; a new folder yields
            // no local files.
            if (!Directory.Exists(DataPath))
            {
                Directory.CreateDirectory(DataPath);
                Debug.Log("creating folder at " + DataPath + " because none was found...");
            }

            //create a list to fill with file paths or VXR account files
            List<PlotFileWrapper> filesToParse = new List<PlotFileWrapper>();

            //search in the local data path for any .csv files
            foreach (var filePath in Directory.GetFiles(DataPath))
            {
                // Only names ending in ".csv" are taken, and the check is case-sensitive.
                if (!filePath.EndsWith(".csv"))
                    continue;

                filesToParse.Add(new PlotFileWrapper()
                {
                    Path = filePath
                });
            }

            //search in the user account for any .csv files
            foreach (var accountFile in VXRAccount.Instance.UserFiles.Where(file => file.name.EndsWith(".csv") || file.mime_type == "text/csv"))
            {
                var plotFile = new PlotFileWrapper()
                {
                    File = accountFile
                };
                // Starts the download now so it can run while earlier files are read.
                plotFile.StartFileLoad();
                filesToParse.Add(plotFile);
            }

            var files = filesToParse.ToArray();

            Debug.Log($"{files.Length} files found for parsing...");

            // File plots fill indices 0 to files.Length - 1, and the extra plots follow.
            Plots = new PlotData[files.Length + extraPlots.Length];
            //read .csv files
            for (var i = 0; i < files.Length; i++)
            {
                var file = files[i];
                // Waits, frame by frame for account files, until the reader exists.
                yield return StartCoroutine(file.GetStreamReader());
                var reader = file.StreamReader;

                try
                {
                    List<List<string>> dataToParse = new List<List<string>>();
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        List<string> splitLine = new List<string>();
                        // Cells are split on every comma with no quote handling, so a cell that
                        // contains a comma becomes two cells.
                        splitLine.AddRange(line?.Split(',') ?? Array.Empty<string>());

                        dataToParse.Add(splitLine);
                    }

                    //infinity because we compare it with other values to see relative size
                    Plots[i].LimX = float.NegativeInfinity;
                    Plots[i].LimY = float.NegativeInfinity;
                    Plots[i].LimZ = float.NegativeInfinity;

                    Plots[i].IsValid = true;
                    Plots[i].HasZAxis = false;
                    Plots[i].HasNegative = false;
                    //extract the name of the plot on the first row
                    Plots[i].Name = dataToParse[0][0];

                    //if more than 1 row exists in the file, and the plot name is valid according to our standards, then continue parsing this file
                    if (dataToParse.Count <= 1 || Plots[i].Name.IsNullOrEmpty())
                    {
                        Plots[i].IsValid = false;

                        if (dataToParse.Count <= 1)
                        {
                            Debug.LogError("Skipping file at " + file.GetName() + " due to error: not enough rows in file!");
                        }
                        if (Plots[i].Name.IsNullOrEmpty())
                        {
                            Debug.LogError("Skipping file at " + file.GetName() + " due to error: invalid plot name!");
                        }
                        // The plot stays marked invalid and the loop moves on to the next file.
                        continue;
                    }

                    //populate each piece of data with the associated row (rows 2-4 -> scales, rows 5-7 -> marks, rows 8-10 -> axis labels,
                    //row 11 -> plot color, row 12 -> mark color) | each one is assumed to be in the correct index
                    //if there are parsing errors, default values are set (doesn't break parsing)
                    if (dataToParse.Count >= 2)
                    {
                        var didParse = float.TryParse(dataToParse[1][0], NumberStyles.Float, CultureInfo.InvariantCulture, out float xScale);
                        // Parsed with invariant culture, so "0.5" works whatever the system
                        // locale. Text that doesn't parse falls back to 1.
                        Plots[i].XScale = didParse ? xScale : 1;
                    }

                    if (dataToParse.Count >= 3)
                    {
                        var didParse = float.TryParse(dataToParse[2][0], NumberStyles.Float, CultureInfo.InvariantCulture, out float yScale);
                        Plots[i].YScale = didParse ? yScale : 1;
                    }

                    if (dataToParse.Count >= 4)
                    {
                        var didParse = float.TryParse(dataToParse[3][0], NumberStyles.Float, CultureInfo.InvariantCulture, out float zScale);
                        Plots[i].ZScale = didParse ? zScale : 1;
                    }

                    if (dataToParse.Count >= 5)
                    {
                        var didParse = float.TryParse(dataToParse[4][0], NumberStyles.Float, CultureInfo.InvariantCulture, out float xMark);
                        // Mark spacing is made non-negative, so -5 becomes 5.
                        Plots[i].XMarks = didParse ? Mathf.Abs(xMark) : 1;
                    }

                    if (dataToParse.Count >= 6)
                    {
                        var didParse = float.TryParse(dataToParse[5][0], NumberStyles.Float, CultureInfo.InvariantCulture, out float yMark);
                        Plots[i].YMarks = didParse ? Mathf.Abs(yMark) : 1;
                    }

                    if (dataToParse.Count >= 7)
                    {
                        var didParse = float.TryParse(dataToParse[6][0], NumberStyles.Float, CultureInfo.InvariantCulture, out float zMark);
                        Plots[i].ZMarks = didParse ? Mathf.Abs(zMark) : 1;
                    }

                    if (dataToParse.Count >= 8)
                    {
                        var xLabel = dataToParse[7][0];
                        // An empty label cell becomes null, meaning no label.
                        Plots[i].XLabel = xLabel.IsNullOrEmpty() ? null : xLabel;
                    }

                    if (dataToParse.Count >= 9)
                    {
                        var yLabel = dataToParse[8][0];
                        Plots[i].YLabel = yLabel.IsNullOrEmpty() ? null : yLabel;
                    }

                    if (dataToParse.Count >= 10)
                    {
                        var zLabel = dataToParse[9][0];
                        Plots[i].ZLabel = zLabel.IsNullOrEmpty() ? null : zLabel;
                    }

                    Color? plotColor = null;
                    if (dataToParse.Count >= 11)
                    {
                        var colorStr = dataToParse[10][0];
                        // The text is lower-cased and spaces become underscores, so "Sky Blue"
                        // matches "sky_blue". Text not in the table is tried as an HTML colour
                        // such as "#3FA9F5", and anything else leaves the colour null.
                        var colorKey = colorStr.ToLower().Replace(" ", "_").Replace("-", " ");

                        //if it's in our dictionary (cached, so no performance worry), get the hex faster
                        if (ColorNames.ContainsKey(colorKey))
                        {
                            ColorUtility.TryParseHtmlString(ColorNames[colorKey], out Color parsedColor);
                            plotColor = parsedColor;
                        }
                        else if (ColorUtility.TryParseHtmlString(colorStr, out Color parsedColor))
                            plotColor = parsedColor;
                    }

                    Plots[i].PlotColor = plotColor;

                    Color? markColor = null;
                    if (dataToParse.Count >= 12)
                    {
                        var colorStr = dataToParse[11][0];
                        // Same lookup as the plot colour, with the same null result when nothing
                        // parses.
                        var colorKey = colorStr.ToLower().Replace(" ", "_");

                        //if it's in our dictionary (cached, so no performance worry), get the hex faster
                        if (ColorNames.ContainsKey(colorKey))
                        {
                            ColorUtility.TryParseHtmlString(ColorNames[colorKey], out Color parsedColor);
                            markColor = parsedColor;
                        }
                        else if (ColorUtility.TryParseHtmlString(colorStr, out Color parsedColor))
                            markColor = parsedColor;
                    }

                    Plots[i].MarkColor = markColor;

                    // One slot per row, including the settings rows, so Points[j] always lines up
                    // with row j. Rows without a usable point stay as invalid slots.
                    Plots[i].Points = new PlotData.DataPoint[dataToParse.Count];
                    for (var j = 0; j < dataToParse.Count; j++)
                    {
                        var point = dataToParse[j];
                        Plots[i].Points[j].Valid = true;

                        // A row with fewer than 3 cells (a blank line) has no x or y either.
                        bool hasXPos = float.TryParse(point.ElementAtOrDefault(1), NumberStyles.Float, CultureInfo.InvariantCulture, out float xPos);
                        bool hasYPos = float.TryParse(point.ElementAtOrDefault(2), NumberStyles.Float, CultureInfo.InvariantCulture, out float yPos);

                        //point is invalid if it doesn't have an x & y coordinate
                        if (!hasXPos || !hasYPos)
                        {
                            Plots[i].Points[j].Valid = false;

                            //outputs skipped point, to make debugging easier
                            Debug.LogWarning($"Skipping point {j} of file at {file.GetName()} as point is invalid (missing x or y)!");
                            continue;
                        }

                        //display that the plot has a negative value, important for bar plots because they are differently positioned in this case
                        if (Mathf.Sign(xPos) < 0 || Mathf.Sign(yPos) < 0)
                        {
                            Plots[i].HasNegative = true;
                        }

                        //update plot limits, so to know how to convert the data points from their values in the CSV to their equivalent position in the graph
                        if (Mathf.Abs(xPos) > Plots[i].LimX)
                            Plots[i].LimX = Mathf.Abs(xPos);
                        if (Mathf.Abs(yPos) > Plots[i].LimY)
                            Plots[i].LimY = Mathf.Abs(yPos);

                        float zPos = 0;
                        // z is optional for each point. A missing or unparseable cell leaves 0,
                        // and LimZ stays negative infinity if no point has a z.
                        if (point.Count >= 4 && float.TryParse(point[3], NumberStyles.Float, CultureInfo.InvariantCulture, out zPos))
                        {
                            Plots[i].HasZAxis = true;

                            if (Mathf.Sign(zPos) < 0)
                            {
                                Plots[i].HasNegative = true;
                            }


                            if (Mathf.Abs(zPos) > Plots[i].LimZ)
                                Plots[i].LimZ = Mathf.Abs(zPos);
                        }

                        Plots[i].Points[j].Point = new Vector3(xPos, yPos, zPos);

                        //assigns new color for the point
                        Plots[i].Points[j].hasColor = false;
                        // Point colours go straight to ColorUtility, without the ColorNames table.
                        // An unparseable cell clears hasColor and stores Color.clear.
                        if (point.Count >= 5)
                        {
                            var didParseCol = ColorUtility.TryParseHtmlString(point[4], out var outputCol);
                            Plots[i].Points[j].hasColor = didParseCol;
                            Plots[i].Points[j].Color = didParseCol ? outputCol : Color.clear;
                        }

                        if (point.Count >= 6)
                        {
                            var desc = (point[5]);
                            Plots[i].Points[j].Desc = desc.IsNullOrEmpty() ? null : desc;
                        }

                        if (point.Count >= 7)
                        {
                            // An unparseable error-bar cell stores 0.
                            float.TryParse(point[6], NumberStyles.Float, CultureInfo.InvariantCulture, out float positiveErrorBar);
                            Plots[i].Points[j].PositiveErrorBar = positiveErrorBar;
                        }
                        if (point.Count >= 8)
                        {
                            float.TryParse(point[7], NumberStyles.Float, CultureInfo.InvariantCulture, out float negativeErrorBar);
                            Plots[i].Points[j].NegativeErrorBar = negativeErrorBar;
                        }
                    }

                    //if no points are valid, invalidate the plot
                    if (Plots[i].Points.All(point => !point.Valid))
                    {
                        Plots[i].IsValid = false;
                        Debug.LogError("Skipping file at " + file.GetName() + " due to point validation failure. File contains no valid points!");
                    }
                }
                catch (Exception e)
                {
                    // Any exception while parsing this file invalidates only this plot, and the
                    // loop moves on.
                    Plots[i].IsValid = false;
                    Debug.LogError("Skipping file at " + file.GetName() + " due to parsing exception!\nException Message: " + e.Message);
                }
            }

            //add each extra plot to the end of plots
            var index = 0;
            // extraPlots are copied in order after the file plots.
            for (int i = files.Length; i < Plots.Length; i++)
            {
                Plots[i] = extraPlots[index];
                index++;
            }

            // Set before the event fires, so handlers see the data as compiled.
            _isDataCompiled = true;
            OnPlotDataCompiled?.Invoke();
        }

        /// <summary>
        /// Writes the plot in the layout CompilePlotData reads: settings go in column 0 of the
        /// first twelve rows, and each valid point goes in the next columns as x, y, z, colour and
        /// description. The file is DataPath/&lt;Name&gt;.csv; filePath only appears in the log
        /// message.
        /// </summary>
        public void WritePlotDataToCsv(string filePath, PlotData plot)
        {
            if (!Directory.Exists(DataPath))
            {
                Directory.CreateDirectory(DataPath);
                Debug.Log("creating folder at " + DataPath + " because none was found...");
            }

            List<string[]> data = new List<string[]>();

            data.Add(new string[] { plot.Name, "" });
            data.Add(new string[] { plot.XScale.ToString(CultureInfo.InvariantCulture), "" });
            data.Add(new string[] { plot.YScale.ToString(CultureInfo.InvariantCulture), "" });
            data.Add(new string[] { plot.ZScale.ToString(CultureInfo.InvariantCulture), "" });
            data.Add(new string[] { plot.XMarks.ToString(CultureInfo.InvariantCulture), "" });
            data.Add(new string[] { plot.YMarks.ToString(CultureInfo.InvariantCulture), "" });
            data.Add(new string[] { plot.ZMarks.ToString(CultureInfo.InvariantCulture), "" });
            // A null label joins as an empty cell, which the reader turns back into null.
            data.Add(new string[] { plot.XLabel, "" });
            data.Add(new string[] { plot.YLabel, "" });
            data.Add(new string[] { plot.ZLabel, "" });
            // A missing colour is written as an empty cell, which reads back as null.
            data.Add(new string[] { plot.PlotColor.HasValue ? ColorToHex(plot.PlotColor.Value) : "" , "" });
            data.Add(new string[] { plot.MarkColor.HasValue ? ColorToHex(plot.MarkColor.Value) : "" , "" });

            for (int j = 0; j < plot.Points.Length; j++)
            {
                var point = plot.Points[j];
                if (!point.Valid)
                    continue;

                string resultStr = FormattableString.Invariant(
                    $"{point.Point.x},{point.Point.y},{point.Point.z},{(point.hasColor ? ColorToHex(point.Color) : "")},{point.Desc}");

                // Point j goes beside settings row j while such a row exists; later points get
                // rows of their own. Invalid points are skipped, so the rows after the settings
                // pack together: if point 12 is invalid, point 13 is written on row 12.
                if (j < data.Count)
                    data[j][1] = resultStr;
                else
                    data.Add(new string[] { "", resultStr });
            }

            using (var writer = new StreamWriter(Path.Combine(DataPath, plot.Name + ".csv")))
            {
                foreach (string[] part in data)
                    writer.WriteLine(string.Join(",", part));

                Debug.Log("Data saved to " + filePath);
            }
        }

        /// <summary>
        /// Returns #RRGGBBAA with each channel scaled to 0-255 and rounded. (1, 0.5, 0, 1) gives
        /// #FF8000FF, which ColorUtility.TryParseHtmlString reads back.
        /// </summary>
        private string ColorToHex(Color color)
        {
            int r = Mathf.RoundToInt(color.r * 255);
            int g = Mathf.RoundToInt(color.g * 255);
            int b = Mathf.RoundToInt(color.b * 255);
            int a = Mathf.RoundToInt(color.a * 255);

            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", r, g, b, a);
        }

        /// <summary>
        /// Wraps either a local path or an account file; wherever both are checked, Path takes
        /// priority.
        /// </summary>
        public class PlotFileWrapper
        {
            public string Path { get; set; }
            public VXRUserFile File { get; set; }

            public StreamReader StreamReader;
            private Task<byte[]> getBytesTask;

            public string GetName()
            {
                if (Path != null)
                    return Path;

                return File.name;
            }

            /// <summary>
            /// Must only be called when File is set.
            /// </summary>
            public void StartFileLoad()
            {
                getBytesTask = File.GetFile();
            }

            public IEnumerator GetStreamReader()
            {
                // The reader is created once and reused on later calls.
                if (StreamReader != null)
                    yield break;

                if (Path != null)
                    StreamReader = new StreamReader(Path);
                else
                {
                    if (getBytesTask == null)
                        getBytesTask = File.GetFile();

                    // Yields one frame at a time until the download task finishes.
                    while (!getBytesTask.IsCompleted)
                        yield return null;

                    // A failed or cancelled download becomes an empty stream. The parser then
                    // finds no rows, hits the index exception and marks the plot invalid.
                    var stream = new MemoryStream(getBytesTask.IsCompletedSuccessfully ? getBytesTask.Result : new byte[0]);

                    StreamReader = new StreamReader(stream);
                }
            }
        }
    }
}
