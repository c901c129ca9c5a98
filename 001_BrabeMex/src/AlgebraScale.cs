/*
 * Drives a two-armed balance: each frame it reads the two arms' summed values, turns them into a
 * beam tilt, and fires one callback when which side is heavier changes. It keeps the balance label
 * and the arms' chains matched to the scale's current size. It also logs the arms' equation text
 * whenever it changes. Reset destroys the objects on both arms on the master client and clears the
 * arms locally. Photon sync sends both arm values and the target scale, and unit changes convert
 * both arm values through kilograms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using System.Text.RegularExpressions;
using NaughtyAttributes;
using TelegramSystem;
using Photon.Pun;

public class AlgebraScale : MonoBehaviour, IPunObservable, ILazyTelegram
{
    /// <summary>
    /// Unit in which both arms' values and the balance label are shown; SetUnit converts the stored
    /// values before replacing it.
    /// </summary>
    [SerializeField] private AlgebraScaleObject.Unit unit;
    /// <summary>
    /// Fraction of the remaining rotation the beam covers each frame as it slerps toward the target
    /// angle.
    /// </summary>
    [SerializeField, Range(0, 1)] private float slerpVal = .01f;

    [SerializeField] private Transform pivotPoint;

    // Arm Data
    [SerializeField] private AlgebraScaleArm left;
    [SerializeField] private AlgebraScaleArm right;
    /// <summary>
    /// Added to both arms in the tilt formula, so light loads tilt the beam less. Twice this value
    /// is the load at which an arm's label turns red.
    /// </summary>
    public float unscaledArmBaseWeight = 5f;
    [SerializeField] private float angleOffset = -45f;
    [SerializeField] private float maxAngle = 45f;
    [SerializeField] private TextMeshPro tmpBalance;
    [SerializeField] private GameObject balancingBeam;
    private float angleTheta;
    /// <summary>
    /// Copied from unscaledArmBaseWeight in AdjustForScale; Update reads only this copy.
    /// </summary>
    [SerializeField, DisableIf("true")] private float scaledArmBaseWeight;


    // Chain length and lerp value
    [DisableIf("true")] public float scaledHangDistanceAtRest;
    [SerializeField] public float unscaledHangDistanceAtRest = 1.25f;
    [SerializeField, Range(0, 1)] public float lerpValue = .5f;
    /// <summary>
    /// Starts at -1 so no state holds on the first Update, and one of the three callbacks fires at
    /// once.
    /// </summary>
    private int balanceState = -1; // 0 -> left, 1 -> equal, 2 -> right
    private List<LineRenderer> chains;
    [SerializeField] private AudioSource chainAudioSource;
    
    public Action onBalanced;
    public Action onLeftTakeover;
    public Action onRightTakeover;

    private PhotonView photonView;
    /// <summary>
    /// Static counter shared by every scale; each Awake takes the next value as myId, which labels
    /// this scale in the lab report.
    /// </summary>
    public static int scaleId;
    private int myId;

    private float diff;
    private float lastRot;
    /// <summary>
    /// Target uniform scale. Update eases localScale toward it, and it is sent over the network
    /// with the arm values.
    /// </summary>
    public float toScale;

    // Debug Data
    private string lastLeftText = "";
    private string lastRightText = "";
    private string currentBalanceText = "";

    public AlgebraScaleObject.Unit GetUnit => unit;

    /// <summary>
    /// Stores half of the given value. The red threshold in the arm label is twice this field, so
    /// it equals the value passed here, for example 10 gives 5 and the label turns red at 10.
    /// </summary>
    public void SetMaxWeight(float newWeight) { unscaledArmBaseWeight = newWeight / 2f; }

    private void Awake()
    {
        myId = scaleId++;
        chains = GetComponentsInChildren<LineRenderer>().ToList();
        photonView = GetComponent<PhotonView>();
        toScale = transform.localScale.x;
    }
    public void LazyRegister()
    {
        // Runs Awake first if photonView is not yet set, so the telegram registers against a real
        // view.
        if (!photonView)
            Awake();
        Telegram.Register("AlgebraMasterResetScale", photonView, MasterResetScaleRPC);
    }
    private void Update()
    {
        // Runs while localScale.x differs from toScale, closing 2.5% of the gap each frame.
        // AdjustForScale then refits the chain width and hang distance to the new size.
        if (transform.localScale.x != toScale)
        {
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * toScale, 0.025f);
            AdjustForScale();
            transform.hasChanged = false;
        }

        float left = this.left.scaleValue;
        float right = this.right.scaleValue;

        // 57.29578 converts radians to degrees. Equal sides give 45 degrees, and the -45 offset
        // makes that level. With a base of 5, left 5 and right 0: atan2(10, 5) is about 63.4,
        // minus 45 gives a tilt of about 18.4.
        angleTheta = 57.29578f * Mathf.Atan2(scaledArmBaseWeight + left, scaledArmBaseWeight + right) + angleOffset;

        if (chainAudioSource != null)
        {
            // Chain volume eases halfway toward the beam's change in z rotation since the last
            // frame, so a still beam fades to silence.
            diff = Mathf.Abs(lastRot - balancingBeam.transform.rotation.eulerAngles.z);
            chainAudioSource.volume = Mathf.Lerp(chainAudioSource.volume, diff, 0.5f);
        }
        lastRot = balancingBeam.transform.rotation.eulerAngles.z;

        // Keeps the sign and caps the size, for example -60 with a maxAngle of 45 becomes -45.
        if (Mathf.Abs(angleTheta) > maxAngle)
        {
            angleTheta = Mathf.Sign(angleTheta) * maxAngle;
        }

        balancingBeam.transform.rotation = Quaternion.Slerp(balancingBeam.transform.rotation, Quaternion.Euler
            (
                balancingBeam.transform.rotation.eulerAngles.x,
                balancingBeam.transform.rotation.eulerAngles.y,
                angleTheta
            ), slerpVal);

        // True only while the stored state still matches the comparison, so each callback fires
        // once per change of side rather than every frame.
        bool stateHolds = (balanceState == 0 && left > right)
            || (balanceState == 1 && left == right)
            || (balanceState == 2 && left < right);

        if (!stateHolds)
        {
            if (left > right)
            {
                balanceState = 0;
                onLeftTakeover?.Invoke();
            }
            else if (left == right)
            {
                balanceState = 1;
                onBalanced?.Invoke();
            }
            else
            {
                balanceState = 2;
                onRightTakeover?.Invoke();
            }
        }

        SetScaleTexts();

        // for Debugging
        var leftRepString = this.left.tmpEquation.text;
        var rightRepString = this.right.tmpEquation.text;
        // Logs only when either arm's equation text differs from the last frame's text.
        if (lastLeftText != leftRepString || lastRightText != rightRepString)
        {
            var leftClean = leftRepString;
            var rightClean = rightRepString;

            // Removes rich-text tags but keeps the value of any name attribute, so a sprite tag
            // ending in name="apple" becomes "apple" with its quotes, and size tags vanish.
            var pattern = @"<[^>]*name=([^>]+)>|<[^>]*>";
            leftClean = Regex.Replace(leftClean, pattern, "$1");
            rightClean = Regex.Replace(rightClean, pattern, "$1");

            LabReport.Instance?.AddWithTimeStamp(string.Format("Scale #{0} -> [Left Arm: {1}] - [Right Arm: {2}] = {3}",
                myId, leftClean, rightClean, currentBalanceText));
        }
        // Stored every frame so the next frame compares against this frame's text.
        lastLeftText = leftRepString;
        lastRightText = rightRepString;
    }
    private void OnEnable()
    {
        SetScaleTexts();
        left.onValueChange.AddListener(HandleArmValueChange);
        right.onValueChange.AddListener(HandleArmValueChange);
        // Needs AlgebraScalesManager.instance to exist when the scale is enabled. AdjustForScale
        // here also sets scaledArmBaseWeight before the first tilt is computed.
        AlgebraScalesManager.instance.OnSigFigChange += HandleSigFigChange;

        AdjustForScale();
    }
    private void HandleArmValueChange(float f) => SetScaleTexts();
    private void HandleSigFigChange(int val) => SetScaleTexts();
    public void AdjustForScale()
    {
        float distance = Vector3.Distance(left.transform.position, pivotPoint.position);
        // Texture tiling is 5 divided by the distance from the left arm to the pivot, so a
        // distance of 2.5 repeats the chain texture twice along its length.
        float distanceRatio = 5 / distance;
        float chainWidth = transform.localScale.x * .05f;

        foreach (var chain in chains)
        {
            chain.startWidth = chainWidth;
            chain.material.mainTextureScale = new Vector2(distanceRatio, chain.material.mainTextureScale.y);
        }

        scaledArmBaseWeight = unscaledArmBaseWeight;
        // Uses lossyScale so parent scaling also lengthens the distance the arms hang below the
        // pivot.
        scaledHangDistanceAtRest = unscaledHangDistanceAtRest * transform.lossyScale.x;

    }
    private void OnDisable()
    {
        left.onValueChange.RemoveListener(HandleArmValueChange);
        right.onValueChange.RemoveListener(HandleArmValueChange);
        AlgebraScalesManager.instance.OnSigFigChange -= HandleSigFigChange;
    }
    public void SetScaleTexts()
    {
        // The label shows the absolute gap between the arms in the current unit, for example 3 on
        // the left and 5 on the right shows 2.
        float diff = Mathf.Abs(left.scaleValue - right.scaleValue);
        currentBalanceText = diff.ToString();
        tmpBalance.text = string.Format("Balance:\n{0} <size=50%>{1}", currentBalanceText, unit.ToString());
    }

    [Button]
    public void ResetScale()
    {
        // On the master, every object on both arms is destroyed. The second argument is true when
        // the object's grab component is disabled. Other clients ask the master by telegram, and
        // the master runs this same method.
        if (PhotonNetwork.IsMasterClient)
        {
            // ToArray iterates a fixed copy of the list while objects are being destroyed.
            var leftObjects = left.GetObjectsOnScale.ToArray();
            for (int i = 0; i < leftObjects.Length; i++)
            {
                UserObjectSpawner.Instance.DestroySpawned(leftObjects[i].gameObject, !leftObjects[i].grab.enabled);
            }
            var rightObjects = right.GetObjectsOnScale.ToArray();
            for (int i = 0; i < rightObjects.Length; i++)
            {
                UserObjectSpawner.Instance.DestroySpawned(rightObjects[i].gameObject, !rightObjects[i].grab.enabled);
            }
        }
        else
            photonView.SendTelegram("AlgebraMasterResetScale", RpcTarget.MasterClient);

        // Runs whether or not this client is the master, so the local arms clear at once.
        ClearScale();
    }
    public void MasterResetScaleRPC() { ResetScale(); }
    private void ClearScale()
    {
        // Empties both arms' object lists and name maps, rebuilds their now-empty equation text,
        // hides their pooled representations, zeroes their values and raises the spawner's destroy
        // event.
        left.GetObjectsOnScale.Clear();
        right.GetObjectsOnScale.Clear();

        left.objectsMap.Clear();
        right.objectsMap.Clear();

        left.UpdateRepString();
        right.UpdateRepString();

        foreach (var representation in left.equationRepPool)
        {
            if (representation.gameObject.activeSelf)
                representation.gameObject.SetActive(false);
        }
        foreach (var representation in right.equationRepPool)
        {
            if (representation.gameObject.activeSelf)
                representation.gameObject.SetActive(false);
        }

        left.scaleValue = 0;
        right.scaleValue = 0;

        UserObjectSpawner.Instance.onDestroySpawned?.Invoke();
    }

    public void SetUnit(AlgebraScaleObject.Unit newUnit)
    {
        // Converts from the old unit before the field changes, because GetConvertedValue reads the
        // current unit as the source. For example, 2 kg becomes 2000 g.
        left.scaleValue = GetConvertedValue(unit, newUnit, left.scaleValue);
        right.scaleValue = GetConvertedValue(unit, newUnit, right.scaleValue);

        unit = newUnit;
        left.unit = unit;
        right.unit = unit;

        left.UpdateRepString();
        right.UpdateRepString();

        SetScaleTexts();
    }

    public static float GetConvertedValue(AlgebraScaleObject.Unit oldUnit, AlgebraScaleObject.Unit newUnit, float valueBeforeConversion)
    {
        // Goes through kilograms, then rounds to the manager's significantFigures. For example, 16
        // oz becomes 16 / 35.274 kg, then about 0.4536 lb.
        return RoundToSignificantDigits
        (
            ConvertFromKilos(newUnit, ConvertToKilos(oldUnit, valueBeforeConversion)),
            AlgebraScalesManager.instance.significantFigures
        );
    }

    public const float kg_to_oz = 35.274f;
    public const float kg_to_lb = 2.20462f;
    public const float kg_to_T = 0.00110231f;
    public const float kg_to_mg = 1000000f;
    public const float kg_to_g = 1000f;
    public const float kg_to_earths = 0.16835016f;
    public static float ConvertFromKilos(AlgebraScaleObject.Unit newUnit, float valueBeforeConversion)
    {
        // A unit without a case yields -1.
        return newUnit switch
        {
            AlgebraScaleObject.Unit.kg => valueBeforeConversion,
            AlgebraScaleObject.Unit.oz => kg_to_oz * valueBeforeConversion,
            AlgebraScaleObject.Unit.lb => kg_to_lb * valueBeforeConversion,
            AlgebraScaleObject.Unit.g => kg_to_g * valueBeforeConversion,
            AlgebraScaleObject.Unit.mg => kg_to_mg * valueBeforeConversion,
            AlgebraScaleObject.Unit.T => kg_to_T * valueBeforeConversion,
            AlgebraScaleObject.Unit.Earths => valueBeforeConversion * kg_to_earths,
            _ => -1,
        };
    }
    public static float ConvertToKilos(AlgebraScaleObject.Unit oldUnit, float valueBeforeConversion)
    {
        return oldUnit switch
        {
            AlgebraScaleObject.Unit.kg => valueBeforeConversion,
            AlgebraScaleObject.Unit.oz => valueBeforeConversion / kg_to_oz,
            AlgebraScaleObject.Unit.lb => valueBeforeConversion / kg_to_lb,
            AlgebraScaleObject.Unit.T => valueBeforeConversion / kg_to_T,
            AlgebraScaleObject.Unit.g => valueBeforeConversion / kg_to_g,
            AlgebraScaleObject.Unit.mg => valueBeforeConversion / kg_to_mg,
            AlgebraScaleObject.Unit.Earths => valueBeforeConversion / kg_to_earths,
            _ => -1,
        };
    }
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Values are read back in the order they are written: left value, right value, then target
        // scale.
        if (stream.IsWriting)
        {
            stream.SendNext(left.scaleValue);
            stream.SendNext(right.scaleValue);
            stream.SendNext(toScale);
        }
        else
        {
            left.scaleValue = (float)stream.ReceiveNext();
            right.scaleValue = (float)stream.ReceiveNext();
            toScale = (float)stream.ReceiveNext();
        }
    }
    public static float RoundToSignificantDigits(float f, int digits)
    {
        // Math.Round with digits counts places after the decimal point and rounds midpoints to
        // even, so 1.23456 with 2 gives 1.23. Zero returns early.
        if (f == 0)
            return 0;
        return (float)System.Math.Round(f, digits);
    }
}
