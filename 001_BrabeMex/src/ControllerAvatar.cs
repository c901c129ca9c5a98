/*
 * Drives a controller's hand model: a serialized plain object that, once Init links it to a
 * ControllerInfo, runs two per-frame coroutines on the controller to blend the point and thumbs-up
 * animator layers, and sends grip and trigger values to animator floats. One key holder at a time
 * can claim a pose override, and GrabPose falls back to the serialized default when none is
 * claimed. While selecting, the point and thumb layers are zeroed unless the active pose allows
 * them. Init also builds the ControllerConstraint and captures the material's base color used for
 * the controller's grip tint.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Animations;

[System.Serializable]
public class ControllerAvatar
{
    [SerializeField]
    private Transform _transform;
    public Transform transform => _transform;

    public const string ANIM_LAYER_NAME_POINT = "Point Layer";
    public const string ANIM_LAYER_NAME_THUMB = "Thumb Layer";
    public const string ANIM_PARAM_NAME_FLEX = "Flex";
    public const string ANIM_PARAM_NAME_POSE = "Pose";
    public const float THRESH_COLLISION_FLEX = 0.9f;
    public const float INPUT_RATE_CHANGE = 20.0f;

    // ANIMATOR
    [SerializeField]
    private Animator m_animator;
    /// <summary>
    /// Stay at -1 until StartAnimator resolves them in Init.
    /// </summary>
    private int m_animLayerIndexThumb = -1;
    private int m_animLayerIndexPoint = -1;
    private int m_animParamIndexFlex = -1;
    private int m_animParamIndexPose = -1;

    [SerializeField]
    private AvatarPose m_defaultGrabPose;
    private AvatarPose GrabPose {
        get {
            if (customAvatarPose != null)
            {
                return customAvatarPose;
            }
            return m_defaultGrabPose;
        }
    }

    [SerializeField, ReadOnly]
    private AvatarPose customAvatarPose;

    /// <summary>
    /// Owner of the current pose override; null means no one holds it.
    /// </summary>
    private Object key;

    private bool m_isPointing;
    private bool m_isGivingThumbsUp;
    private float m_pointBlend;
    private float m_thumbsUpBlend;
    private ControllerInfo cInfo;
    private bool IsSelecting {
        get {
            return cInfo.Selecting;
        }
    }
    private bool initialized;

    /// <summary>
    /// The class is not a MonoBehaviour, so component lookups go through the serialized _transform.
    /// </summary>
    private T GetComponent<T>() {
        return transform.GetComponent<T>();
    }

    public ControllerConstraint constraint { get; private set; }

    /// <summary>
    /// Succeeds only while no key is held; a call with a null key sets the pose but leaves the slot
    /// unclaimed.
    /// </summary>
    public bool SetAvatarPose(AvatarPose pose, Object key) {
        if (this.key != null) {
            return false;
        }

        customAvatarPose = pose;
        this.key = key;
        return true;
    }

    public bool SafeResetAvatarPose(Object key) {
        if (key != this.key) {
            return false;
        }

        // With both keys null, this returns true and leaves customAvatarPose unchanged.
        if (key == null) {
            return true;
        }

        customAvatarPose = null;
        this.key = null;
        return true;
    }

    public bool Init(Transform oTransform, ControllerInfo cInfo)
    {
        // Runs once; later calls return false, so listeners and coroutines are never added twice.
        if (initialized) return false;

        var pConstraint = GetComponent<ParentConstraint>();
        constraint = new ControllerConstraint(pConstraint, oTransform, cInfo.DeviceType);
        mat = renderer.material;
        colorO = mat.GetColor("_BaseColor");
        this.cInfo = cInfo;
        // The coroutines are hosted by the Controller through cInfo, since this class cannot start
        // them itself.
        cInfo.StartCouroutine(PointChange());
        cInfo.StartCouroutine(ThumbChange());
        cInfo.Grip.TriggerValueChanged.AddListener(Flex);
        cInfo.Trigger.TriggerValueChanged.AddListener(Pinch);
        StartAnimator();
        initialized = true;
        return true;
    }

    private void StartAnimator() {
        m_animLayerIndexPoint = m_animator.GetLayerIndex(ANIM_LAYER_NAME_POINT);
        m_animLayerIndexThumb = m_animator.GetLayerIndex(ANIM_LAYER_NAME_THUMB);
        m_animParamIndexFlex = Animator.StringToHash(ANIM_PARAM_NAME_FLEX);
        m_animParamIndexPose = Animator.StringToHash(ANIM_PARAM_NAME_POSE);
    }

    System.Collections.IEnumerator PointChange()
    {
        // Waits one frame before the first update.
        yield return null;
        while (true) {
            m_isPointing = (cInfo.Trigger.State == Control.Status.Standby);
            m_pointBlend = InputValueRateChange(cInfo.IsPointing, m_pointBlend);
            // While selecting, the layer weight drops to 0 unless the current grab pose allows
            // pointing.
            float weight = (!IsSelecting || GrabPose.AllowPointing) ? m_pointBlend : 0.0f;
            m_animator.SetLayerWeight(m_animLayerIndexPoint, weight);
            yield return null;
        }
    }

    System.Collections.IEnumerator ThumbChange()
    {
        yield return null;
        while (true) {
            m_thumbsUpBlend = InputValueRateChange(cInfo.IsThumbsUp, m_thumbsUpBlend);
            float weight = (!IsSelecting || GrabPose.AllowThumbsUp) ? m_thumbsUpBlend : 0.0f;
            m_animator.SetLayerWeight(m_animLayerIndexThumb, weight);
            yield return null;
        }
    }

    /// <summary>
    /// Moves the value toward 1 or 0 at 20 per second and clamps it; at a deltaTime of 0.02 each
    /// frame moves 0.4, so from 0 it reads 0.4, 0.8, then 1.
    /// </summary>
    private float InputValueRateChange(bool isDown, float value)
    {
        const float rateDelta = INPUT_RATE_CHANGE;
        float delta = Time.deltaTime * rateDelta;
        float sign = isDown ? 1.0f : -1.0f;
        return Mathf.Clamp01(value + delta * sign);
    }

    public void Flex(float value)
    {
        m_animator.SetFloat(m_animParamIndexFlex, value);
    }

    /// <summary>
    /// Applies the current blend at once, using the same selecting rule as the coroutine.
    /// </summary>
    public void Point(InteractorInfo info) {
        float weight = (!IsSelecting || GrabPose.AllowPointing) ? m_pointBlend : 0.0f;
        m_animator.SetLayerWeight(m_animLayerIndexPoint, weight);
    }

    public void ThumbsUp(InteractorInfo info) {
        float weight = (!IsSelecting || GrabPose.AllowThumbsUp) ? m_thumbsUpBlend : 0.0f;
        m_animator.SetLayerWeight(m_animLayerIndexThumb, weight);
    }
    public void Pinch(float value)
    {
        float pinch = value;
        m_animator.SetFloat("Pinch", pinch);
    }

    public Renderer renderer;
    public Material mat;
    public Color colorO;
    /// <summary>
    /// The grip tint's color at full grip, while colorO is the one at rest.
    /// </summary>
    public Color colorS;
}
