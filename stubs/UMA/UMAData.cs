// Stands in for UMA's UMAData (namespace UMA): the built character's root, recipe and renderers, raised with the avatar's events.
using UnityEngine;
using UnityEngine.Events;

namespace UMA
{
    public class UMAData : MonoBehaviour
    {
        [System.Serializable]
        public class UMARecipe { }

        public UMARecipe umaRecipe = new UMARecipe();
        public GameObject umaRoot;

        // The skinned renderers of the built character.
        public SkinnedMeshRenderer[] GetRenderers()
        {
            return (umaRoot ? umaRoot : gameObject).GetComponentsInChildren<SkinnedMeshRenderer>(true);
        }

        public SkinnedMeshRenderer GetRenderer(int index)
        {
            SkinnedMeshRenderer[] renderers = GetRenderers();
            return index >= 0 && index < renderers.Length ? renderers[index] : null;
        }

        // Marks the character for a rebuild: the avatar beside it builds again on the next frame.
        public void Dirty(bool dnaDirty, bool textureDirty, bool meshDirty)
        {
            var avatar = GetComponent<CharacterSystem.DynamicCharacterAvatar>();
            if (avatar != null) avatar.ForceUpdate(dnaDirty, textureDirty, meshDirty);
        }
    }

    [System.Serializable]
    public class UMADataEvent : UnityEvent<UMAData> { }
}
