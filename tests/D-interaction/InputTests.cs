/*
 * Drives two input components with hand-made events: an on-screen thumbstick fed pointer events,
 * and VR keyboard keys that react when a collider tagged KeyboardSelector enters their trigger.
 * The stick turns the pointer's offset from its background centre into axis values of length at
 * most one, moves its handle by that offset and resets on release. Keys act on whatever the
 * EventSystem has selected, so each test selects a field first. Delete is expected to ignore a
 * repeat touch until frames have passed, and next follows the field's navigation to the object
 * below.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: the on-screen stick of the desktop and touch rig (ThumbstickController): a drag gives axis values
    // no longer than one, and letting go centres the stick.
    public class InputTests : EngineRun
    {
        [Fact]
        public void DraggingTheStickGivesItsAxesUpToFullTiltAndLettingGoCentresIt()
        {
            var stick = new GameObject("Stick", typeof(RectTransform));
            var background = stick.GetComponent<RectTransform>();
            background.sizeDelta = new Vector2(200f, 200f);
            background.position = new Vector3(100f, 100f, 0f);
            var handleGo = new GameObject("Handle", typeof(RectTransform));
            handleGo.transform.SetParent(stick.transform, false);
            var handle = handleGo.GetComponent<RectTransform>();
            var controller = stick.AddComponent<ThumbstickController>();
            EngineLoop.Run(1);
            // Builds a pointer event at a screen position. No EventSystem is needed because the
            // controller's handlers are called directly.
            PointerEventData At(float x, float y) => new PointerEventData(null) { position = new Vector2(x, y) };

            // The background is 200 by 200, centred at (100, 100), so a press at (150, 100) is 50
            // right of centre, half of the background's half-width. Horizontal therefore reads 0.5
            // and the handle moves 50.
            controller.OnPointerDown(At(150f, 100f));
            EngineLoop.Run(1);
            Assert.Equal(0.5f, controller.Horizontal(), 4);
            Assert.Equal(0f, controller.Vertical(), 4);
            Assert.Equal(new Vector2(50f, 0f), handle.anchoredPosition);
            Assert.True(controller.Touched);

            // The drag is (300, 400) from centre, which is 500 long; scaled down to length one it
            // reads (0.6, 0.8).
            controller.OnDrag(At(400f, 500f));
            Assert.Equal(0.6f, controller.Horizontal(), 4);
            Assert.Equal(0.8f, controller.Vertical(), 4);

            // Releasing resets both axes, the handle position and the touched flag.
            controller.OnPointerUp(At(400f, 500f));
            EngineLoop.Run(1);
            Assert.Equal(0f, controller.Horizontal());
            Assert.Equal(Vector2.zero, handle.anchoredPosition);
            Assert.False(controller.Touched);
        }

        // Job: typing on the VR keyboard (InputKeyPress): a key touched by the keyboard selector types into the
        // selected field, delete takes off the last letter and shows the text on the field's description, clear empties it.
        [Fact]
        public void KeysTouchedByTheSelectorTypeDeleteAndClearTheSelectedField()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var clicks = new GameObject("KeyAudioManager").AddComponent<KeyAudioManager>();
            clicks.KeyClicks = new List<AudioClip> { AudioClip.Create("click", 441, 1, 44100, false) };
            new GameObject("shift key").AddComponent<ShiftManager>();
            var description = new GameObject("field description");
            description.AddComponent<Text>();
            description.AddComponent<VXRUIText>();
            var field = new GameObject("Email").AddComponent<InputField>();
            field.text = "me@vxr";
            // Touches are simulated by sending this tagged collider to each key's OnTriggerEnter.
            var selector = new GameObject("Selector") { tag = "KeyboardSelector" }.AddComponent<SphereCollider>();

            InputKeyPress Key(string input)
            {
                var key = new GameObject("Key " + input);
                key.AddComponent<AudioSource>();
                // Each key is built with an AudioSource and an Animator on a child object, next to
                // the InputKeyPress whose PrimaryInput names what the key types or does.
                new GameObject("Cap").AddComponent<Animator>().transform.SetParent(key.transform, false);
                var press = key.AddComponent<InputKeyPress>();
                press.PrimaryInput = input;
                return press;
            }
            var letter = Key("a");
            var dotCom = Key(".com");
            var delete = Key("delete");
            var clear = Key("clear");
            EngineLoop.Run(1);
            // Keys write into the EventSystem's selected object, so the field is selected before
            // any touch.
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            void Touch(InputKeyPress key) => key.gameObject.SendMessage("OnTriggerEnter", selector);

            Touch(letter);
            Touch(dotCom);
            Assert.Equal("me@vxr.com", field.text);
            Touch(delete);
            Assert.Equal("me@vxr.co", field.text);
            // Besides editing the field, delete writes the remaining text, prefixed with "Text: ",
            // into the description's Text.
            Assert.Equal("Text: me@vxr.co", description.GetComponent<Text>().text);
            // A second delete straight after the first leaves the text alone; after 15 frames the
            // next delete works again.
            Touch(delete);
            Assert.Equal("me@vxr.co", field.text);
            EngineLoop.Run(15);
            Touch(delete);
            Assert.Equal("me@vxr.c", field.text);
            // Clear empties the field in one touch.
            Touch(clear);
            Assert.Equal("", field.text);
        }
    

        // The keyboard's scene: click sounds, the shift key, the field description and the selector that touches keys.
        static (Collider selector, System.Func<string, InputKeyPress> key) Keyboard()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var clicks = new GameObject("KeyAudioManager").AddComponent<KeyAudioManager>();
            clicks.KeyClicks = new List<AudioClip> { AudioClip.Create("click", 441, 1, 44100, false) };
            new GameObject("shift key").AddComponent<ShiftManager>();
            var description = new GameObject("field description");
            description.AddComponent<Text>();
            description.AddComponent<VXRUIText>();
            var selector = new GameObject("Selector") { tag = "KeyboardSelector" }.AddComponent<SphereCollider>();
            // The returned function builds a key for a given input, as the first keyboard test
            // does inline, and the scene leaves fields to each test.
            return (selector, input =>
            {
                var key = new GameObject("Key " + input);
                key.AddComponent<AudioSource>();
                new GameObject("Cap").AddComponent<Animator>().transform.SetParent(key.transform, false);
                var press = key.AddComponent<InputKeyPress>();
                press.PrimaryInput = input;
                return press;
            });
        }

        // Delete takes the last letter off the field pointed at, though the keys last mirrored another field.
        [Fact]
        public void DeleteTakesTheLastLetterOffTheFieldPointedAtNotOffAnotherFieldsText()
        {
            var (selector, Key) = Keyboard();
            var email = new GameObject("Email").AddComponent<InputField>();
            email.text = "me@vxr";
            var password = new GameObject("Password").AddComponent<InputField>();
            password.text = "secret";
            var letter = Key("a");
            var delete = Key("delete");
            EngineLoop.Run(1);

            EventSystem.current.SetSelectedGameObject(email.gameObject);
            letter.gameObject.SendMessage("OnTriggerEnter", selector);
            // Selection moves to the password field before delete, so delete must act on the
            // password and not on the email selected before it.
            EventSystem.current.SetSelectedGameObject(password.gameObject);
            delete.gameObject.SendMessage("OnTriggerEnter", selector);
            Assert.Equal("secre", password.text);
            Assert.Equal("me@vxr", email.text);
        }

        // Next moves to the field's neighbour below, also when that is a button, and the key still answers afterwards.
        [Fact]
        public void NextMovesToAButtonBelowAndTheKeyKeepsWorking()
        {
            var (selector, Key) = Keyboard();
            var password = new GameObject("Password").AddComponent<InputField>();
            var login = new GameObject("Log in").AddComponent<Button>();
            // Explicit navigation makes the login button the field's neighbour below, which next
            // is expected to select.
            password.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = login };
            var next = Key("next");
            EngineLoop.Run(1);

            EventSystem.current.SetSelectedGameObject(password.gameObject);
            next.gameObject.SendMessage("OnTriggerEnter", selector);
            Assert.Same(login.gameObject, EventSystem.current.currentSelectedGameObject);
            // After 15 frames, next is pressed again from the password field, which checks that
            // the key still answers after it has moved selection to a button.
            EngineLoop.Run(15);
            EventSystem.current.SetSelectedGameObject(password.gameObject);
            next.gameObject.SendMessage("OnTriggerEnter", selector);
            Assert.Same(login.gameObject, EventSystem.current.currentSelectedGameObject);
        }
    }
}
