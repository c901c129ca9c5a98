// Stands in for UMA's recipe assets (UMATextRecipe in UMA, UMAWardrobeRecipe in UMA.CharacterSystem): named recipes.
using UnityEngine;

namespace UMA
{
    public class UMATextRecipe : ScriptableObject { }
}

namespace UMA.CharacterSystem
{
    public class UMAWardrobeRecipe : UMATextRecipe { }
}
