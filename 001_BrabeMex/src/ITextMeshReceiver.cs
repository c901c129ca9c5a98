/*
 * Receives a TextMeshProUGUI together with an integer number.
 */
using TMPro;

public interface ITextMeshReceiver
{
    void RegisterTextMesh(TextMeshProUGUI textMesh, int num);
}
