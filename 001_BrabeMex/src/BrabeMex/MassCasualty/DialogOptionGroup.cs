using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using BrabeMex.GlobalVariables;

namespace BrabeMex.MassCasualty
{
	[Serializable]
	public class DialogOptionGroup 
	{
		public string label;
		[HideInInspector] public DialogPage dialogPage;
		public List<DialogOption> victimDialogs = new List<DialogOption>();//alternative option for select Npc if is this DialogOptionGroup
		public Dictionary<string, DialogOption> victimDialogMap;
	}
}
