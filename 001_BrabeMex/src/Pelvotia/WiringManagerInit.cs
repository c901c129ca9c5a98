/*
 * Registers WiringManager telegrams on every Awake and, hooked only once per run through the
 * static flag, after each scene load.
 */
using CreatorSpace;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace Pelvotia
{
	public class WiringManagerInit : MonoBehaviour
	{
		private static bool _init;

		private void Awake()
		{
			if (!_init)
			{
				SceneManager.sceneLoaded += (_, _) => WiringManager.RegisterTelegrams();
				_init = true;
			}

			WiringManager.RegisterTelegrams();
		}
	}
}
