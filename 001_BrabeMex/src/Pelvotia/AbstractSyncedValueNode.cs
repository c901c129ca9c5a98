/*
 * Holds one value of type T in an output socket, which can be edited through an input field and is
 * exposed as a reference so other nodes can read and write it. SetRefValue accepts either a T or
 * anything Conversions can turn into a T, and updates both the socket and the field text.
 * SetNodeValue ignores changes from a non-owner while the bubble is locked. The value and the
 * field text are streamed together.
 */
using CreatorSpace;
using TMPro;
using UnityEngine;
using BrabeMex.Utils;

namespace Pelvotia
{
    public abstract class AbstractSyncedValueNode<T> : AbstractNode, IReferenceable
    {
        public NewVXRLInputField inputField;
        public AbstractValueOutputSocket<T> value;
        public ReferenceOutputSocket reference;
        public CspaceEnableOnGrab enableOnGrab;

        protected override void Start()
        {
            base.Start();
            // Publishes this node as the reference socket's value, so wired nodes can call back
            // into it.
            reference.SetSocketValue(this);
            SetDesktopInputCanvasPriority();
        }

        private void SetDesktopInputCanvasPriority()
        {
            // Only on desktop without VR is the input canvas raised to sorting order 1, so it
            // draws above canvases with a lower order.
            if (!UniversalPlatformDetector.IsDesktopNonVR()) return;

            Canvas canvas;
            if (inputField)
                canvas = inputField.GetComponentInParent<Canvas>(true);
            else
                canvas = GetComponentInChildren<Canvas>(true);

            if (canvas)
                canvas.sortingOrder = 1;
        }

        public void SetNodeValue(T newValue)
        {
            // An owner, or any client while the bubble is unlocked, may write the value.
            if (!Peer.IsOwner() && Peer.GetBubble().IsLocked) return;
            value.SetSocketValue(newValue);
        }

        protected virtual void SetLocalText(string toSet)
        {
            if (inputField) inputField.SetTextWithoutNotify(toSet);
        }

        public void ResetTimer()
        {
            enableOnGrab.ResetTimer();
            Peer.GetBubble().MakeMeOwner();
        }
    
        // IReferenceable
        public System.Type GetReferenceType()
        {
            return typeof(T);
        }

        public void SetRefValue(object newValue)
        {
            if (newValue is T value)
            {
                SetNodeValue(value);
                SetLocalText(value.ToString());
            }
            else if (Conversions.CanConvert(newValue.GetType(), typeof(T)))
            {
                T converted = (T)Conversions.Convert(newValue, typeof(T));
                SetNodeValue(converted);
                SetLocalText(converted.ToString());
            }
        }

        public object GetRefValue()
        {
            return value.GetSocketValue();
        }

        // Node stream
        public override object[] StreamWrite()
        {
            // The field text is sent along with the value, so peers show the same text without
            // formatting it again.
            string translation = inputField ? inputField.InputFieldText : string.Empty;
            return new object[] {value.GetSocketValue(), translation};
        }

        public override void StreamRead(object[] data)
        {
            // Both entries are required, so shorter data is ignored; data[0] is cast directly and
            // must hold a T.
            if (data == null || data.Length < 2) return;
            value.SetSocketValue((T)data[0]);
            SetLocalText((string)data[1]);
        }
    }
}
