/// <summary>
/// Text case choices: None is 0, Upper is 1 and Lower is 2.
/// </summary>
public enum VXRLTranslationCase
{
    None,
    Upper,
    Lower
}
