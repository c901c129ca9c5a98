/*
 * Walks a transform hierarchy depth-first and gives each transform not listed in ignoreThese an
 * ActiveRagdollBone. Each bone is built, recorded in bones and configured from
 * defaultBoneProperties. Start then turns off collisions between every pair of recorded bones.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ActiveRagdollCreator : MonoBehaviour
{
    public ActiveRagdollBone.BoneProperties defaultBoneProperties;
    public List<ActiveRagdollBone> bones = new List<ActiveRagdollBone>();

    public List<Transform> ignoreThese = new List<Transform>();

    [HideInInspector]
    public bool ragdollIsInitialized = false;

    public void CreateRagdoll()
    {
      CreateRagdoll(transform);

      ragdollIsInitialized = true;
    }

    public void DestroyRagdoll()
    {

        foreach (ActiveRagdollBone bone in bones)
        {
          bone.Destroy();
        }

        bones.Clear();

        ragdollIsInitialized = false;

  }

    /// <summary>
    /// An ignored transform gets no new bone, but its children are still visited, and they get no
    /// joint unless it already has an ActiveRagdollBone.
    /// </summary>
    public void CreateRagdoll(Transform currentBone){
    if(ignoreThese.Contains(currentBone) == false){

    if(!currentBone.TryGetComponent(out ActiveRagdollBone bone)){
    bone = currentBone.gameObject.AddComponent<ActiveRagdollBone>();
    }

    bone.Create(this);
        
    bones.Add(bone);
    // Comes after Create, which sets the creator and components that ApplyProperties reads.
    bone.ApplyProperties();
  }

  foreach(Transform children in currentBone){
    CreateRagdoll(children);
  }
}

    public void ApplyPropertiesToBones()
    {
        foreach (ActiveRagdollBone bone in bones)
        {
          bone.ApplyProperties();
        }
  }

  private void Start()
  {
    // Each pair is visited twice, once in each order, and a bone is never paired with itself.
    foreach (ActiveRagdollBone bone in bones)
    {
      foreach(ActiveRagdollBone bone2 in bones)
      {
        if (bone != bone2)
        {
          Physics.IgnoreCollision(bone.GetCollider, bone2.GetCollider, true);
        }
      }
    }
  }
}
