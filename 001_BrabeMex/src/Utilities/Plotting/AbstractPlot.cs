/*
 * Turns a data cube into a networked 2D or 3D plot that players can grab, resize, edit and pull
 * apart again, keeping each client's copy in step through Photon telegrams. The master client
 * builds the plot when a DataCube's rigidbody enters (OnDataCubeEnter, then BuildPlot), then
 * broadcasts its PlotData and the PhotonView IDs it allocated for the point handles. Other clients
 * keep polling the master through NotifyMasterPlot until that broadcast arrives, then rebuild
 * using the same IDs. AddPoint and RemovePoint grow and shrink Data.Points, pointHandles and
 * viewIds together, so a point's index also locates its handle and view ID on every client.
 * Breaking the grab joint, destroying the plot or swapping data calls Reset, which destroys
 * everything in SpawnedObjects and starts a timer during which no new cube is accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Utilities.Plotting
{
    /// <summary>
    /// Needs a PhotonView because every telegram and every point-handle ID goes through photonView;
    /// BarPlot subclasses get special tick handling in BuildAxis and ModifyPlotLimit.
    /// </summary>
    [RequireComponent(typeof(PhotonView))]
    public abstract class AbstractPlot : MonoBehaviourPunCallbacks, ILazyTelegram
    {
        /// <summary>
        /// Colour for the axes and title; BuildPlot replaces it with Data.PlotColor when that is
        /// set.
        /// </summary>
        [SerializeField] public Color color;
        [SerializeField] protected TextMeshPro title;
        [SerializeField] protected GameObject plotIcon;
        [SerializeField] protected Grabbable grabbable;
        [SerializeField] protected Timer timer;
        [Header("General Prefabs")]
        [SerializeField] protected GameObject descPrefab;
        [SerializeField] protected GameObject markPrefab;
        [SerializeField] protected GameObject cubePrefab;
        [SerializeField] protected GameObject pointHandlePrefab;
        [Header("Edit Menu")]
        [SerializeField] private PlotEditMenu editMenu;
        [Header("Axis Settings")]
        [SerializeField] protected LineRenderer xAxis;
        [SerializeField] protected LineRenderer yAxis;
        [SerializeField] protected LineRenderer zAxis;
        [SerializeField] protected TextMeshPro xUnits;
        [SerializeField] protected TextMeshPro yUnits;
        [SerializeField] protected TextMeshPro zUnits;
        [Header("Resize")]
        [SerializeField] protected Grabbable xScaler;
        [SerializeField] protected Grabbable yScaler;
        [SerializeField] protected Grabbable zScaler;
        /// <summary>
        /// Seconds that Reset runs the timer for; while it runs, OnDataCubeEnter ignores cubes,
        /// including the cube OnBreak has just spawned.
        /// </summary>
        [SerializeField] protected float pullApartDelay = 1f;
        /// <summary>
        /// Every child instantiated for the plot (ticks, descriptions, point handles, 3D planes) is
        /// recorded here so Reset can destroy them all in one pass.
        /// </summary>
        protected readonly List<GameObject> SpawnedObjects = new();
        protected PlotData Data;
        private bool _hasPlot;
        /// <summary>
        /// Edge length of the backing box, planes and handle box in local units, taken from
        /// _maxMarks in BuildPlot; ModifyPlotLimit resizes the transforms but leaves this field
        /// unchanged.
        /// </summary>
        protected float halfExtents;

        /// <summary>
        /// Left by BuildAxis's tick pass at the sign of the last pass it ran; when true, the box,
        /// planes, title and handle limits are centred on the origin instead of sitting in the
        /// positive quadrant.
        /// </summary>
        protected bool usingNegative = false;

        [SerializeField] protected SphereCollider sphereCollider;
       [SerializeField] protected GameObject box;
       [SerializeField] protected GameObject handleBox;
      [SerializeField] protected SphereCollider handleSphere;
        /// <summary>
        /// pointHandles[i] and viewIds[i] belong to the same point; viewIds is sent to other
        /// clients so their handles reuse the master's PhotonView IDs.
        /// </summary>
        protected List<GameObject> pointHandles = new List<GameObject>();

        protected List<int> viewIds = new List<int>();
        protected bool isEditable = false;
        public Action onMakeEditable;
        public Action onMakeUneditable;

        /// <summary>
        /// Tick objects per axis, keyed by signed integer so negative-side ticks sit under negative
        /// keys; ModifyPlotLimit looks ticks up here to remove them.
        /// </summary>
        private Dictionary<int, GameObject> xMarks = new Dictionary<int, GameObject>();
        private Dictionary<int, GameObject> yMarks = new Dictionary<int, GameObject>();
        private Dictionary<int, GameObject> zMarks = new Dictionary<int, GameObject>();
        private GameObject planeA;
        private GameObject planeB;

        /// <summary>
        /// Time at which Update next lets a non-master client without a plot ask the master again;
        /// reset each time to 2 to 5 seconds ahead.
        /// </summary>
        private float nextTime = 0f;
        /// <summary>
        /// True only while RemovePoint(int) is applying a removal received from another client,
        /// which stops RemovePoint from sending it back out.
        /// </summary>
        private bool _applyingRemoteRemoval;

        /// <summary>
        /// Largest of limit / marks * scale over the three axes, doubled when negatives are shown;
        /// BuildPlot copies it into halfExtents.
        /// </summary>
        private int _maxMarks = 0;
        protected float maxLim;
        
        protected virtual void Awake()
        {
            // Registered under "Plotting/" plus the prefab name, the same key OnBreak passes to
            // PhotonNetwork.Instantiate for the cube.
            PhotonNetwork.PrefabPool.RegisterPrefab("Plotting/" + pointHandlePrefab.name, pointHandlePrefab);
            PhotonNetwork.PrefabPool.RegisterPrefab("Plotting/" + cubePrefab.name, cubePrefab);
        }

        /// <summary>
        /// Binds each telegram name to its handler on this photonView; the names must match the
        /// strings passed to SendTelegram in this class, and the argument types must match what
        /// senders pass, e.g. AddPoint's colour arrives as a Vector3 of r, g, b.
        /// </summary>
        public void LazyRegister()
        {
            Telegram.Register("BuildPlot", photonView, new Action<PlotData, object>(BuildPlotRPC));
            Telegram.Register("NotifyMasterPlot", photonView, new Action(NotifyMaster));
            Telegram.Register("AddPoint", photonView, new Action<Vector3, Vector3, string, int>(AddPoint));
            Telegram.Register("RemovePoint", photonView, new Action<int>(RemovePoint));
            Telegram.Register("Destroy", photonView, new Action(DestroyPlot));
            Telegram.Register("ExpandPlot", photonView, new Action<bool>(ModifyPlotLimit));
        }

        private void Start()
        {
            // The master takes ownership of the view; every other client asks the master for the
            // current plot and schedules a retry 2 to 5 seconds later, in case the master had
            // nothing built yet.
            if (PhotonNetwork.IsMasterClient)
            {
                photonView.RequestOwnership();
            }
            else
            {
                photonView.SendTelegram("NotifyMasterPlot", RpcTarget.MasterClient);
                nextTime = Time.time + Random.Range(2f, 5f);
            }
        }

        private void Update()
        {
            // Non-master clients keep asking until BuildPlotRPC has given them a plot; on the
            // master this branch only moves the timer forward.
            if (Time.time > nextTime)
            {
                if (!PhotonNetwork.IsMasterClient)
                {
                    if (!_hasPlot)
                    {
                        photonView.SendTelegram("NotifyMasterPlot", RpcTarget.MasterClient);
                    }
                }
                nextTime = Time.time + Random.Range(2f, 5f);
            }
        }

        /// <summary>
        /// Runs on the master when a client asks. With no plot built nothing is sent and the asking
        /// client's Update asks again later; with a plot, the data and view IDs go to all other
        /// clients, not only the one that asked.
        /// </summary>
        private void NotifyMaster()
        {
            if (_hasPlot)
            {
                photonView.SendTelegram("BuildPlot", RpcTarget.Others, Data, viewIds.ToArray());
            }
        }

        /// <summary>
        /// Receives the master's broadcast. The data is deep-copied and viewIds replaced before
        /// BuildPlot runs, because BuildPlot on a non-master reads viewIds by handle index instead
        /// of allocating new IDs.
        /// </summary>
        private void BuildPlotRPC(PlotData data, object ids)
        {
            Data = data.DeepCopy();
            viewIds = ((int[]) ids).ToList();
            BuildPlot();
        }

        public PlotData GetPlotData()
        {
            return Data;
        }

        public Collider GetBoxCollider()
        {
            return handleBox.GetComponent<Collider>();
        }

        public float GetTimeRemaining()
        {
            return timer.TimeRemaining;
        }


        /// <summary>
        /// Handles the grab joint breaking, which pulls the plot apart. The plot is torn down and
        /// its data is handed to a new networked cube as instantiation data, and the hand releases
        /// the plot and grabs that cube. Nothing happens when no plot is built.
        /// </summary>
        void OnBreak(Hand hand, Grabbable unused)
        {
            if (!_hasPlot)
            {
                return;
            }
            Debug.Log(gameObject.name + " has been broken! Hand was " + hand.gameObject.name);
            // Reset runs before the cube is spawned, so the timer is already running when the cube
            // appears and OnDataCubeEnter refuses it.
            Reset();
            Grabbable grabbable = PhotonNetwork.Instantiate("Plotting/" + cubePrefab.name, transform.position, Quaternion.identity, 0, new object[] { Data }).GetComponent<Grabbable>();
            hand.Release();
            hand.TryGrab(grabbable);
        }

        /// <summary>
        /// Subscribed only while enabled, so a disabled plot does not react to joint breaks.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();

            grabbable.OnJointBreakEvent += OnBreak;
        }

        public override void OnDisable()
        {
            base.OnDisable();

            grabbable.OnJointBreakEvent -= OnBreak;
        }

        private void OnDestroy()
        {
            Reset();
        }

        /// <summary>
        /// Trigger entry point for building a plot from a cube, acted on only by the master. Entry
        /// is ignored while the pull-apart timer runs, while a plot already exists, or when the
        /// collider has no rigidbody or that rigidbody has no DataCube.
        /// </summary>
        public void OnDataCubeEnter(Collider other)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
            
            // Ownership is requested before the early returns, so it is taken even when the cube
            // is then ignored.
            photonView.RequestOwnership();
            if (timer.TimerIsRunning)
            {
                return;
            }
            
            if (_hasPlot || !other.attachedRigidbody)
            {
                return;
            }
            DataCube dataCube = other.attachedRigidbody.GetComponent<DataCube>();
            if (!dataCube)
            {
                return;
            }
            Data = dataCube.Data;
            editMenu.GenerateNewSuffix();
            // BuildPlot runs before the cube is destroyed, and BuildPlot itself broadcasts the
            // data to the other clients.
            BuildPlot();
            PhotonNetwork.Destroy(other.attachedRigidbody.gameObject);
        }
        
        

        /// <summary>
        /// Returns the plot to its unbuilt, cube-accepting form. Axes, labels and title are hidden,
        /// all spawned children destroyed, the handle and view-ID lists emptied, the icon and grab
        /// sphere shown and the box hidden; Data is left as it is. It also starts the pull-apart
        /// timer, so every reset, including DestroyPlot and OnDestroy, opens a pullApartDelay
        /// window in which cubes are refused.
        /// </summary>
        protected virtual void Reset()
        {
            _hasPlot = false;
            
            timer.StartTimer(pullApartDelay);
            xAxis.enabled = false;
            yAxis.enabled = false;
            zAxis.enabled = false;
            xUnits.enabled = false;
            yUnits.enabled = false;
            zUnits.enabled = false;
            title.enabled = false;

            foreach (var g in SpawnedObjects)
            {
                Destroy(g);
            }
            // pointHandles only needs clearing; its objects were also in SpawnedObjects and were
            // destroyed above.
            pointHandles.Clear();
            viewIds.Clear();

                SpawnedObjects.Clear();

            xMarks.Clear();
            yMarks.Clear();
            zMarks.Clear();
            
            plotIcon.SetActive(true);
            handleSphere.gameObject.SetActive(true);
            
            box.SetActive(false);
            handleBox.SetActive(false);
        }

        /// <summary>
        /// Exposed as an inspector button; writes the current Data to CSV under the plot's name.
        /// </summary>
        [Button("Save to csv")]
        public void SavePlot()
        {
            CsvParser parser = new CsvParser();
            parser.WritePlotDataToCsv(Data.Name, Data);
        }

        /// <summary>
        /// Changes only this client's data and title; no telegram is sent.
        /// </summary>
        public void ChangePlotName(string newName)
        {
            Data.Name = newName;
            title.text = newName;
        }

        /// <summary>
        /// axis must be exactly "X", "Y" or "Z"; any other string changes nothing. Like
        /// ChangePlotName, only this client is updated.
        /// </summary>
        public void ChangeAxisLabel(string axis, string newLabel)
        {
            if (axis == "X")
            {
                Data.XLabel = newLabel;
                xUnits.text = newLabel;
            }
            else if (axis == "Y")
            {
                Data.YLabel = newLabel;
                yUnits.text = newLabel;
            }
            else if (axis == "Z")
            {
                Data.ZLabel = newLabel;
                zUnits.text = newLabel;
            }
        }

        /// <summary>
        /// Unknown axis names return an empty string.
        /// </summary>
        public string GetAxisLabel(string axis)
        {
            if (axis == "X")
            {
                return Data.XLabel;
            }
            if (axis == "Y")
            {
                return Data.YLabel;
            }
            if (axis == "Z")
            {
                return Data.ZLabel;
            }
            return "";
        }

        public string GetPlotName()
        {
            return Data.Name;
        }

        /// <summary>
        /// Called locally and through the Destroy telegram; it only resets the plot, and the
        /// GameObject itself stays.
        /// </summary>
        public void DestroyPlot()
        {
            Reset();
        }

        /// <summary>
        /// Finds the point with Array.IndexOf, so point must be an element of Data.Points; only the
        /// stored position changes, no handle is moved and nothing is sent.
        /// </summary>
        public virtual void UpdatePointPosition(PlotData.DataPoint point, Vector3 newPosition)
        {
            int idx = Array.IndexOf(Data.Points, point);
            Data.Points[idx].Point = newPosition;
        }

        /// <summary>
        /// Each handle flips its own visibility, so handles that differ beforehand still differ
        /// afterwards.
        /// </summary>
        public void ToggleDisplayPointPosition()
        {
            foreach (var g in pointHandles)
            {
                PointHandle pointHandle = g.GetComponent<PointHandle>();
                pointHandle.SetTextVisible(!pointHandle.showPosition);
            }
        }

        /// <summary>
        /// Entry for points added on this client. A point beyond a positive limit is dropped, and
        /// the Z limit is checked only on 3D plots (LimZ &gt; 0). For example, with LimX 10 a point
        /// at x = 10 is added and one at x = 10.5 is dropped. Lower bounds are not checked here.
        /// </summary>
        public virtual void AddPointLocal(Vector3 position, Color color, string desc)
        {
            if (position.x > Data.LimX || position.y > Data.LimY || Data.LimZ > 0 && position.z > Data.LimZ)
            {
                return;
            }
            // assignID true makes CreatePointHandle allocate a fresh view ID and append it to
            // viewIds, so the last entry is this point's ID. Other clients receive the colour as
            // r, g, b only, so its alpha arrives as 1.
            AddPoint(position, color, desc, true);
            photonView.SendTelegram("AddPoint", RpcTarget.Others, position, new Vector3(color.r, color.g, color.b), desc,
                viewIds[viewIds.Count - 1]);
        }

        /// <summary>
        /// Removes locally; RemovePoint(point) forwards the removal to other clients itself.
        /// </summary>
        public virtual void RemovePointLocal(PlotData.DataPoint point)
        {
            RemovePoint(point);
        }

        /// <summary>
        /// Receiving side of the RemovePoint telegram. The index is resolved against this client's
        /// Data.Points, so both clients must hold their points in the same order. The flag is
        /// cleared in finally, so a failed removal cannot leave later local removals unsent.
        /// </summary>
        public void RemovePoint(int indexToRemove)
        {
            _applyingRemoteRemoval = true;
            try
            {
                RemovePoint(Data.Points[indexToRemove]);
            }
            finally
            {
                _applyingRemoteRemoval = false;
            }
        }

        /// <summary>
        /// Builds a new array one element shorter, copying every element except the one at idx;
        /// with 4 points and idx 1, the result holds the old 0, 2 and 3. The handle and view ID at
        /// the same index are then dropped, keeping the three lists aligned.
        /// </summary>
        public virtual void RemovePoint(PlotData.DataPoint point)
        {
            _ = Data.Points.Where(g => g.Valid).ToArray();
            int idx = Array.IndexOf(Data.Points, point);
            var newPts = new PlotData.DataPoint[Data.Points.Length - 1];
            int cnt = 0;
            for (int i = 0; i < Data.Points.Length; i++)
            {
                if (i != idx)
                {
                    newPts[cnt] = Data.Points[i];
                    cnt++;
                }
            }
            Data.Points = newPts;
            GameObject pointHandle = pointHandles[idx];
            pointHandles.Remove(pointHandle);
            int viewId = viewIds[idx];
            // List.Remove drops the first entry equal to this ID, which is the entry at idx as
            // long as the IDs are unique.
            viewIds.Remove(viewId);

            Destroy(pointHandle);
            // Removals made on this client are forwarded by index; the receiving clients call
            // RemovePoint(int), which runs this same method again but does not re-send.
            if (!_applyingRemoteRemoval)
            {
                photonView.SendTelegram("RemovePoint", RpcTarget.Others, idx);
            }
        }

        /// <summary>
        /// Receiving side of AddPoint. The sender's view ID is appended before the handle is built,
        /// because CreatePointHandle with assignID false reads viewIds at the new handle's index,
        /// which is the last index while the lists stay in step.
        /// </summary>
        public virtual void AddPoint(Vector3 position, Vector3 colorValues, string desc, int viewId)
        {
            var color = new Color(colorValues.x, colorValues.y, colorValues.z);
            
            viewIds.Add(viewId);
            AddPoint(position, color, desc, false);
        }

        /// <summary>
        /// Shared by local and remote adds. It creates the handle, adds a description when desc is
        /// non-empty, then appends the point to Data.Points by copying into an array one element
        /// longer. The handle is made first so that pointHandles.Count - 1 is its index when the
        /// description is parented to it.
        /// </summary>
        public virtual void AddPoint(Vector3 position, Color color, string desc, bool assignID)
        {
            PlotData.DataPoint dataPoint = new PlotData.DataPoint { Point = position, hasColor = true, Color = color, Desc = desc, Valid = true};
            CreatePointHandle(dataPoint, assignID);
            if (desc != "")
            {
                CreateDesc(dataPoint, position, pointHandles.Count - 1);
            }
            var points = new PlotData.DataPoint[Data.Points.Length + 1];
            Array.Copy(Data.Points, points, Data.Points.Length);
            points[points.Length - 1] = dataPoint;
            Data.Points = points;
        }

        /// <summary>
        /// Draws one axis and its ticks. The axis ends at direction * lim * scale, so lim 10 with
        /// scale 0.5 puts the end 5 units out. markCount is floor(lim / marks): lim 10 with marks 3
        /// gives 3 ticks, labelled 3, 6 and 9 and placed at 1.5, 3 and 4.5. marks of 0 gives no
        /// ticks instead of dividing by zero, and a null unitText means the axis gets no label.
        /// </summary>
        private void BuildAxis(Vector3 direction, float lim, float scale, float marks, string units, LineRenderer line, TextMeshPro unitText, Dictionary<int, GameObject> markList)
        {

            var position = direction * lim * scale;
            int markCount = marks == 0 ? 0 : Mathf.FloorToInt(lim / marks);

            // One pass builds the ticks on one side; when negative is true it mirrors positions
            // and labels and stores them under negated keys. Each pass leaves usingNegative equal
            // to its own sign.
            void BuildMarks(bool negative)
            {
                if (markCount == 0)
                {
                    return;
                }

                // The loop runs to this axis's markCount, so ticks stop at this axis's own
                // limit. Tick i sits at i * scale * marks.
                for (int i = 1; i <= markCount; i++)
                {    
                    GameObject mark = Instantiate(markPrefab, transform);
                    SpawnedObjects.Add(mark);
                    markList.Add(i * (negative ? -1 : 1), mark);
                    mark.transform.localPosition = direction * i * scale * marks * (negative ? -1 : 1) + new Vector3(0f, 0f, 0f);
                    TextMeshPro text = mark.GetComponent<TextMeshPro>();
                    // On a 2D BarPlot the X ticks are still created and stored, but their text is
                    // hidden.
                    if (this is BarPlot && direction == Vector3.right && Data.LimZ == 0)
                    {
                        text.enabled = false;
                    }
                    // The label is the value, not the index: tick 2 with marks 0.5 reads "1".
                    // Invariant culture keeps the decimal point the same in every locale.
                    text.text = (i * marks * (negative ? -1 : 1)).ToString(CultureInfo.InvariantCulture);
                    text.color = Data.MarkColor ?? Color.white;
                }

                usingNegative = negative;
            }

            // With negatives the line runs through the origin from the negative end to the
            // positive end; otherwise it starts at the origin.
            line.SetPositions(new []{ Data.HasNegative ? position * -1f : Vector3.zero, position});
            line.startColor = color;
            line.endColor = color;
            line.material.renderQueue = 2450;
            line.enabled = true;
            if (units != null)
            {
                unitText.enabled = true;
                unitText.text = units;
                unitText.color = Data.MarkColor ?? Color.white;
                unitText.ForceMeshUpdate();
                
                
                // The label anchor is halfway along a positive-only axis (an end at 5 gives 2.5);
                // otherwise it sits at the negative end. At this point usingNegative still holds
                // whatever an earlier axis's tick pass left.
                var centerX = (Data.HasNegative || usingNegative ? -2f * position : Vector3.zero + position) / 2f;
                var offset = -0.8f;
                var localPos = centerX;
                // The label is then moved 0.8 units off the axis: below it for X and Z, to the
                // left for Y, whose LookAtLocalPlayer also gets a -90 degree rotation offset.
                if (direction == Vector3.right)
                {
                    localPos = centerX + new Vector3(0f, offset, 0f);
                }
                else if (direction == Vector3.up)
                {
                    unitText.GetComponent<LookAtLocalPlayer>().zAxisRotationOffset = -90f;
                    localPos = centerX + new Vector3(offset, 0f, 0f);
                }
                else if (direction == Vector3.forward)
                {
                    localPos = centerX + new Vector3(0f, offset, 0f);
                }
                
                unitText.transform.localPosition = localPos;
            }

            // Ticks need a positive spacing; the negative-side pass runs only when the data has
            // negatives.
            if (marks <= 0)
            {
                return;
            }
            
            BuildMarks(false);
            if (Data.HasNegative)
            {
                BuildMarks(true);
            }
        }

        /// <summary>
        /// Builds the whole visual plot from Data and, on the master, broadcasts it. It does
        /// nothing for invalid data and refuses to run twice without a Reset in between. The X and
        /// Y axes are built before the box material and the Z axis before the planes, because their
        /// tick passes set usingNegative, which decides whether those sit on the origin or in the
        /// positive quadrant.
        /// </summary>
        protected virtual void BuildPlot()
        {
            if (!Data.IsValid)
            {
                return;
            }
            

            if (_hasPlot)
            {
                Debug.LogError("Build plot called when plot has already been built. The plot must be reset first.");
                return;
            }

            color = Data.PlotColor ?? color;
            
            if (PhotonNetwork.IsMasterClient)
            {
                // Only the master releases any holding hands and resets the rotation.
                if (grabbable.IsHeld())
                {
                    grabbable.ForceHandsRelease();
                }

                transform.rotation = quaternion.identity;
            }

            // Within this class, maxLim only places the edit menu.
            maxLim = Mathf.Max(Data.LimX, Data.LimY, Data.LimZ);


            // For example, LimX 10, XMarks 2 and XScale 1 give 5, while LimY 8, YMarks 1 and
            // YScale 1 give 8, so _maxMarks is 8, or 16 when negatives are shown.
            _maxMarks = Mathf.FloorToInt(Mathf.Max(Data.LimX / Data.XMarks * Data.XScale, Data.LimY / Data.YMarks * Data.YScale,
                Data.LimZ / Data.ZMarks * Data.ZScale)) * (Data.HasNegative ? 2 : 1);
            halfExtents = _maxMarks;
            //Build X Axis
            BuildAxis(Vector3.right, Data.LimX, Data.XScale, Data.XMarks, Data.XLabel, xAxis, Data.XLabel != null ? xUnits : null, xMarks);
            //Build Y Axis
            BuildAxis(Vector3.up, Data.LimY, Data.YScale, Data.YMarks, Data.YLabel, yAxis, Data.YLabel != null ? yUnits : null, yMarks);

            
            
            // The edit menu loads its label fields from this plot and is placed 10 units beyond
            // the longest axis, at mid-height and mid-depth.
            editMenu.LoadAxisLabels();
            editMenu.PlotName = Data.Name;
            editMenu.gameObject.SetActive(true);
            editMenu.transform.localPosition = new Vector3(maxLim * Data.XScale+10, Data.LimY * Data.YScale / 2f, Data.LimZ * Data.ZScale / 2f);
            
            xScaler.gameObject.SetActive(true);
            yScaler.gameObject.SetActive(true);
            yScaler.gameObject.SetActive(true);
            
            // Each scaler sits at half of halfExtents along its axis, e.g. 4 units out when
            // halfExtents is 8.
            xScaler.transform.localPosition = Vector3.right * halfExtents * 0.5f;
            yScaler.transform.localPosition = Vector3.up * halfExtents * 0.5f;
            zScaler.transform.localPosition = Vector3.forward * halfExtents * 0.5f;
            
            // The shader graduation scale is one tenth of the box size, e.g. 0.8 for halfExtents
            // 8, and an _Offset of half that (0.4) is applied only to positive-only plots.
            // ModifyPlotLimit later adjusts both, starting from the values stored on the material.
            float colliderScale = ((halfExtents * (usingNegative ? 1f : 1f)) / 10f);

            Vector4 offset = new Vector4(colliderScale * 0.5f, colliderScale * 0.5f, 0, 0);

            box.GetComponent<MeshRenderer>().material.SetFloat("_GraduationScale", colliderScale);

            if (!usingNegative)
            {
                box.GetComponent<MeshRenderer>().material.SetVector("_Offset", offset);
            }

            
            // 3D plots only: the Z axis plus two quads that share the box's material, one lying in
            // the X-Z plane and one in the Y-Z plane, each halfExtents in size and placed by the
            // same origin rule as the box.
            if (Data.LimZ > 0)
            {

                var shadedMat = box.GetComponent<MeshRenderer>().sharedMaterial;
                BuildAxis(Vector3.forward, Data.LimZ, Data.ZScale, Data.ZMarks, Data.ZLabel, zAxis, Data.ZLabel != null ? zUnits : null, zMarks);
                planeA = GameObject.CreatePrimitive(PrimitiveType.Quad);
                SpawnedObjects.Add(planeA);
                planeA.transform.parent = transform;
                planeA.transform.localScale = new Vector3(halfExtents, halfExtents, 0.001f);
                planeA.transform.localPosition = usingNegative ? Vector3.zero : new Vector3(halfExtents / 2f, 0, halfExtents / 2f);
                planeA.transform.localRotation = Quaternion.Euler(90, 90, 0);
                var renderer = planeA.GetComponent<MeshRenderer>();
                // Assigning sharedMaterial and then reading .material gives each quad its own
                // material instance, so the graduation values set next do not change the box.
                renderer.sharedMaterial = shadedMat;
                renderer.material.SetFloat("_GraduationScale", colliderScale);
                if (!usingNegative)
                {
                    renderer.material.SetVector("_Offset", offset);
                }
                Destroy(planeA.GetComponent<BoxCollider>());

                planeB = GameObject.CreatePrimitive(PrimitiveType.Quad);
                SpawnedObjects.Add(planeB);
                planeB.transform.parent = transform;
                planeB.transform.localScale = new Vector3(halfExtents, halfExtents, 0.001f);
                planeB.transform.localPosition = usingNegative ? Vector3.zero : new Vector3(0f, halfExtents / 2f, halfExtents / 2f);
                renderer = planeB.GetComponent<MeshRenderer>();
                renderer.sharedMaterial = shadedMat;
                renderer.material.SetFloat("_GraduationScale", colliderScale);
                if (!usingNegative)
                {
                    renderer.material.SetVector("_Offset", offset);
                }

                planeB.transform.localRotation = Quaternion.Euler(0, 90, 0);
                Destroy(planeB.GetComponent<BoxCollider>());
            }

            title.text = Data.Name;
            title.color = color;
            title.enabled = true;
            title.ForceMeshUpdate();
            
            // Positive-only plots shift the box by half its size so its corner sits on the origin,
            // e.g. a centre of (4, 4, 0) for halfExtents 8; with negatives it is centred on the
            // origin.
            var center = usingNegative ? new Vector3(0, 0, 0) : new Vector3(halfExtents / 2f, halfExtents / 2f, 0);
            box.transform.localPosition = center;
            box.transform.localScale = new Vector3(halfExtents, halfExtents, 0.001f);
            box.gameObject.SetActive(true);
            title.transform.localPosition = usingNegative ? new Vector3(0f, halfExtents * 0.5f, 0) : new Vector3(halfExtents * 0.5f, halfExtents, 0f);
            // The grab sphere used in cube form is replaced by the box handle, which is 0.1 deep
            // on 2D plots and a full cube on 3D ones.
            handleSphere.gameObject.SetActive(false);
            
            handleBox.gameObject.SetActive(true);
            handleBox.transform.parent = transform;
            handleBox.transform.localScale = Data.LimZ == 0 ? new Vector3(halfExtents, halfExtents, 0.1f) : new Vector3(halfExtents, halfExtents, halfExtents);
            handleBox.transform.localPosition = Vector3.zero;
            handleBox.transform.localPosition = usingNegative ? new Vector3(0, 0, 0) : new Vector3(halfExtents / 2f, halfExtents / 2f, Data.LimZ > 0f ? halfExtents / 2f : 0f);


            // Handles are made only for valid points. On the master each handle gets a newly
            // allocated view ID; on other clients the IDs received in BuildPlotRPC are reused by
            // index.
            foreach (PlotData.DataPoint point in Data.Points)
            {
                if (point.Valid)
                {
                    CreatePointHandle(point, PhotonNetwork.IsMasterClient);
                }
            }

            // Set before the broadcast; the master sends the data together with the view IDs it
            // has just allocated, so every other client rebuilds with matching handle IDs.
            _hasPlot = true;
            if (PhotonNetwork.IsMasterClient)
            {
                photonView.SendTelegram("BuildPlot", RpcTarget.Others, Data, viewIds.ToArray());
            }
        }
        
        /// <summary>
        /// Lighter build for plots without axes: it sets the colour, releases hands, resets the
        /// rotation, places the title and sets _hasPlot. Unlike BuildPlot, it neither refuses a
        /// second build nor broadcasts.
        /// </summary>
        protected void BuildPlotNoAxis()
        {
            if (!Data.IsValid)
            {
                return;
            }
            
            
            color = Data.PlotColor ?? color;
            
            if (PhotonNetwork.IsMasterClient)
            {
                if (grabbable.IsHeld())
                {
                    grabbable.ForceHandsRelease();
                }

                transform.rotation = quaternion.identity;
            }

            title.text = Data.Name;
            title.color = color;
            title.enabled = true;
            title.ForceMeshUpdate();
            
            title.transform.localPosition = usingNegative ? new Vector3(0f, halfExtents * 0.5f, 0) : new Vector3(halfExtents * 0.5f, halfExtents, 0f);
          
            _hasPlot = true;
        }

        /// <summary>
        /// Data coordinates become local positions through the axis scales, so (4, 2, 0) with
        /// XScale 0.5 and YScale 2 sits at (2, 4, 0). A point without its own colour uses the plot
        /// colour.
        /// </summary>
        protected void CreateDesc(PlotData.DataPoint validPoint, Vector3 point)
        {
            Vector3 position = new Vector3(point.x * Data.XScale, point.y * Data.YScale, point.z * Data.ZScale);
            GameObject desc = Instantiate(descPrefab, transform);
            SpawnedObjects.Add(desc);
            desc.transform.localPosition = position;
            var descText = desc.GetComponentInChildren<TextMeshPro>();
            descText.text = validPoint.Desc;
            descText.color = validPoint.hasColor ? validPoint.Color : color;
        }

        /// <summary>
        /// Same as the other overload, then parented to the given point handle so the description
        /// moves with that handle.
        /// </summary>
        protected void CreateDesc(PlotData.DataPoint validPoint, Vector3 point, int parentPointId)
        {
            Vector3 position = new Vector3(point.x * Data.XScale, point.y * Data.YScale, point.z * Data.ZScale);
            GameObject desc = Instantiate(descPrefab, transform);
            SpawnedObjects.Add(desc);
            desc.transform.localPosition = position;
            var descText = desc.GetComponentInChildren<TextMeshPro>();
            descText.text = validPoint.Desc;
            descText.color = validPoint.hasColor ? validPoint.Color : color;
            desc.transform.parent = pointHandles[parentPointId].transform;
        }

        /// <summary>
        /// Creates one draggable handle and gives its PhotonView an ID. With assignID set, a
        /// freshly allocated ID is appended to viewIds; otherwise the handle takes the ID already
        /// stored at its own index, so viewIds must already hold that many entries.
        /// </summary>
        private void CreatePointHandle(PlotData.DataPoint point, bool assignID)
        {
            GameObject phandle = Instantiate(pointHandlePrefab, transform);
            SpawnedObjects.Add(phandle);
            pointHandles.Add(phandle);
            // The handle was just added, so its index is the last one.
            int pointHandleId = pointHandles.IndexOf(phandle);
            PhotonView view = phandle.GetComponent<PhotonView>();
            if (assignID)
            {
                PhotonNetwork.AllocateViewID(view);
                viewIds.Add(view.ViewID);
            }
            else
            {
                view.ViewID = viewIds[pointHandleId];
            }
            PointHandle handle = phandle.GetComponent<PointHandle>();
            handle.point = point;
            handle.plot = this;
            handle.boxCollider = handleBox.GetComponent<Collider>();
            Vector3 position = new Vector3(point.Point.x * Data.XScale, point.Point.y * Data.YScale, point.Point.z * Data.ZScale);
            phandle.transform.localPosition = position;
            handle.Setup();
            var constraint = phandle.GetComponent<LocalPositionConstraint>();
            // Z movement is unlocked only on 3D plots.
            if (Data.LimZ > 0f)
            {
                constraint.freezeZ = false;
            }

            // Movement limits are in data units. The lower corner is the origin, or the negative
            // limits when usingNegative; the upper corner is the limits, with 5 extra on X.
            constraint.SetLimits(usingNegative ? new Vector3(-Data.LimX, -Data.LimY, -Data.LimZ) : Vector3.zero, new Vector3(Data.LimX + 5, Data.LimY, Data.LimZ));
        }

        /// <summary>
        /// Sends first, then applies here; both sides run ModifyPlotLimit with the same flag.
        /// </summary>
        public void ModifyPlotLimitLocal(bool expand)
        {
            photonView.SendTelegram("ExpandPlot", RpcTarget.Others, expand);
            ModifyPlotLimit(expand);
        }
        
        /// <summary>
        /// Grows or shrinks every axis by one unit, and shrinking is refused while any limit equals
        /// 1. On positive-only plots the box moves by 0.5 and grows by 1, keeping its corner on the
        /// origin; with negatives it stays centred and grows by 2. For example, a box at (4, 4) of
        /// size 8 expands to (4.5, 4.5) at size 9.
        /// </summary>
        public void ModifyPlotLimit(bool expand)
        {

            if (Data.LimX == 1 || Data.LimY == 1 || Data.LimZ == 1)
            {
                if (!expand)
                { return; } 
            }

            float scale = usingNegative ? 0f : 0.5f;
            float extentsScale = usingNegative ? 2f : 1f;
            if (!expand)
            {
                scale *= -1;
                extentsScale *= -1f;
            }
            
            
            Vector3 oldBoxLocal = box.transform.localPosition;
            // handleBox takes the box's old X and Y plus the same shift; on 2D plots its Z
            // position and depth are set to 0.001.
            box.transform.localPosition = new Vector3(oldBoxLocal.x + scale, oldBoxLocal.y + scale, 0);
            handleBox.transform.localPosition = new Vector3(oldBoxLocal.x + scale, oldBoxLocal.y + scale, Data.LimZ > 0 ? handleBox.transform.localPosition.z + scale : 0.001f);
            
            var oldBoxScale = box.transform.localScale;
            box.transform.localScale = new Vector3(oldBoxScale.x + extentsScale, oldBoxScale.y + extentsScale, 0.001f);
            handleBox.transform.localScale = new Vector3(oldBoxScale.x + extentsScale, oldBoxScale.y + extentsScale, Data.LimZ > 0 ? handleBox.transform.localScale.z + extentsScale : 0.001f);
            
            // The graduation scale tracks the box size at one tenth, so growing by 1 adds 0.1 and
            // growing by 2 adds 0.2.
            var matA = box.GetComponent<MeshRenderer>();
            {
                var currGradScale = matA.material.GetFloat("_GraduationScale");
                matA.material.SetFloat("_GraduationScale", currGradScale + extentsScale / 10f);
            }

            MeshRenderer planeAmat = null;
            MeshRenderer planeBmat = null;
            // The 3D planes move and rescale along with the box; planeB's new graduation is
            // computed from planeA's previous value.
            if (Data.LimZ > 0)
            {
                Vector3 oldPlaneALocal = planeA.transform.localPosition;
                Vector3 oldPlaneBLocal = planeB.transform.localPosition;
                planeA.transform.localPosition = new Vector3(oldPlaneALocal.x + scale, 0, oldPlaneALocal.z + scale);
                planeA.transform.localScale = box.transform.localScale;
                planeAmat = planeA.GetComponent<MeshRenderer>();
                var currGradScale = planeAmat.material.GetFloat("_GraduationScale");
                planeAmat.material.SetFloat("_GraduationScale", currGradScale + extentsScale / 10f);

                planeB.transform.localPosition = new Vector3(0, oldPlaneBLocal.y + scale, oldPlaneBLocal.z + scale);
                planeB.transform.localScale = box.transform.localScale;
                planeBmat = planeB.GetComponent<MeshRenderer>();
                planeBmat.material.SetFloat("_GraduationScale", currGradScale + extentsScale / 10f);
            }

            // _Offset shifts by half the position shift, e.g. 0.25 per expand step on a
            // positive-only plot.
            if (!usingNegative)
            {
                var oldOffset = matA.material.GetVector("_Offset");
                Vector4 newOffset = new Vector4(oldOffset.x + scale / 2f, oldOffset.y + scale / 2f, 0, 0);
                matA.material.SetVector("_Offset", newOffset);
                if (Data.LimZ > 0)
                {
                    planeAmat.material.SetVector("_Offset", newOffset);
                    planeBmat.material.SetVector("_Offset", newOffset);
                }
            }

            // Expanding raises the limits first and then places a new tick at each new limit; Z
            // grows only on 3D plots.
            if (expand)
            {
                Data.LimX++;
                Data.LimY++;
                if (Data.LimZ > 0)
                {
                    Data.LimZ++;
                }
                // This tick goes on the Y axis at the new LimY and the next one on the X axis at
                // the new LimX, each keyed by its limit value.
                GameObject xMark = Instantiate(markPrefab, transform);
                SpawnedObjects.Add(xMark);
                yMarks.Add((int) Data.LimY, xMark);
                xMark.transform.localPosition = Vector3.up * Data.LimY * Data.YScale;
                TextMeshPro xMarkText = xMark.GetComponent<TextMeshPro>();
                xMarkText.text = Data.LimY.ToString("F0");
                xMarkText.color = Data.MarkColor ?? Color.white;

                GameObject yMark = Instantiate(markPrefab, transform);
                SpawnedObjects.Add(yMark);
                xMarks.Add((int)Data.LimX, yMark);
                yMark.transform.localPosition = Vector3.right * Data.LimX * Data.XScale;
                TextMeshPro yMarkText = yMark.GetComponent<TextMeshPro>();
                // As in BuildAxis, a 2D BarPlot keeps its X ticks without text.
                if (this is BarPlot && !(Data.LimZ > 0))
                {
                    yMarkText.text = "";
                    yMarkText.enabled = false;
                }
                else
                {
                    yMarkText.text = Data.LimX.ToString("F0");
                    yMarkText.color = Data.MarkColor ?? Color.white;
                }

                if (Data.LimZ > 0f)
                {
                    GameObject zMark = Instantiate(markPrefab, transform);
                    SpawnedObjects.Add(zMark);
                    zMarks.Add((int) Data.LimZ, zMark);
                    zMark.transform.localPosition = Vector3.forward * Data.LimZ * Data.ZScale;
                    TextMeshPro zMarkText = zMark.GetComponent<TextMeshPro>();
                    zMarkText.text = Data.LimZ.ToString("F0");
                    zMarkText.color = Data.MarkColor ?? Color.white;
                }

                // Mirror ticks at the negative limits when negatives are in use.
                if (usingNegative)
                {
                    GameObject xMarkNegative = Instantiate(markPrefab, transform);
                    SpawnedObjects.Add(xMarkNegative);
                    yMarks.Add((int) -Data.LimY, xMarkNegative);
                    xMarkNegative.transform.localPosition = Vector3.up * -Data.LimY * Data.YScale;
                    TextMeshPro xMarkNegativeText = xMarkNegative.GetComponent<TextMeshPro>();
                    xMarkNegativeText.text = (-Data.LimY).ToString("F0");
                    xMarkNegativeText.color = Data.MarkColor ?? Color.white;

                    GameObject yMarkNegative = Instantiate(markPrefab, transform);
                    SpawnedObjects.Add(yMarkNegative);
                    xMarks.Add((int) -Data.LimX, yMarkNegative);
                    yMarkNegative.transform.localPosition = Vector3.right * -Data.LimX * Data.XScale;
                    TextMeshPro yMarkNegativeText = yMarkNegative.GetComponent<TextMeshPro>();
                    if (this is BarPlot && !(Data.LimZ > 0))
                    {
                        yMarkNegativeText.text = "";
                        yMarkNegativeText.enabled = false;
                    }
                    else
                    {
                        yMarkNegativeText.text = (-Data.LimX).ToString("F0");
                        yMarkNegativeText.color = Data.MarkColor ?? Color.white;
                    }

                    if (Data.LimZ > 0f)
                    {
                        GameObject zMarkNegative = Instantiate(markPrefab, transform);
                        SpawnedObjects.Add(zMarkNegative);
                        zMarks.Add((int) -Data.LimZ, zMarkNegative);
                        zMarkNegative.transform.localPosition = Vector3.forward * -Data.LimZ * Data.ZScale;
                        TextMeshPro zMarkNegativeText = zMarkNegative.GetComponent<TextMeshPro>();
                        zMarkNegativeText.text = (-Data.LimZ).ToString("F0");
                        zMarkNegativeText.color = Data.MarkColor ?? Color.white;
                    }
                }
                
            }
            else
            {  // Removing marks
                // Shrinking removes the ticks stored under the current limits before lowering the
                // limits, so a tick must exist under each of those keys, on both sides when
                // usingNegative.
                Destroy(xMarks[(int)Data.LimX]);
                xMarks.Remove((int)Data.LimX);
                Destroy(yMarks[(int)Data.LimY]);
                yMarks.Remove((int)Data.LimY);
                if (Data.LimZ > 0)
                {
                    Destroy(zMarks[(int)Data.LimZ]);
                    zMarks.Remove((int)Data.LimZ);
                }

                if (usingNegative)
                {
                    Destroy(xMarks[(int)-Data.LimX]);
                    xMarks.Remove((int)-Data.LimX);
                    Destroy(yMarks[(int)-Data.LimY]);
                    yMarks.Remove((int)-Data.LimY);
                    if (Data.LimZ > 0)
                    {
                        Destroy(zMarks[(int)-Data.LimZ]);
                        zMarks.Remove((int)-Data.LimZ);
                    }
                }
                Data.LimX--;
                Data.LimY--;
                if (Data.LimZ > 0)
                {
                    Data.LimZ--;
                }
            }
            
            //update editMenu position
            var currEditMenuPos = editMenu.transform.localPosition;
            // The edit menu, title and axis labels move one unit with each step.
            var newEditMenuPos = new Vector3(currEditMenuPos.x + (expand? 1 : -1), currEditMenuPos.y, currEditMenuPos.z);
            editMenu.transform.localPosition = newEditMenuPos;
            //update title position
            var currPos = title.transform.localPosition;
            var newPos = new Vector3(currPos.x, currPos.y + (expand ? 1f : -1f), currPos.z);
            title.transform.localPosition = newPos;
            //update xUnits position
            if (xUnits != null)
            {
                var currxUnitsPos = xUnits.transform.localPosition;
                var newxUnitsPos = new Vector3(currxUnitsPos.x + (expand? 1f : -1f), currxUnitsPos.y, currxUnitsPos.z);
                xUnits.transform.localPosition = newxUnitsPos;
            }
            //update yUnits position
            if (yUnits != null)
            {
                var curryUnitsPos = yUnits.transform.localPosition;
                var newyUnitsPos = new Vector3(curryUnitsPos.x, curryUnitsPos.y + (expand? 1f : -1f), curryUnitsPos.z);
                yUnits.transform.localPosition = newyUnitsPos;
            }
            //update zUnits position
            if (Data.LimZ > 0 && zUnits != null)
            {
                var currzUnitsPos = zUnits.transform.localPosition;
                var newzUnitsPos = new Vector3(currzUnitsPos.x, currzUnitsPos.y, currzUnitsPos.z + (expand? 1f : -1f));
                zUnits.transform.localPosition = newzUnitsPos;
            }

            //update point handles
            foreach (var g in pointHandles)
            {
                var constraint = g.GetComponent<LocalPositionConstraint>();
                // Handle limits are rebuilt from the new limits, with the lower corner chosen here
                // by Data.HasNegative. Handles left outside the new bounds snap back through their
                // own coroutine, which runs on this component.
                constraint.SetLimits(Data.HasNegative ? new Vector3(-Data.LimX, -Data.LimY, -Data.LimZ) : Vector3.zero, new Vector3(Data.LimX + 5, Data.LimY, Data.LimZ));
                if (!isInPlotBounds(g.transform.localPosition))
                {
                    PointHandle pointHandle = g.GetComponent<PointHandle>();
                    StartCoroutine(pointHandle.SnapToGraphCoroutine());
                }
            }
            
            // Bar plots then rearrange their bars for the new limits.
            if (this is BarPlot bp)
            {
                bp.ArrangeBars();
            }
        }

        /// <summary>
        /// Compares absolute values, so negative coordinates are tested against the positive
        /// limits; with LimZ at 0, only z = 0 passes.
        /// </summary>
        private bool isInPlotBounds(Vector3 position)
        {
            return Math.Abs(position.x) <= Data.LimX && Math.Abs(position.y) <= Data.LimY && Math.Abs(position.z) <= Data.LimZ;
        }
        
        

        /// <summary>
        /// Coroutine that swaps in a new cube's data. The plot is reset here and on the other
        /// clients, then the coroutine waits out the pull-apart timer that Reset started, because
        /// OnDataCubeEnter ignores cubes while that timer runs. Ownership is requested before
        /// handing over, and OnDataCubeEnter still builds only on the master.
        /// </summary>
        public IEnumerator ChangePlotData(Collider collider)
        {
            DestroyPlot();
            photonView.SendTelegram("Destroy", RpcTarget.Others);
            
            if (timer.TimerIsRunning)
            {
                yield return new WaitForSeconds(timer.TimeRemaining);
            }

            if (!photonView.IsMine)
            {
                photonView.RequestOwnership();
            }
            
            OnDataCubeEnter(collider);
        }
        
        public void ToggleEditable()
        {
            MakeEditable(!isEditable);
        }

        /// <summary>
        /// Stores the flag and raises the matching callback; either callback may have no listeners.
        /// </summary>
        public void MakeEditable(bool _isEditable)
        {
            isEditable = _isEditable;

            if (isEditable)
            {
                onMakeEditable?.Invoke();
            }
            else
            {
                onMakeUneditable?.Invoke();
            }
        }
    }
}
