/*
 * Flat record of one node's fields, from type and timing to a question, its answer index and its
 * answer list; in a default struct the answers list is null.
 */
using System.Collections.Generic;

public struct NodeObject
{
    public string type;
    public int dialogue;
    public int offset;
    public float duration;
    public string file;
    public string position;
    public string format;
    public string question;
    public int answer;
    public List<string> answers;
    public string title;
    public string body;
    public string objectScript;
    public string objectKey;

}
