/*
 * Records pen strokes as BrushStroke data and draws each one as a LineRenderer child of this
 * object. Other clients stay in step through telegram messages that LazyRegister binds to
 * handlers. Locally a stroke runs CreateStroke, then AddPoint per sample, then FinishStroke, which
 * stores a copy and broadcasts it. PenLines.LineList and FinishedLines grow together, one renderer
 * per stored stroke, and undo removes the last entry of each. FinializeDrawing hands the drawing
 * either to the creator-space spawner or to a network-instantiated prefab that takes over the line
 * objects.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using CreatorSpace;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class SyncedLinesContainer : MonoBehaviourPunCallbacks, IPunObservable, ILazyTelegram
{
    public enum PenBlendMode
    {
        Alpha = 0,
        Additive = 1
    }

    private CreatorRoomObjectSpawner _spawner;
    /// <summary>
    /// Finds the first CreatorRoomObjectSpawner in the scene on first use and caches it. Unity's
    /// null check makes a destroyed spawner trigger a new search.
    /// </summary>
    private CreatorRoomObjectSpawner Spawner
    {
        get
        {
            if (!_spawner)
            {
                _spawner = FindFirstObjectByType<CreatorRoomObjectSpawner>();
            }
            return _spawner;
        }
    }
    public LineGroup PenLines;
    public BrushStroke CurrentStroke;
    public LineRenderer CurrentLine;
    public Material DefaultRenderMat;
    public Material AdditiveRenderMat;
    public float DefaultWidth;
    public List<LineRenderer> FinishedLines;

    /// <summary>
    /// True once the current stroke's first point has been written into renderer slot 0.
    /// FinishStrokeNetwork clears it so the next stroke's first point overwrites its placeholder.
    /// </summary>
    private bool _drawing;
    private bool _penListSet;

    /// <summary>
    /// Stroke count at the last network draw. SyncBrushRPC compares it with the list size to decide
    /// whether the newest stroke still needs a renderer.
    /// </summary>
    private int _prevListCount;
    private string _prefabName;

    public string PrefabName
    {
        // The first read without an earlier assignment stores this default. SyncAllRPC and
        // CopyLinesRPC overwrite it with a received name.
        get { return _prefabName ??= "SELSABEXTool-Instantiatable-Finalized Drawing"; }
        private set { _prefabName = value; }
    }

    public void LazyRegister()
    {
        // Names must match the SendTelegram calls below, and each Action's parameters must match
        // what those calls send. These are a byte array, nothing, a byte array with a prefab name,
        // and a view ID with a flag.
        Telegram.Register("ManualSyncBrush", photonView, new System.Action<byte[]>(SyncBrushRPC));
        Telegram.Register("ManualSyncDelete", photonView, new System.Action(UndoPreviousStrokeRPC));
        Telegram.Register("ManualSyncAll", photonView, new System.Action<byte[], string>(SyncAllRPC));
        Telegram.Register("TransferLines", photonView, new System.Action<int, bool>(CopyLinesRPC));
    }

    void Start()
    {
        // Message handlers may create the group before Start runs, and an inspector-assigned group
        // is kept, so Start only fills the gap.
        if (_penListSet || PenLines != null)
            return;
        PenLines = new LineGroup()
        {
            LineList = new List<BrushStroke>()
        };
        _penListSet = true;
    }

    private void SyncBrushRPC(byte[] incomingBrush)
    {
        // A client that owns this view skips the message. The drawing side already stored the
        // stroke in FinishStrokeNetwork, and running this would add it twice.
        if (photonView.IsMine)
            return;

        if (!_penListSet && PenLines == null)
        {
            PenLines = new LineGroup()
            {
                LineList = new List<BrushStroke>()
            };
            _penListSet = true;
        }

        var deserializedBrush = DeserializeBrush(incomingBrush);
        PenLines.LineList.Add(deserializedBrush);

        if (_prevListCount != PenLines.LineList.Count)
        {
            DrawLineFromStroke(PenLines.LineList[^1]);
            _prevListCount = PenLines.LineList.Count;
        }
    }

    private void SyncAllRPC(byte[] incomingList, string originalPrefabName)
    {
        if (photonView.IsMine)
            return;

        if (!_penListSet && PenLines == null)
        {
            PenLines = new LineGroup()
            {
                LineList = new List<BrushStroke>()
            };
            _penListSet = true;
        }

        var incomingBrushes = new List<BrushStroke>(DeserializeBrushList(incomingList));
        // The received list replaces the local one instead of being appended, and every stroke in
        // it gets a new renderer.
        PenLines.LineList = incomingBrushes;
        PrefabName = originalPrefabName;

        foreach (var brush in incomingBrushes)
        {
            DrawLineFromStroke(brush);
            _prevListCount = PenLines.LineList.Count;
        }

        foreach (var line in FinishedLines)
        {
            var lineTransform = line.transform;
            lineTransform.localRotation = Quaternion.identity;
            // Shifting every line by the negative mean point puts the drawing's centre on this
            // object's origin. For example, with points averaging (2, 1, 0) each line moves by
            // (-2, -1, 0).
            lineTransform.localPosition = -CalculateCenterPoint();
        }
    }

    /// <summary>
    /// In every overload the end colour comes before the start colour. This one gives a fully
    /// opaque, alpha-blended stroke.
    /// </summary>
    public void CreateStroke(Vector3 startingPosition, Color endColor, Color startColor, float lineWidth)
    {
        CreateStroke(startingPosition, endColor, startColor, lineWidth, 1f, PenBlendMode.Alpha);
    }

    public void CreateStroke(Vector3 startingPosition, Color endColor, Color startColor, float lineWidth, float opacity)
    {
        CreateStroke(startingPosition, endColor, startColor, lineWidth, opacity, PenBlendMode.Alpha);
    }

    public void CreateStroke(Vector3 startingPosition, Color endColor, Color startColor, float lineWidth, float opacity, PenBlendMode blendMode)
    {
        // Opacity is clamped to 0..1 and replaces the alpha of both colours, so 1.4 becomes 1 and
        // -0.2 becomes 0.
        opacity = Mathf.Clamp01(opacity);
        startColor.a = opacity;
        endColor.a = opacity;

        CurrentStroke = new BrushStroke
        {
            StrokePoints = new List<Vector3>(),
            StartColor = startColor,
            EndColor = endColor,
            WidthMultiplier = lineWidth,
            BlendMode = SanitizeBlendMode((int)blendMode)
        };
        // The renderer must exist before AddPoint, because UpdatePoint writes each point into
        // CurrentLine.
        DrawLineLocal();
        AddPoint(startingPosition);
    }

    public void AddPoint(Vector3 incomingPosition)
    {
        if (CurrentStroke == null)
        {
            Debug.LogError("NO STROKE CREATED");
            return;
        }

        CurrentStroke.StrokePoints.Add(incomingPosition);
        UpdatePoint(incomingPosition);
    }

    public void FinishStroke()
    {
        FinishStrokeNetwork();
    }

    private void FinishStrokeNetwork()
    {
        // The stored and sent stroke is a copy with its own point list, because CurrentStroke's
        // list is cleared at the end of this method.
        var finishedStroke = new BrushStroke
        {
            StrokePoints = new List<Vector3>(CurrentStroke.StrokePoints),
            StartColor = CurrentStroke.StartColor,
            EndColor = CurrentStroke.EndColor,
            WidthMultiplier = CurrentStroke.WidthMultiplier,
            BlendMode = CurrentStroke.BlendMode
        };

        if (!_penListSet)
        {
            PenLines = new LineGroup()
            {
                LineList = new List<BrushStroke>()
            };
            _penListSet = true;
        }

        PenLines.LineList.Add(finishedStroke);
        // AllBuffered sends the stroke to every client, including this one where SyncBrushRPC
        // drops it, and asks Photon to keep it for players who join later.
        photonView.SendTelegram("ManualSyncBrush", RpcTarget.AllBuffered, SerializeBrush(finishedStroke));
        CurrentStroke.StrokePoints.Clear();
        _drawing = false;
    }

    public Vector3 CurrentPoint()
    {
        Vector3 returnPoint = Vector3.zero;
        // After FinishStroke clears the points, this also returns zero and logs until a new stroke
        // adds a point.
        if (CurrentStroke == null || CurrentStroke.StrokePoints.Count == 0)
        {
            Debug.LogError("NO STROKE CREATED");
            return returnPoint;
        }

        returnPoint = CurrentStroke.StrokePoints.Last();
        return returnPoint;
    }

    private void DrawLineLocal()
    {
        var go = new GameObject("PenLine_" + PenLines.LineList.Count);
        CurrentLine = go.AddComponent<LineRenderer>();
        var scale = go.AddComponent<ScaleLineWithParent>();
        scale.UseGrandparent = true;
        CurrentLine.startColor = CurrentStroke.StartColor;
        CurrentLine.endColor = CurrentStroke.EndColor;
        CurrentLine.startWidth = DefaultWidth;
        CurrentLine.endWidth = DefaultWidth;
        CurrentLine.material = GetRenderMaterial(CurrentStroke.BlendMode);
        // DefaultWidth sets both ends, and the stroke width scales the existing multiplier.
        // ScaleLineWithParent's Start, which runs later, takes the resulting multiplier as its
        // base and then multiplies it by the grandparent's scale.
        CurrentLine.widthMultiplier *= CurrentStroke.WidthMultiplier;
        CurrentLine.positionCount = 1;
        // Local space makes the stored points relative to this object, so moving or reparenting it
        // moves the drawing along.
        CurrentLine.useWorldSpace = false;
        go.transform.parent = transform;
        FinishedLines ??= new List<LineRenderer>();
        FinishedLines.Add(CurrentLine);
    }

    public void DrawLineFromStroke(BrushStroke incomingStroke)
    {
        var go = new GameObject("PenLine_" + PenLines.LineList.Count);
        CurrentLine = go.AddComponent<LineRenderer>();
        var scale = go.AddComponent<ScaleLineWithParent>();
        scale.UseGrandparent = true;
        CurrentLine.startColor = incomingStroke.StartColor;
        CurrentLine.endColor = incomingStroke.EndColor;
        CurrentLine.startWidth = DefaultWidth;
        CurrentLine.endWidth = DefaultWidth;
        CurrentLine.material = GetRenderMaterial(incomingStroke.BlendMode);
        CurrentLine.widthMultiplier *= incomingStroke.WidthMultiplier;
        // Unlike the local path there is no placeholder; the renderer gets exactly the stroke's
        // points in one call.
        CurrentLine.positionCount = incomingStroke.StrokePoints.Count;
        CurrentLine.useWorldSpace = false;
        CurrentLine.SetPositions(incomingStroke.StrokePoints.ToArray());
        go.transform.parent = transform;
        FinishedLines ??= new List<LineRenderer>();
        FinishedLines.Add(CurrentLine);
    }

    private Material GetRenderMaterial(PenBlendMode blendMode)
    {
        // Additive is used only when an additive material is assigned; otherwise both modes use
        // DefaultRenderMat.
        return blendMode == PenBlendMode.Additive && AdditiveRenderMat
            ? AdditiveRenderMat
            : DefaultRenderMat;
    }

    private static PenBlendMode SanitizeBlendMode(int value)
    {
        // Any value other than 1, such as 7 or -1 read from a message, becomes Alpha.
        return value == (int)PenBlendMode.Additive
            ? PenBlendMode.Additive
            : PenBlendMode.Alpha;
    }

    private void UndoPreviousStrokeRPC()
    {
        // This runs on every client, the sender included, and does nothing when no strokes are
        // stored. It removes the last renderer and the last stroke together, which relies on the
        // two lists staying aligned.
        if (PenLines.LineList.Count <= 0)
            return;

        Destroy(FinishedLines[^1].gameObject);
        FinishedLines.RemoveAt(FinishedLines.Count - 1);
        PenLines.LineList.RemoveAt(PenLines.LineList.Count - 1);
        _prevListCount = PenLines.LineList.Count;
    }

    public void UndoPreviousStroke()
    {
        // AllBuffered runs the delete here as well and keeps it buffered for later joiners.
        photonView.SendTelegram("ManualSyncDelete", RpcTarget.AllBuffered);
    }

    private void UpdatePoint(Vector3 incomingPoint)
    {
        if (!CurrentLine) return;
        // A trace: the first point turns the placeholder into [p0, p0] by writing slot 1 and then
        // slot 0. The second point gives [p0, p0, p1], so the renderer holds one more position
        // than the stroke.
        CurrentLine.positionCount += 1;
        int index = CurrentLine.positionCount - 1;
        CurrentLine.SetPosition(index, incomingPoint);

        if (_drawing)
            return;
        _drawing = true;
        CurrentLine.SetPosition(0, incomingPoint);
    }

    public static object[] ConvertToExtraData(LineGroup lineList, Vector3 offset)
    {
        // Every slot except 8 is a per-stroke array in stroke order. Slots 0 to 10 hold start RGB,
        // end RGB, width, point count, the flattened points, start alpha as opacity, and blend
        // mode as int. Points are stored relative to offset.
        object[] arrayToSend = new object[11]; // 11 slots, including opacity and blend mode per stroke.
        List<float> colArrR = new List<float>();
        List<float> colArrG = new List<float>();
        List<float> colArrB = new List<float>();
        List<float> endColArrR = new List<float>();
        List<float> endColArrG = new List<float>();
        List<float> endColArrB = new List<float>();
        List<float> widthMultiplier = new List<float>();
        List<int> vertexCountList = new List<int>();
        List<Vector3[]> linePtsArr = new List<Vector3[]>();
        List<float> opacityList = new List<float>();
        List<int> blendModeList = new List<int>();

        foreach (BrushStroke brush in lineList.LineList)
        {
            colArrR.Add(brush.StartColor.r);
            colArrG.Add(brush.StartColor.g);
            colArrB.Add(brush.StartColor.b);
            endColArrR.Add(brush.EndColor.r);
            endColArrG.Add(brush.EndColor.g);
            endColArrB.Add(brush.EndColor.b);
            widthMultiplier.Add(brush.WidthMultiplier);
            vertexCountList.Add(brush.StrokePoints.Count);
            linePtsArr.Add(brush.StrokePoints
                .Select(point => (point - offset)).ToArray());
            opacityList.Add(brush.StartColor.a);
            blendModeList.Add((int)brush.BlendMode);
        }

        arrayToSend[0] = colArrR.ToArray();
        arrayToSend[1] = colArrG.ToArray();
        arrayToSend[2] = colArrB.ToArray();
        arrayToSend[3] = endColArrR.ToArray();
        arrayToSend[4] = endColArrG.ToArray();
        arrayToSend[5] = endColArrB.ToArray();
        arrayToSend[6] = widthMultiplier.ToArray();
        // For two strokes of 3 and 5 points, slot 7 is {3, 5} and slot 8 is built from all 8
        // points in stroke order.
        arrayToSend[7] = vertexCountList.ToArray();
        arrayToSend[8] = SpawnablePenLinesContainer.FlattenedList(linePtsArr);
        arrayToSend[9] = opacityList.ToArray();
        arrayToSend[10] = blendModeList.ToArray();

        return arrayToSend;
    }

    public void FinializeDrawing()
    {
        if (!PhotonNetwork.InRoom || !PhotonNetwork.CurrentRoom.IsOpen)
        {
            return;
        }

        var center = CalculateCenterPoint();
        // Outside an open room nothing happened above. In an external creator space, the drawing
        // goes to the spawner as arrays centred on the mean point, and this networked object is
        // destroyed.
        if (BrabeMex.Startup.VXRLDownloadState.Instance.CurrentModule.IsCreatorSpaceExternally)
        {
            var spawnParams = new CreatorRoomObjectSpawner.SpawnParams
            {
                overridePosition = center
            };
            var owner = (VXRLDeviceManager.DeviceFingerprint, BrabeMex.Startup.VXRAccount.NexusUserId);
            CreatorRoomObjectSpawner.Instance.CreateSpawnable(
                "internal:internal_drawing",
                owner,
                spawnParams,
                (typeof(SpawnablePenLinesContainer), ConvertToExtraData(PenLines, center))
            );
            PhotonNetwork.Destroy(photonView);
            return;
        }
        // Otherwise the finalized prefab is network-instantiated at the centre. The bubble lookup
        // includes inactive children, so a disabled bubble is found and enabled.
        var go = PhotonNetwork.Instantiate("SELSABEXTool-Instantiatable-Finalized Drawing", center,
            Quaternion.identity);
        var bubble = go.GetComponentInChildren<NonCSBubbleForPen>(true);
        if (bubble)
        {
            bubble.gameObject.SetActive(true);
        }

        CreatorRoomObjectSpawner.SyncObservables(go.gameObject.GetPhotonView().ViewID);
        // Other clients, including later joiners, move their copies of the lines with isMine
        // false. The owner does the same locally last, since that call ends by destroying this
        // object.
        photonView.SendTelegram("TransferLines", RpcTarget.OthersBuffered, go.gameObject.GetPhotonView().ViewID, false);
        CopyLinesRPC(go.gameObject.GetPhotonView().ViewID, true);
    }

    void CopyLinesRPC(int parentID, bool isMine)
    {
        // The target container gets a reference to the same LineGroup, not a copy, and is reset to
        // its parent's origin.
        var newParent = PhotonNetwork.GetPhotonView(parentID).gameObject.GetComponentInChildren<SyncedLinesContainer>();
        newParent.PenLines = PenLines;
        newParent.PrefabName = PrefabName;
        newParent.transform.localPosition = Vector3.zero;
        newParent.transform.localRotation = Quaternion.identity;
        // With no finished lines the method stops here, and this object is not destroyed.
        if (FinishedLines.Count <= 0)
            return;
        foreach (var line in FinishedLines)
        {
            var lineTransform = line.transform;
            lineTransform.parent = newParent.transform;
            lineTransform.localRotation = Quaternion.identity;
            // Each line keeps its local points and is offset by the negative centre, so the
            // drawing's centre lands on the new container's origin.
            lineTransform.localPosition = -CalculateCenterPoint();
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Arithmetic mean of every point of every stroke, or zero when there are none. For example,
    /// (0,0,0), (2,0,0) and (4,3,0) give (2,1,0).
    /// </summary>
    public Vector3 CalculateCenterPoint()
    {
        var allVectors = new List<Vector3>();

        foreach (var brush in PenLines.LineList)
        {
            allVectors.AddRange(brush.StrokePoints);
        }

        Vector3 center =
            allVectors.Aggregate(Vector3.zero, (current, point) => current + point);
        if (allVectors.Count > 0)
        {
            center /= allVectors.Count; // Average
        }

        return center;
    }

    public void NetworkDrawAllLines(LineGroup incomingLines, string originalPrefabName)
    {
        // Sends the given group rather than PenLines. Every other client replaces its strokes with
        // it in SyncAllRPC, while the sender skips it.
        photonView.SendTelegram("ManualSyncAll", RpcTarget.AllBuffered, SerializeBrushList(incomingLines.LineList),
            originalPrefabName);
    }

    [System.Serializable]
    public class BrushStroke
    {
        public List<Vector3> StrokePoints;
        public float WidthMultiplier;
        public Color StartColor;
        public Color EndColor;
        public PenBlendMode BlendMode;
    }

    [System.Serializable]
    public class LineGroup
    {
        public List<BrushStroke> LineList;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }

    private static byte[] SerializeBrush(BrushStroke data)
    {
        using (MemoryStream ms = new MemoryStream())
        using (BinaryWriter writer = new BinaryWriter(ms))
        {
            // Layout: point count as Int32, three floats per point, width, start RGBA, end RGBA,
            // then blend mode as Int32. Two points take 4 + 24 + 4 + 32 + 4 = 68 bytes.
            writer.Write(data.StrokePoints.Count);
            foreach (Vector3 point in data.StrokePoints)
            {
                writer.Write(point.x);
                writer.Write(point.y);
                writer.Write(point.z);
            }
            writer.Write(data.WidthMultiplier);
            writer.Write(data.StartColor.r);
            writer.Write(data.StartColor.g);
            writer.Write(data.StartColor.b);
            writer.Write(data.StartColor.a);
            writer.Write(data.EndColor.r);
            writer.Write(data.EndColor.g);
            writer.Write(data.EndColor.b);
            writer.Write(data.EndColor.a);
            writer.Write((int)data.BlendMode);
            return ms.ToArray();
        }
    }

    private static BrushStroke DeserializeBrush(byte[] data)
    {
        BrushStroke brush = new BrushStroke();
        using (MemoryStream ms = new MemoryStream(data))
        using (BinaryReader reader = new BinaryReader(ms))
        {
            int pointCount = reader.ReadInt32();
            List<Vector3> points = new List<Vector3>();
            for (int i = 0; i < pointCount; i++)
            {
                float x = reader.ReadSingle();
                float y = reader.ReadSingle();
                float z = reader.ReadSingle();
                points.Add(new Vector3(x, y, z));
            }
            brush.WidthMultiplier = reader.ReadSingle();
            brush.StartColor = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            brush.EndColor = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            brush.StrokePoints = points;
            // The blend mode is read only when four more bytes remain, so a 64-byte, two-point
            // payload without it decodes as Alpha.
            brush.BlendMode = ms.Position + sizeof(int) <= ms.Length
                ? SanitizeBlendMode(reader.ReadInt32())
                : PenBlendMode.Alpha;
            return brush;
        }
    }

    private static byte[] SerializeBrushList(List<BrushStroke> dataList)
    {
        using (MemoryStream ms = new MemoryStream())
        using (BinaryWriter writer = new BinaryWriter(ms))
        {
            // Blend modes are written after all stroke blocks as one block, so each stroke block
            // has the same layout as a payload with no blend data. Strokes the reader finds no
            // value for stay Alpha.
            writer.Write(dataList.Count); // Write the number of brushes
            foreach (BrushStroke data in dataList)
            {
                writer.Write(data.StrokePoints.Count);
                foreach (Vector3 point in data.StrokePoints)
                {
                    writer.Write(point.x);
                    writer.Write(point.y);
                    writer.Write(point.z);
                }
                writer.Write(data.WidthMultiplier);
                writer.Write(data.StartColor.r);
                writer.Write(data.StartColor.g);
                writer.Write(data.StartColor.b);
                writer.Write(data.StartColor.a);
                writer.Write(data.EndColor.r);
                writer.Write(data.EndColor.g);
                writer.Write(data.EndColor.b);
                writer.Write(data.EndColor.a);
            }

            foreach (BrushStroke data in dataList)
            {
                writer.Write((int)data.BlendMode);
            }
            return ms.ToArray();
        }
    }

    private static List<BrushStroke> DeserializeBrushList(byte[] data)
    {
        List<BrushStroke> brushes = new List<BrushStroke>();
        using (MemoryStream ms = new MemoryStream(data))
        using (BinaryReader reader = new BinaryReader(ms))
        {
            int brushCount = reader.ReadInt32(); // Read the number of brushes

            // Read all StrokePoints and other values
            for (int brushIndex = 0; brushIndex < brushCount; brushIndex++)
            {
                BrushStroke brush = new BrushStroke();
                int pointCount = reader.ReadInt32();
                List<Vector3> points = new List<Vector3>();
                for (int i = 0; i < pointCount; i++)
                {
                    float x = reader.ReadSingle();
                    float y = reader.ReadSingle();
                    float z = reader.ReadSingle();
                    points.Add(new Vector3(x, y, z));
                }
                brush.WidthMultiplier = reader.ReadSingle();
                brush.StartColor = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                brush.EndColor = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                brush.StrokePoints = points;
                brush.BlendMode = PenBlendMode.Alpha;
                brushes.Add(brush);
            }

            // Backward-compatible optional blend mode block.
            for (int i = 0; i < brushes.Count && ms.Position + sizeof(int) <= ms.Length; i++)
            {
                brushes[i].BlendMode = SanitizeBlendMode(reader.ReadInt32());
            }

            return brushes;
        }
    }
}
