/*
 * Base constructor that builds the local player's rig for the tests that derive from it. It makes
 * audio and settings first, then a signed-out account, the AutoHand player with two follow-driven
 * hands, the LocalPlayerManager, the UMA character and the avatar controller. Components whose
 * fields must be set before they wake are added to inactive objects and switched on afterwards.
 * Derived tests reach the left hand through avatar.autoHandPlayer.handLeft, and reach the other
 * parts through the protected fields.
 */
using Autohand;
using BrabeMex.Startup;
using UMA.CharacterSystem;
using UnityEngine;

namespace Program.Tests.DInteraction
{
    // The local player's rig as the scene holds it: the settings and the (signed-out) account, the body and hands, the local player manager,
    // and the avatar (its UMA character, customizer and controller, with the height calibration parts).
    public abstract class LocalRig : EngineRun
    {
        /// <summary>
        /// head, left and right become the avatar's head camera and controllers, and plane is the
        /// floor plane under the calibration object.
        /// </summary>
        protected Transform head, left, right, plane;
        protected GameObject calibration;
        protected LocalAvatarController avatar;
        protected AvatarCustomizeController customizer;
        protected Hand rightHand;
        protected VXRAccount account;

        protected LocalRig()
        {
            var audio = new GameObject("Audio").AddComponent<VXRLAudioManager>();
            audio.audioMixer = new UnityEngine.Audio.AudioMixer();
            // Every mixer group field shares one AudioMixerGroup instance.
            audio.masterGroup = audio.musicGroup = audio.aiGroup = audio.mediaTabletGroup = audio.playerGroup = audio.otherGroup = new UnityEngine.Audio.AudioMixerGroup();
            new GameObject("Settings").AddComponent<VXRSettingsManager>();
            var accountGo = new GameObject("Account");
            // Built inactive so the account's KVStore is set before it wakes.
            accountGo.SetActive(false);
            account = accountGo.AddComponent<VXRAccount>().With("KVStore", accountGo.AddComponent<NexusKVStore>());
            accountGo.SetActive(true);

            var player = new GameObject("Player").AddComponent<AutoHandPlayer>();
            player.handLeft = new GameObject("Left hand").AddComponent<Hand>();
            // The right hand is also kept in a field, because derived tests use it directly.
            player.handRight = rightHand = new GameObject("Right hand").AddComponent<Hand>();
            player.handLeft.follow = new GameObject("Left follow").transform;
            rightHand.follow = new GameObject("Right follow").transform;
            var managerGo = new GameObject("Local player");
            // The manager wakes only after its watch, teleport and hand fields are filled in.
            managerGo.SetActive(false);
            var inactive = new GameObject("Teleport source");
            // The teleport source lives on an object that is left inactive, so the manager holds
            // it without it running.
            inactive.SetActive(false);
            var manager = managerGo.AddComponent<LocalPlayerManager>()
                .With("watchParent", new GameObject("Watch parent").transform)
                .With("watchSelectionIndicator", new GameObject("Watch indicator").transform)
                .With("teleportSource", inactive.AddComponent<VXRLTeleportSource>());
            manager.aHPlayer = player;
            manager.LeftHand = new VXRLHand(player.handLeft);
            manager.RightHand = new VXRLHand(rightHand);
            managerGo.SetActive(true);

            var uma = new GameObject("UMA").AddComponent<DynamicCharacterAvatar>();
            // The character loads the default recipe before the speech and blink components are
            // added.
            uma.LoadFromRecipeString(AvatarConstants.defaultRecipeJSON);
            uma.gameObject.AddComponent<BlendShapeSpeak>();
            uma.gameObject.AddComponent<EyeBlink_v2>();
            head = new GameObject("Head camera").transform;
            left = new GameObject("Left controller").transform;
            right = new GameObject("Right controller").transform;
            calibration = new GameObject("Calibration");
            // The calibration object stays inactive and holds both the floor plane and the
            // calibration canvas.
            calibration.SetActive(false);
            plane = new GameObject("Floor plane").transform;
            plane.SetParent(calibration.transform, false);
            var canvas = new GameObject("Calibration canvas");
            canvas.transform.SetParent(calibration.transform, false);

            var rig = new GameObject("Avatar");
            // The avatar object is built inactive so that the controller and the customizer can be
            // wired to each other first.
            rig.SetActive(false);
            customizer = rig.AddComponent<AvatarCustomizeController>();
            avatar = rig.AddComponent<LocalAvatarController>()
                .With("playerCtrlBase", player.gameObject)
                .With("calibrationParent", calibration).With("calibrationPlane", plane.gameObject)
                .With("headCamera", head.gameObject).With("calibrationCanvas", canvas)
                .With("watchCanvas", new GameObject("Watch").transform).With("watchCanvasParent", rig.transform);
            avatar.autoHandPlayer = player;
            avatar.localPlayerManager = manager;
            avatar.UMARoot = uma.gameObject;
            // The same UMA character is given to both the avatar and the customizer, and each of
            // them keeps a reference to the other.
            avatar.umaAvatar = customizer.umaAvatar = uma;
            avatar.avatarCustomizeController = customizer;
            customizer.avatarController = avatar;
            avatar.leftController = left;
            avatar.rightController = right;
            // Switching the object on wakes the customizer and the avatar with all their
            // references in place.
            rig.SetActive(true);
        }
    }
}
