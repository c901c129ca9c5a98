// Stands in for UnityEngine.InputSystem.Key: the keys the parts name.
namespace UnityEngine.InputSystem
{
    public enum Key { None, A, D, S, W, Backspace, LeftShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftArrow, RightArrow, UpArrow, DownArrow, F1 }
}
