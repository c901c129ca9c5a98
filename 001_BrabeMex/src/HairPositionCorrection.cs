/*
 * Corrects where a hair transform sits on a character avatar by looking up a stored local position
 * and scale for each hairstyle and race pair. Awake fills the table with built-in entries. The two
 * UMA callback methods derive the hairstyle key from a wardrobe item or recipe name and start
 * SetTransform. SetTransform waits for the end of the frame, then applies the matching entry or
 * logs a warning. Editor buttons capture the hair's current position and scale into the table, and
 * save or reload the whole table as JSON at fileName.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UMA;
using UMA.CharacterSystem;
using NaughtyAttributes;


public class HairPositionCorrection : MonoBehaviour
{
    /// <summary>
    /// These fields are used only by the editor buttons: AddToJSON stores the hair's current pose
    /// under newHairstyle and newRaceName, then writes the table to fileName.
    /// </summary>
    [BoxGroup("Add Offsets")]
    [SerializeField]
    private string newRaceName;

    [BoxGroup("Add Offsets")]
    [SerializeField]
    private string newHairstyle;

    [BoxGroup("Add Offsets")]
    [SerializeField]
    private Transform hair;

    [BoxGroup("Add Offsets")]
    [SerializeField]
    private Vector3 positionOffset;

    [BoxGroup("Add Offsets")]
    [SerializeField]
    private Vector3 scaleOffset;

    [BoxGroup("Add Offsets")]
    [SerializeField]
    private string fileName;

    [BoxGroup("UMA")]
    [SerializeField]
    private DynamicCharacterAvatar umaAvatar;

    /// <summary>
    /// Last race seen by SetTransformOnRaceChange; the hair-equipped path does not update it.
    /// </summary>
    private string raceName;

    /// <summary>
    /// Flat serializable record for JSON, needed because JsonUtility writes the public fields of
    /// serializable classes but does not write dictionaries.
    /// </summary>
    [System.Serializable]
    public class CharacterOffset
    {
        public string hairstyle;
        public string race;
        public Vector3 positionOffset;
        public Vector3 scaleOffset;
    }

    /// <summary>
    /// Works by value because CharacterDetails overrides Equals and GetHashCode, so a freshly built
    /// key finds an entry added earlier.
    /// </summary>
    private Dictionary<CharacterDetails, TransformOffsets> offsets = new Dictionary<CharacterDetails, TransformOffsets>();

    /// <summary>
    /// Uses the indexer, so adding a hairstyle and race pair that already exists replaces its
    /// values rather than throwing.
    /// </summary>
    public void AddOffsets(string hairstyle, string race, Vector3 positionOffset, Vector3 scaleOffset)
    {
        var key = new CharacterDetails(hairstyle, race);
        var value = new TransformOffsets(positionOffset, scaleOffset);

        offsets[key] = value;
    }

    /// <summary>
    /// The local newRaceName hides the serialized field of the same name; only raceName is stored.
    /// The hair item name is cut at its first underscore, so ShortHair_X looks up ShortHair.
    /// BaldHair returns before any lookup.
    /// </summary>
    public void SetTransformOnRaceChange(UMAData data)
    {
        var newRaceName = umaAvatar.activeRace.name;
        raceName = newRaceName;

        var hairstyleString = umaAvatar.GetWardrobeItemName("Hair");
        if (hairstyleString == "BaldHair")
        {
            return;
        }

        hairstyleString = hairstyleString.Split('_')[0];

        StartCoroutine(SetTransform(hairstyleString, newRaceName, hair));
    }

    public void SetTransformOnHairEquipped(UMAData data, UMAWardrobeRecipe wardrobeRecipe)
    {
        var recipeName = wardrobeRecipe.name;
        // Handles only recipes whose name contains Hair, matched case-sensitively. The race comes
        // from the avatar's active race at the time of the call, and the local raceName leaves the
        // field unchanged.
        if (!recipeName.Contains("Hair") || recipeName == "BaldHair")
        {
            return;
        }

        var hairstyleString = recipeName.Split('_')[0];
        var raceName = umaAvatar.activeRace.name;

        StartCoroutine(SetTransform(hairstyleString, raceName, hair));
    }

    /// <summary>
    /// The transform parameter hides the component's own transform, so the hair field passed by the
    /// callers is the one moved. Waiting for the end of the frame delays the write until after that
    /// frame's updates and rendering.
    /// </summary>
    public IEnumerator SetTransform(string hairstyle, string race, Transform transform)
    {
        yield return new WaitForEndOfFrame();

        var key = new CharacterDetails(hairstyle, race);

        if (offsets.TryGetValue(key, out TransformOffsets value))
        {
            // The stored values replace localPosition and localScale outright rather than being
            // added to them. With no matching entry, the transform keeps what it had.
            transform.localPosition = value.PositionOffset; 
            transform.localScale = value.ScaleOffset;
        }
        else
        {
            Debug.LogWarning("No offsets found for Hairstyle: " + hairstyle + ", Race: " + race);
        }
    }

    /// <summary>
    /// Fills the table with 35 built-in entries, five hairstyles for each of seven races;
    /// LoadOffsetsFromJson later clears and replaces all of them.
    /// </summary>
    public void Awake()
    {
        AddOffsets("LongPonytailHair", "AspenHalfBodyFemale", new Vector3(-0.037f, -0.008f, 0), new Vector3(1, 1, 1));
        AddOffsets("LongPonytailHair", "DaniHalfBodyFemale", new Vector3(-0.0367f, -0.0108f, 0), new Vector3(1, 1, 1));
        AddOffsets("LongPonytailHair", "PeytonHalfBodyFemale", new Vector3(-0.038f, -0.005f, 0), new Vector3(1, 1, 1));
        AddOffsets("LongPonytailHair", "ShashiHalfBodyFemale", new Vector3(-0.038f, -0.005f, 0), new Vector3(1, 1, 1));
        AddOffsets("LongPonytailHair", "KevinHalfBodyMale", new Vector3(-0.0342f, -0.0016f, 0), new Vector3(1.1f, 1.1f, 1.1f));
        AddOffsets("LongPonytailHair", "KathanHalfBodyMale", new Vector3(-0.039f, -0.0131f, 0.0f),new Vector3(1.1f, 1.05f, 1.1f));
        AddOffsets("LongPonytailHair", "DieterHalfBodyMale", new Vector3(-0.039f, -0.0131f, 0.0f), new Vector3(1.1f, 1.05f, 1.1f));

        AddOffsets("MessyPonytailHair", "AspenHalfBodyFemale", new Vector3(-0.05f, 0.012f, 0f), new Vector3(1, 1, 1));
        AddOffsets("MessyPonytailHair", "DaniHalfBodyFemale", new Vector3(-0.038f, -0.007f, 0f), new Vector3(1, 1, 1));
        AddOffsets("MessyPonytailHair", "PeytonHalfBodyFemale", new Vector3(-0.043f, 0.013f, 0f), new Vector3(1, 1, 1));
        AddOffsets("MessyPonytailHair", "ShashiHalfBodyFemale", new Vector3(-0.0389f, 0.0067f, 0f), new Vector3(1, 1, 1));
        AddOffsets("MessyPonytailHair", "KevinHalfBodyMale", new Vector3(-0.038f, 0.0173f, 0f), new Vector3(1.1f, 1.1f, 1.1f));
        AddOffsets("MessyPonytailHair", "KathanHalfBodyMale", new Vector3(-0.0542f, 0.0131f, 0f), new Vector3(1.1f, 1.05f, 1.1f));
        AddOffsets("MessyPonytailHair", "DieterHalfBodyMale", new Vector3(-0.0598f, 0.0162f, 0f), new Vector3(1.1f, 1.05f, 1.1f));

        AddOffsets("AfroShortHair", "AspenHalfBodyFemale", new Vector3(-0.0443f, -0.0084f, 0), new Vector3(0.88f, 0.95f, 1.05f));
        AddOffsets("AfroShortHair", "DaniHalfBodyFemale", new Vector3(-0.049f, -0.00102f, 0), new Vector3(0.89f, 1f, 0.968f));
        AddOffsets("AfroShortHair", "PeytonHalfBodyFemale", new Vector3(-0.058f, -0.0006f, -0.0008f), new Vector3(0.91f, 0.89f, 0.96f));
        AddOffsets("AfroShortHair", "ShashiHalfBodyFemale", new Vector3(-0.05f, -0.003f, 0), new Vector3(0.885f, 1, 0.97f));
        AddOffsets("AfroShortHair", "KevinHalfBodyMale", new Vector3(-0.055f, -0.001f, 0), new Vector3(1.00f, 1, 1));
        AddOffsets("AfroShortHair", "KathanHalfBodyMale", new Vector3(-0.0638f, 0.0049f, -0.0006f), new Vector3(0.94f, 1f, 1.14f));
        AddOffsets("AfroShortHair", "DieterHalfBodyMale", new Vector3(-0.067f, 0.003f, -0.001f), new Vector3(0.99f, 1f, 1.06f));

        AddOffsets("AfroLargeHair", "AspenHalfBodyFemale", new Vector3(-0.045f, 0, 0.0f), new Vector3(1, 1, 1));
        AddOffsets("AfroLargeHair", "DaniHalfBodyFemale", new Vector3(-0.045f, 0, 0.0f), new Vector3(1, 1, 1));
        AddOffsets("AfroLargeHair", "PeytonHalfBodyFemale", new Vector3(-0.045f, 0, 0.0f), new Vector3(1, 1, 1));
        AddOffsets("AfroLargeHair", "ShashiHalfBodyFemale", new Vector3(-0.045f, 0, 0.0f), new Vector3(1, 1, 1));
        AddOffsets("AfroLargeHair", "KevinHalfBodyMale", new Vector3(-0.046f, 0, 0.0f), new Vector3(1.3f, 1f, 1));
        AddOffsets("AfroLargeHair", "KathanHalfBodyMale", new Vector3(-0.06f, 0, 0.0f), new Vector3(1.12f, 1, 1f));
        AddOffsets("AfroLargeHair", "DieterHalfBodyMale", new Vector3(-0.05f, 0, 0.0f), new Vector3(1f, 1, 1));

        AddOffsets("ShortHair", "AspenHalfBodyFemale", new Vector3(-0.045f, 0.0f, 0.0f), new Vector3(1, 0.95f, 0.9f));
        AddOffsets("ShortHair", "DaniHalfBodyFemale", new Vector3(-0.045f, 0.0f, 0.0f), new Vector3(1, 0.95f, 0.9f));
        AddOffsets("ShortHair", "PeytonHalfBodyFemale", new Vector3(-0.045f, 0, 0.0f), new Vector3(1, 0.95f, 0.9f));
        AddOffsets("ShortHair", "ShashiHalfBodyFemale", new Vector3(-0.045f, 0, 0.0f), new Vector3(1, 0.95f, 0.9f));
        AddOffsets("ShortHair", "KevinHalfBodyMale", new Vector3(-0.046f, 0, 0.0f), new Vector3(1.0f, 1, 1));
        AddOffsets("ShortHair", "KathanHalfBodyMale", new Vector3(-0.0605f, 0, 0.0f), new Vector3(1, 1, 1));
        AddOffsets("ShortHair", "DieterHalfBodyMale", new Vector3(-0.05f, 0, 0.0f), new Vector3(1.1f, 1, 1));
    }

    /// <summary>
    /// The list is wrapped because JsonUtility does not serialize a bare list at top level. The
    /// file is pretty-printed and overwritten, and entry order follows dictionary enumeration.
    /// </summary>
    public void SaveOffsetsToJson(string path)
    {
        List<CharacterOffset> characterOffsets = new List<CharacterOffset>();
        foreach (var kvp in offsets)
        {
            characterOffsets.Add(new CharacterOffset
            {
                hairstyle = kvp.Key.Hairstyle,
                race = kvp.Key.Race,
                positionOffset = kvp.Value.PositionOffset,
                scaleOffset = kvp.Value.ScaleOffset
            });
        }

        string json = JsonUtility.ToJson(new Wrapper<List<CharacterOffset>>(characterOffsets), true);
        File.WriteAllText(path, json);
    }

    public void LoadOffsetsFromJson(string path)
    {
        // A missing file only logs a warning and leaves the current table unchanged.
        if (!File.Exists(path))
        {
            Debug.LogWarning("No JSON file found at " + path);
            return;
        }

        string json = File.ReadAllText(path);
        // Reads the wrapper object that SaveOffsetsToJson writes.
        CharacterOffset[] characterOffsets = JsonHelper.FromJson<CharacterOffset>(json);

        // Clearing first makes the file the complete table, dropping any built-in entries it does
        // not list. When a pair appears more than once in the file, the last one wins.
        offsets.Clear();

        foreach (var characterOffset in characterOffsets)
        {
            AddOffsets(characterOffset.hairstyle, characterOffset.race, characterOffset.positionOffset, characterOffset.scaleOffset);
        }
    }


    /// <summary>
    /// Records the hair's current local position and scale, so the hair should be positioned by
    /// hand first. The save that follows writes every entry, built-in and loaded, not only the new
    /// one.
    /// </summary>
    [Button("Add to JSON")]
    public void AddToJSON()
    {
        if (hair == null)
        {
            Debug.LogWarning("Transform is null");
            return;
        }

        AddOffsets(newHairstyle, newRaceName, hair.localPosition, hair.localScale);
        SaveOffsetsToJson(fileName);
    }

    [Button("Load from JSON")]
    public void LoadFromJSON()
    {
        LoadOffsetsFromJson(fileName);
    }

    [Button("Save to JSON")]
    public void SaveToJSON()
    {
        SaveOffsetsToJson(fileName);
    }

    /// <summary>
    /// Hairstyle and race key with case-sensitive value equality. The hash XORs the two strings'
    /// hashes, so (A, B) and (B, A) share a hash but still compare unequal.
    /// </summary>
    private class CharacterDetails
    {
        public string Hairstyle { get; private set; }
        public string Race { get; private set; }

        public CharacterDetails(string hairstyle, string race)
        {
            Hairstyle = hairstyle;
            Race = race;
        }

        public override bool Equals(object obj)
        {
            var key = obj as CharacterDetails;
            return key != null && Hairstyle == key.Hairstyle && Race == key.Race;
        }

        public override int GetHashCode()
        {
            return Hairstyle.GetHashCode() ^ Race.GetHashCode();
        }
    }

    /// <summary>
    /// Immutable pair of stored local position and local scale, copied out of the dictionary by
    /// TryGetValue.
    /// </summary>
    private struct TransformOffsets
    {
        public Vector3 PositionOffset {  get; private set; }
        public Vector3 ScaleOffset { get; private set; }

        public TransformOffsets(Vector3 positionOffset, Vector3 scaleOffset)
        {
            PositionOffset = positionOffset;
            ScaleOffset = scaleOffset;
        }

    }
}
