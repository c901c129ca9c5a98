/*
 * Holds a task's runtime data: an id, a title and a set of Field objects keyed by Field.Attribute,
 * stored as the parallel lists m_keys and m_fields. All field lookups go through the indexer,
 * which the typed GetField overloads wrap. The translation methods build keys from the
 * localization id and fall back to the stored English text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class that holds information about the task at runtime. Literally just a class to hold various data
/// </summary>
/// 
[CreateAssetMenu(fileName = "New Task Data", menuName = "ScriptableObjects/Task Data", order = 100)]
public class TaskData : ScriptableObject
{
    [SerializeField]
    private int index;
    public int Index { get => this.index; set => this.index = value; }

   public string ID
    {
        get => this.m_id;
        set => this.m_id = value;
    }

    public string Title
    {
        get => this.m_title;
        set => this.m_title = value;
    }

    public string LocalizationId => this.m_localizationId;

    public Field.Attribute Attributes
    {
        get => this.m_key;
        set => this.m_key = value;
    }

    public List<Field.Attribute> Keys
    {
        get => this.m_keys;
        set => this.m_keys = value;
    }

    public List<Field> Values
    {
        get => this.m_fields;
        set => this.m_fields = value;
    }

    public Field this[Field.Attribute key]
    {
        get
        {
            // m_key is a presence mask: an attribute whose bit is not set returns null without
            // searching m_keys, even if the list contains it.
            if (!this.m_key.HasFlag(key))
            {
                return null;
            }
            // The position of the key in m_keys selects the field at the same position in
            // m_fields. For example, the third key with only two fields stored gives null.
            int index = this.m_keys.IndexOf(key);
            if (index < 0 || index >= this.m_fields.Count)
            {
                return null;
            }
            return this.m_fields[index];
        }
    }

    public T GetField<T>(Field.Attribute attribute) where T : Field
    {
        return this[attribute] as T;
    }

    public bool GetField<T>(Field.Attribute attribute, out T field) where T : Field
    {
        // field is also null when the field exists but is not a T, so false covers both a missing
        // field and a field of the wrong type.
        field = this[attribute] as T;
        return field != null;
    }

    public string GetTitleTranslationKey()
    {
        return BuildKey("title");
    }

    public VXRLTranslation GetTitleTranslation()
    {
        return BuildTranslation(this.GetTitleTranslationKey(), this.m_title);
    }

    public string GetTranslationKey(Field.Attribute attribute)
    {
        switch (attribute)
        {
            case Field.Attribute.Description:
                return BuildKey("description");
            case Field.Attribute.Explanation:
                return BuildKey("explanation");
            // Only Description and Explanation have keys. Any other attribute gets an empty key,
            // which BuildTranslation turns into plain text.
            default:
                return string.Empty;
        }
    }

    public VXRLTranslation GetTranslation(Field.Attribute attribute)
    {
        DialogueField field = this.GetField<DialogueField>(attribute);
        if (field == null)
        {
            return null;
        }
        // A dialogue field with no value gives empty English text, so BuildTranslation returns
        // plain empty text.
        return BuildTranslation(this.GetTranslationKey(attribute), field.value?.text ?? string.Empty);
    }

    public string GetAnswerTranslationKey(Answer answer)
    {
        if (answer == null || string.IsNullOrEmpty(answer.LocalizationId))
        {
            return string.Empty;
        }
        // Example: localization id "abc" and answer id "2" give the key "task_abc_answer_2".
        return BuildKey($"answer_{answer.LocalizationId}");
    }

    public VXRLTranslation GetAnswerTranslation(Answer answer)
    {
        if (answer == null)
        {
            return null;
        }
        return BuildTranslation(this.GetAnswerTranslationKey(answer), answer.text);
    }

    private string BuildKey(string suffix)
    {
        // Without a localization id every key is empty, so every translation from this object
        // falls back to plain text.
        if (string.IsNullOrEmpty(this.m_localizationId) || string.IsNullOrEmpty(suffix))
        {
            return string.Empty;
        }
        return $"task_{this.m_localizationId}_{suffix}";
    }

    private static VXRLTranslation BuildTranslation(string key, string english)
    {
        if (english == null)
        {
            english = string.Empty;
        }
        // A key is used only when there is non-blank fallback text. Blank or whitespace text is
        // returned as plain text even if a key exists.
        if (string.IsNullOrEmpty(key) || string.IsNullOrWhiteSpace(english))
        {
            return VXRLTranslation.AsPlainText(english);
        }
        return new VXRLTranslation(key).WithFallbackText(english);
    }

    /// <summary>
    /// SerializeReference keeps Field subclasses such as DialogueField when serialized. This list
    /// must stay aligned, index for index, with m_keys.
    /// </summary>
    [SerializeReference]
    private List<Field> m_fields = new List<Field>();

    [SerializeField]
    private List<Field.Attribute> m_keys = new List<Field.Attribute>();

    [SerializeField]
    private string m_id = "";

    [SerializeField]
    private string m_title = "";

    [SerializeField, HideInInspector]
    private string m_localizationId = "";

    [SerializeField]
    private Field.Attribute m_key;
}
