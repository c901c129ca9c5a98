using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace AIPlayer
{

    /// <summary>
    /// Singleton lesson panel with two carousels, images (index 0) and videos (index 1). Each
    /// carousel is an anchor that slides along local x so that one lesson object at a time sits in
    /// view.
    /// </summary>
    public class LessonTabletManager : MonoBehaviour
    {

        public static LessonTabletManager Instance { get; private set; }

        /// <summary>
        /// lessonLists, anchorList and indexList are filled in the same order in Awake, so one
        /// carousel index picks the matching list, anchor and index wrapper from all three.
        /// </summary>
        List<List<GameObject>> lessonLists = new List<List<GameObject>>();

        public GameObject startButton;
        [SerializeField]
        GameObject imageLessonObjectPrefab;
        List<GameObject> imageLessonObjects = new List<GameObject>();
        List<GameObject> videoLessonObjects = new List<GameObject>();
        List<GameObject> activeList;
        List<Transform> anchorList = new List<Transform>();
        Transform activeAnchor;
        List<IntWrapper> indexList = new List<IntWrapper>();

        public IntWrapper currentImgIndex = new IntWrapper(0);
        public IntWrapper currentVideoIndex = new IntWrapper(0);
        IntWrapper activeIndex;
        LessonVideo activeVideo;

        public Transform imageObjectAnchor;
        public Transform videoObjectAnchor;
        public Transform questionObjectAnchor;
        public Transform pauseEventParent;

        public Transform objectAnchor;

        [SerializeField]
        GameObject cycleButtonsParent;

        /// <summary>
        /// Horizontal spacing between lesson objects on a carousel. Item 2 sits at 6260 and is
        /// centred by moving the anchor to -6260.
        /// </summary>
        float lessonOffset = 3130f;
        float carouselSpeed = 20f;
        /// <summary>
        /// The lerp only approaches its target, so movement stops once it is within this many
        /// units. The anchor can settle up to 20 units short of the target.
        /// </summary>
        float carouselStopDist = 20f;

        bool cycleButtonsEnabled;
        bool carIsMoving;

        bool _isMinimized;

        float currentCarouselPosition;
        float targetCarouselPosition;

        bool captionsEnabled = true;
        [SerializeField]
        List<GameObject> captionObjects;

        [SerializeField]
        Animator minimizeAnimator;
        float objectScale = 0.25f;

        public Animator lessonRigAnim;

        /// <summary>
        /// A duplicate destroys only this component, yet DontDestroyOnLoad and the list setup below
        /// still run for it.
        /// </summary>
        void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(this);
            }
            else
            {
                Instance = this;
            }
            DontDestroyOnLoad(this);

            // The order of these adds fixes the image carousel at index 0 and the video carousel
            // at index 1. SwitchActiveCarousel relies on that order.
            anchorList.Add(imageObjectAnchor);
            anchorList.Add(videoObjectAnchor);
            lessonLists.Add(imageLessonObjects);
            lessonLists.Add(videoLessonObjects);
            indexList.Add(currentImgIndex);
            indexList.Add(currentVideoIndex);

            lessonRigAnim = GetComponent<Animator>();

            // LessonManager.Instance has to exist before this Awake runs, otherwise this line
            // throws.
            LessonManager.Instance.OnNodeSwitched.AddListener(OnNodeSwitched);
        }

        void Start()
        {
            minimizeAnimator.SetBool("minimize", true);
        }
        void Update()
        {

            if (carIsMoving)
            {
                // Frame-rate dependent easing. Each frame closes carouselSpeed * deltaTime of the
                // remaining gap, and the whole gap once that product reaches 1. Y and z come from
                // this panel's own transform, not from the anchor.
                activeAnchor.transform.localPosition = Vector3.Lerp(activeAnchor.transform.localPosition, new Vector3(targetCarouselPosition, transform.localPosition.y, transform.localPosition.z), carouselSpeed * Time.deltaTime);
                if (Mathf.Abs(activeAnchor.transform.localPosition.x - targetCarouselPosition) < carouselStopDist)
                {
                    carIsMoving = false;
                }
            }

        }

        /// <summary>
        /// This creates a lesson object that anchors to the carousel position.
        /// 
        /// We use the node index as the lesson object index in the carousel. If the node has 0 media, we do not call this function.
        /// </summary>
        /// <param name="nodeIndex"></param>
        /// <param name="file"></param>
        public void CreateNewImageObject(int nodeIndex, string file)
        {
            // The object is placed under the image anchor and then shifted by its slot, so
            // position always follows the order of creation, not nodeIndex.
            GameObject newImageObject = Instantiate(imageLessonObjectPrefab, imageObjectAnchor);
            LessonImage lessonImage = newImageObject.GetComponent<LessonImage>();
            lessonImage.SetImageId(file);

            // The current index is the length of the lists, as long as we pass in a new lesson node each time, 
            currentImgIndex.Value = imageLessonObjects.Count;
            imageLessonObjects.Add(newImageObject);


            // offset the lesson object in the carousel
            Vector3 pos = new Vector3(newImageObject.transform.localPosition.x + (lessonOffset * (imageLessonObjects.Count - 1)), newImageObject.transform.localPosition.y, newImageObject.transform.localPosition.z);
            newImageObject.transform.localPosition = pos;
            // OnNodeSwitched reads the node index back from this "Image_" name, and
            // FindAndActivateLessonByFilename matches on it, so the format must stay the same.
            newImageObject.name = $"Image_{nodeIndex}";
            // Shown number is 1-based. Slot 0 displays "1.".
            lessonImage.numberTextObj.text = $"{currentImgIndex.Value + 1}.";
            newImageObject.SetActive(false);
        }


        /// <summary>
        /// Takes an object that already exists and reparents it. Resetting its local transform
        /// first keeps prefab offsets out of the carousel spacing.
        /// </summary>
        public void CreateNewVideoObject(GameObject newVideoObject, int nodeIndex)
        {
            videoLessonObjects.Add(newVideoObject);
            newVideoObject.transform.parent = videoObjectAnchor.transform;
            newVideoObject.transform.localPosition = Vector3.zero;
            newVideoObject.transform.localRotation = Quaternion.identity;
            newVideoObject.transform.localScale = Vector3.one;

            Vector3 pos = new Vector3(newVideoObject.transform.localPosition.x + (lessonOffset * (videoLessonObjects.Count - 1)), newVideoObject.transform.localPosition.y, newVideoObject.transform.localPosition.z);
            newVideoObject.transform.localPosition = pos;
            newVideoObject.name = $"Video_{nodeIndex}";

        }
        public void SetIsMinimized(bool isMinimized)
        {
            minimizeAnimator.SetBool("minimize", isMinimized);
            _isMinimized = isMinimized;
        }

        /// <summary>
        /// Slot offset. Index 3 gives 9390, and the caller negates it to slide the anchor left.
        /// </summary>
        float GetCarouselPosition(int index)
        {
            return index * lessonOffset;
        }

        /// <summary>
        /// currentIndex and anchor are not used. The anchor that moves is the one
        /// SwitchActiveCarousel selects from the list's position in lessonLists, so the list passed
        /// in must be one of the two stored lists.
        /// </summary>
        public void SetCarouselPosition(int index, IntWrapper currentIndex, Transform anchor, ref List<GameObject> lessonObjectList)
        {


            activeList = lessonObjectList;

            // Toggle active carousel and active list here
            int activeCarousel = lessonLists.IndexOf(lessonObjectList);
            SwitchActiveCarousel(activeCarousel);

            #region Video specific logic
            // If we are working with video lesson, minimize window
            bool isVideo = activeList == videoLessonObjects ? true : false;
            #endregion

            // Set position we want to move to
            currentCarouselPosition = anchor.transform.localPosition.x;
            // Negated so the chosen slot ends up at the anchor's origin.
            targetCarouselPosition = GetCarouselPosition(index) * -1f;
            carIsMoving = true;

            // Disable all items in the carousel
            DisableAllLessonObjects(activeList);

            // Activate the lesson object
            Debug.Log("LessonTabletManager: Activating lesson object - " + activeList[index].name);
            // Throws if index is outside the active list.
            activeList[index].gameObject.SetActive(true);

            // Setup video cylce buttons
            if (isVideo)
            {
                // Disable cycle buttons for now until we need scrolling
                cycleButtonsParent.SetActive(false);

                activeVideo = activeList[index].GetComponent<LessonVideo>();

                // Blanks the shared render texture so the previous video's last frame does not
                // flash before playback starts.
                ClearVideoRenderTexture(activeVideo.video.targetTexture);

                // While minimized, playback waits until the open animation completes. The listener
                // is added and never removed here, so each such call adds another StartVideo
                // callback.
                if (_isMinimized)
                {
                    minimizeAnimator.gameObject.GetComponent<EventsOnAnimationComplete>().eventsOnAnimComplete.AddListener(StartVideo);
                }
                else
                {
                    StartVideo();
                }

                SetIsMinimized(false);
            }

            // If we are working with image lesson and didn't already have image in list, enable cycle buttons
            if (!isVideo && !cycleButtonsEnabled)
            {
                cycleButtonsParent.SetActive(true);
            }

        }

        void StartVideo()
        {

            activeVideo.StartVideo();
        }

        /// <summary>
        /// GL.Clear works on whatever RenderTexture.active is. Restoring null afterwards sends
        /// later drawing back to the screen.
        /// </summary>
        void ClearVideoRenderTexture(RenderTexture tex)
        {
            RenderTexture.active = tex;
            GL.Clear(true, true, Color.black);
            RenderTexture.active = null;
        }

        /// <summary>
        /// Matches by exact object name, such as "Image_4" or "Video_2", not by a media file name.
        /// Images are searched first. A name that matches nothing is ignored.
        /// </summary>
        public void FindAndActivateLessonByFilename(string objectName)
        {
            Debug.Log($"LessonTabletManager: Finding lesson object by filename - {objectName}");

            // Search on the image list
            for (int i = 0; i < imageLessonObjects.Count; i++)
            {
                if (imageLessonObjects[i].name == objectName)
                {
                    Debug.Log($"LessonTabletManager: Found lesson object by filename - {imageLessonObjects[i].name}");
                    SetCarouselPosition(i, currentImgIndex, imageObjectAnchor, ref imageLessonObjects);
                    currentImgIndex.Value = i;

                    // Update max img index
                    if (i > currentImgIndex.GetMaxIndex())
                    {
                        currentImgIndex.SetMaxIndex(i);
                    }

                    return;

                }
            }

            // Search on the video list
            for (int i = 0; i < videoLessonObjects.Count; i++)
            {
                if (videoLessonObjects[i].name == objectName)
                {
                    Debug.Log($"LessonTabletManager: Found lesson object by filename - {videoLessonObjects[i].name}");
                    SetCarouselPosition(i, currentVideoIndex, videoObjectAnchor, ref videoLessonObjects);

                    // Update max video index
                    if (i > currentVideoIndex.GetMaxIndex())
                    {
                        currentVideoIndex.SetMaxIndex(i);
                    }

                    return;

                }
            }

            // Else object was not found.

        }

        /// <summary>
        /// Wraps around inside [0, max index] of the active carousel. activeIndex is null until a
        /// carousel has been activated at least once.
        /// </summary>
        public void CycleFoward(bool cycleForward)
        {
            // Cycle current lesson view
            if (cycleForward)
            {
                // Iterate up our indext
                activeIndex.Value++;

                // If we are above max indext, set to 0
                if (activeIndex.Value > activeIndex.GetMaxIndex())
                {
                    // The wrapped value can still be past the end of the list when max index is
                    // -1, as it is after a reset. Going back from 0 then stays at 0.
                    activeIndex.Value = 0;
                }

                // Set the Carousel to that index
                SetCarouselPosition(activeIndex.Value, activeIndex, activeAnchor, ref activeList);
            }
            //Cycle backwards
            if (!cycleForward)
            {
                // Iterate down or index
                activeIndex.Value--;

                // If we are at -1, set to max index
                if (activeIndex.Value < 0)
                {
                    activeIndex.Value = Mathf.Max(activeIndex.GetMaxIndex(), 0);
                }

                // Set the Carousel to that index
                SetCarouselPosition(activeIndex.Value, activeIndex, activeAnchor, ref activeList);
            }
        }

        public void DisableCycling()
        {
            cycleButtonsParent.SetActive(false);
        }
        public void EnableCycling()
        {
            cycleButtonsParent.SetActive(true);
        }
        /// <summary>
        /// Only one carousel anchor is active at a time. Cycle buttons are enabled only for the
        /// image carousel.
        /// </summary>
        public void SwitchActiveCarousel(int index)
        {
            foreach (Transform item in anchorList)
            {
                item.gameObject.SetActive(false);
            }

            // Activate Anchor
            anchorList[index].gameObject.SetActive(true);

            if (index == 0)
            {
                EnableCycling();
            }
            else
            {
                DisableCycling();
            }



            // Sets carousels
            activeAnchor = anchorList[index];
            activeList = lessonLists[index];
            activeIndex = indexList[index];
        }
        public void SwitchCaptions()
        {
            captionsEnabled = !captionsEnabled;
            foreach (GameObject item in captionObjects)
            {
                item.SetActive(captionsEnabled);
            }
        }

        void DisableAllLessonObjects(List<GameObject> lessonList)
        {
            if (lessonList.Count > 0)
            {
                foreach (GameObject item in lessonList)
                {
                    item.SetActive(false);
                }
            }
        }
        public void DisableAllLessonObjects()
        {
            DisableAllLessonObjects(imageLessonObjects);
            DisableAllLessonObjects(videoLessonObjects);
        }
        public void ResetLessonsUI()
        {
            // Disable All lessons
            DisableAllLessonObjects(imageLessonObjects);
            DisableAllLessonObjects(videoLessonObjects);

            // Reset our index
            currentImgIndex.Value = 0;
            // -1 means no lesson has been reached. Forward cycling then always wraps to 0.
            currentImgIndex.SetMaxIndex(-1);
            currentVideoIndex.Value = 0;
            currentVideoIndex.SetMaxIndex(-1);

            // Disable scroll
            cycleButtonsParent.SetActive(false);

            // Minimize window
            SetIsMinimized(true);
            if (imageObjectAnchor != null)
            {
                imageObjectAnchor.localPosition = Vector3.zero;
            }
            if (videoObjectAnchor != null)
            {
                videoObjectAnchor.localPosition = Vector3.zero;
            }

            carIsMoving = false;

            // Cleared so no earlier video or list carries over. CycleFoward still reads
            // activeList, so a carousel has to be activated again before cycling.
            activeList = null;
            activeVideo = null;

        }

        /// <summary>
        /// Limits image cycling to images whose node index is at or below the current node. The
        /// list is in creation order, so the last match is the highest slot. With no match, max
        /// becomes -1.
        /// </summary>
        private void OnNodeSwitched(int nodeIndex)
        {
            // Find the highest image object that has an index below or equal to nodeIndex
            int bestIndex = -1;

            for (int i = 0; i < imageLessonObjects.Count; i++)
            {
                string objName = imageLessonObjects[i].name;
                // Objects whose names do not parse as "Image_<int>" are skipped.
                if (objName.StartsWith("Image_") && int.TryParse(objName.Substring("Image_".Length), out int objIndex))
                {
                    if (objIndex <= nodeIndex)
                        bestIndex = i;
                }
            }

            currentImgIndex.SetMaxIndex(bestIndex);
        }
    }
}
