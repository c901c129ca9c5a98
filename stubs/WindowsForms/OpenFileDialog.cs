// Stand-in for System.Windows.Forms' OpenFileDialog and DialogResult (the desktop file picker): no desktop here, so the dialog is cancelled.
namespace System.Windows.Forms
{
    public enum DialogResult
    {
        None,
        OK,
        Cancel
    }

    public class OpenFileDialog
    {
        public string InitialDirectory { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public bool RestoreDirectory { get; set; }
        public string FileName { get; set; } = "";

        public DialogResult ShowDialog() => DialogResult.Cancel;
    }
}
