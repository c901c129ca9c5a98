/*
 * Serializable container for one lecture lesson: identifiers, title, avatar, prompt, environment
 * name, and lists of dialogue and node objects.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LectureLessonData
{
    public string id;
    public string creator;
    public string title;
    public AvatarObject avatar;
    public PromptObject prompt;
    public string environment;
    public List<DialogueObject> dialogue;
    public List<NodeObject> nodes;

}
