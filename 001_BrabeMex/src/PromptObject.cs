/// <summary>
/// Prompt fields for subject, course and grade level, all stored as strings.
/// </summary>
public struct PromptObject {
    public string subject;
    public string course;
    public string grade_level;
}
