using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using static UnityEngine.Rendering.DebugUI;
using Debug = UnityEngine.Debug;

namespace CYSAVO.Drones
{
	/// <summary>
	/// Packs snapshots into one square static atlas of 256-pixel plots and doubles it over several
	/// frames as it fills.
	/// </summary>
	public class Photobook : MonoBehaviour
	{

		/// <summary>
		/// Plot size in pixels; the atlas width must be a whole multiple of it.
		/// </summary>
		private static int _plotResolution = 256;

		[SerializeField]
		[Tooltip("The default render texture, whos properties will be replicated in future resized copies.")]
		private RenderTexture _defaultAtlasTexture;

		[SerializeField]
		[Tooltip("The default material used for blit snapshot operations.")]
		private Material _defaultBlitMaterial;

		/// <summary>
		/// Static, so all Photobook instances share one atlas; only the first Awake sets it.
		/// </summary>
		private static RenderTexture _renderAtlas;
		private static RenderTexture _resizeTarget;

		private static Material _blitMaterial;

		public enum AtlasState
		{
			Open,
			Congested,
			Full,
		}

		public static bool CanAdd => _CanAdd();

		private static AtlasState _atlasState = AtlasState.Open;
		private static Material _sharedMaterial;

		//Amount of valid plots on the atlas.
		private static int _subtexCount = 0;

		private void Awake()
		{
			if (_renderAtlas is null)
			{
				_renderAtlas = _defaultAtlasTexture;
			}

			if (_blitMaterial is null)
			{
				_blitMaterial = _defaultBlitMaterial;
			}
		}

		public enum ResizeState
		{
			None,
			Created,
			Copying,
			CopyComplete,
		}

		private static ResizeState _resizeState = ResizeState.None;
		/// <summary>
		/// Sanitization prevents race condition in addition and resize operations. Prevents: additions during create/resize operations, bad copies
		/// </summary>
		private static bool _hasTexturedThisFrame = false;

		private void LateUpdate()
		{
			// Resize steps run in LateUpdate after the frame's additions have been made.
			CheckResizeStates();

			// Sanitization end: Reset sanitize condition
			_hasTexturedThisFrame = false;
		}

		/// <summary>
		/// AddObjectToPhotobook takes a gameobject with an expected mesh, atlas target, and an optional controlled blit material (will fallback to default blit material if none given), making mesh changes to make it display the desired values within the atlas plot.
		/// </summary>
		/// <param name="subtexObject">Target gameobject to copy atlas image to.</param>
		/// <param name="sourceRT">Source render texture to copy atlas image from.</param>
		/// <param name="configuredBlitMaterial">Optional blit material control. Used to compensate for adjusting render texture blitting.</param>
		/// <returns>Gameobject with copied render texture.</returns>
		public static GameObject AddObjectToPhotobook(GameObject subtexObject, RenderTexture sourceRT, Material configuredBlitMaterial = null)
		{
			var coordinate = AddSubtex(sourceRT, configuredBlitMaterial);

			if (coordinate.x < 0)
				return null; // Add SubTex failed, invalid coordinates somehow.

			ShiftMeshCoordinates(subtexObject, coordinate);

			return subtexObject;
		}

		/// <summary>
		/// AddSubtex taking valid source, applying blit material position to atlas.
		/// </summary>
		/// <param name="sourceRT"></param>
		/// <returns></returns>
		static Vector2Int AddSubtex(RenderTexture sourceRT, Material blitMaterialOverride = null)
		{
			// Only Full blocks adds; Congested still accepts them while a resize is pending.
			if (!CanAdd)
			{
				Debug.LogError("Attempted to add texture to full photobook. Check CanAdd property before calling AddSubtex.");
				return -Vector2Int.one;
			}
			if (sourceRT.width != _plotResolution || sourceRT.height != _plotResolution)
			{
				Debug.LogWarning("Source texture is not of the same width/height as the photobook plot size. Plot assignment will proceed by copying subtexture of valid size.");
			}
			// Get coordinates
			var coordinates = GetCoordinateByIndex(_subtexCount);
			// Plot coordinates times the plot size give the pixel origin, e.g. plot (1,2) starts
			// at (256,512).
			var resCoordinate = coordinates * _plotResolution;

			// Create desired atlas plot descriptor
			RenderTextureDescriptor rtd = _renderAtlas.descriptor;
			rtd.width = _plotResolution;
			rtd.height = _plotResolution;

			// A temporary plot-sized copy lets the blit material reshape a source of any size
			// before the exact 256 by 256 copy.
			var blitTarget = RenderTexture.GetTemporary(rtd);

			Graphics.Blit(sourceRT, blitTarget, blitMaterialOverride ?? _blitMaterial);

			Graphics.CopyTexture(blitTarget, 0, 0, 0, 0, _plotResolution, _plotResolution, _renderAtlas, 0, 0, resCoordinate.x, resCoordinate.y);
			// Once the resize copy is made, the atlas is about to be replaced by it, so the plot
			// goes into the copy as well.
			if (_resizeState == ResizeState.CopyComplete)
				Graphics.CopyTexture(blitTarget, 0, 0, 0, 0, _plotResolution, _plotResolution, _resizeTarget, 0, 0, resCoordinate.x, resCoordinate.y);

			// The count rises before CheckCapacity so the state includes this plot.
			_subtexCount++;

			CheckCapacity();

			RenderTexture.ReleaseTemporary(blitTarget);

			return coordinates;
		}

		/// <summary>
		/// Ensures atlas resizing operations are properly carried out, as they are asynchronous by default.
		/// </summary>
		private static void CheckResizeStates()
		{
			// Resize steps are skipped on frames flagged busy, unless the atlas is Full.
			if (!_hasTexturedThisFrame || _atlasState == AtlasState.Full)
			{
				// A Congested or Full atlas starts a resize, one step per frame: create, then
				// copy, then swap.
				if (_atlasState != AtlasState.Open && _resizeState == ResizeState.None)
				{
					ResizeCreate();
				}
				else if (_resizeState == ResizeState.Created)
				{
					ResizeCopy();
				}
				else if (_resizeState == ResizeState.CopyComplete)
				{
					ResizeCopyComplete();
				}
			}
		}

		/// <summary>
		/// Create double-sized resize target
		/// </summary>
		private static void ResizeCreate()
		{
			// Double size of current atlas for resize target
			int size = _renderAtlas.width * 2;

			RenderTextureDescriptor rtd = _renderAtlas.descriptor;

			rtd.width = size;
			rtd.height = size;

			_resizeTarget = new RenderTexture(rtd);
			_resizeTarget.Create();

			_resizeState = ResizeState.Created;

			// Delay atlas operations for reasonable amount of time.
			_hasTexturedThisFrame = true;
		}


		/// <summary>
		/// Execute copy operation.
		/// </summary>
		private static void ResizeCopy()
		{
			// Old content lands in the lower-left quarter, so existing plot coordinates stay
			// valid.
			Graphics.CopyTexture(
				_renderAtlas, 0, 0, 0, 0, _renderAtlas.width, _renderAtlas.height,
				_resizeTarget, 0, 0, 0, 0
			);

			_resizeState = ResizeState.CopyComplete;

			// Delay atlas operations for reasonable amount of time.
			_hasTexturedThisFrame = true;
		}


		/// <summary>
		/// Reassign operational data from resize target to main atlas.
		/// </summary>
		private static void ResizeCopyComplete()
		{
			// Shared material should maintain resize state updates
			_sharedMaterial.mainTexture = _resizeTarget;

			//// Atlas texture replacement
			_renderAtlas.Release();

			// Reassign working texture
			_renderAtlas = _resizeTarget;
			_resizeTarget = null;

			var scale = _sharedMaterial.mainTextureScale;

			// One plot is this fraction of the atlas, e.g. 256/2048 = 0.125, so mesh UVs of 0 to 1
			// cover one plot.
			scale = Vector2.one * (_plotResolution / (float)_renderAtlas.width);

			// Refit newly scaled up material to correct un-scaled snapshot texture coordinates.
			_sharedMaterial.mainTextureScale = scale;


			// Bask in newly resized atlas glory.
			_resizeState = ResizeState.None;

			// Delay atlas operations for reasonable amount of time.
			_hasTexturedThisFrame = true;

			// Recomputed for the larger atlas, usually returning to Open.
			CheckCapacity();
		}

		/// <summary>
		/// ShiftMeshCoordinates to allow for object selection of photobook subtexes.
		/// </summary>
		/// <param name="originalObject"></param>
		/// <param name="coordinates"></param>
		/// <returns></returns>
		static GameObject ShiftMeshCoordinates(GameObject originalObject, Vector2Int coordinates)
		{
			// Update mesh coordinates to match atlas position
			MeshFilter[] mrfs = originalObject.GetComponentsInChildren<MeshFilter>();
			List<Vector2> uvs = new List<Vector2>();

			// Reestablish Shared Material
			MeshRenderer[] mrs = originalObject.GetComponentsInChildren<MeshRenderer>();

			if (_sharedMaterial == null)
			{
				// The first photographed object's material becomes the shared atlas material, so
				// it must have a MeshRenderer.
				_sharedMaterial = originalObject?.GetComponentInChildren<MeshRenderer>()?.sharedMaterial;

				_sharedMaterial.mainTexture = _renderAtlas;

				var scale = _sharedMaterial.mainTextureScale;

				scale = Vector2.one * (_plotResolution / (float)(_renderAtlas.width));

				_sharedMaterial.mainTextureScale = scale;
			}
			foreach (var mr in mrs)
			{
				// Every photo uses the same material, so one scale change after a resize refits
				// them all.
				mr.material = _sharedMaterial;
			}

			// Apply coordinate offset.
			foreach (var mrf in mrfs)
			{
				var mesh = mrf.mesh;
				uvs.Clear();
				mesh.GetUVs(0, uvs);

				for (int i = 0; i < uvs.Count; ++i)
				{
					// UVs are offset by whole plots, applied before the texture scale, e.g. plot
					// (2,1) moves a UV of (0.5,0.5) to (2.5,1.5).
					uvs[i] = uvs[i] + (coordinates);
				}
				mesh.SetUVs(0, uvs);
			}

			return originalObject;
		}

		static bool _CanAdd()
		{
			if (_atlasState == AtlasState.Full) return false;
			return true;
		}


		static void CheckCapacity()
		{
			// Plots left, e.g. a 1024 atlas holds 16 plots and with 12 used 4 remain, which is
			// Congested.
			int capacity = GetCapacity() - _subtexCount;

			if (capacity == 0)
			{
				_atlasState = AtlasState.Full;
			}
			else if (capacity < 5)
			{
				_atlasState = AtlasState.Congested;
			}
			else
			{
				_atlasState = AtlasState.Open;
			}

		}

		static int GetCapacity()
		{
			// Square atlas, so capacity is plots per side squared.
			return _renderAtlas.width / _plotResolution * (_renderAtlas.width / _plotResolution);
		}

		/// <summary>
		/// Fills square shells outward, e.g. 4 and 5 give (0,2) and (1,2), then 6, 7 and 8 give
		/// (2,0), (2,1) and (2,2).
		/// </summary>
		public static Vector2Int GetCoordinateByIndex(int subtexIndex)
		{
			// Since each plot is the same width and height, and each atlas is of this 
			// square viewing structure it's a simple sqrt operation relative to the square of index.

			// Basically, if atlaas is 256x256 at plots of 32x32, that's an 8x8 viewed atlas. this x
			// represents our square (8).

			// We need to be aware of the current atlas size.
			// new atlas width = x (8) * _plotResW (32) = 256. 
			// for 32 plot size, there's 64 total plots.


			int x = (int)Mathf.Sqrt(subtexIndex);

			// Guards against a float square root landing one below the true integer root.
			if ((x + 1) * (x + 1) <= subtexIndex) // Floats, i hate floats.
			{
				Debug.LogError("I HATE FLOATING POINTS I HATE FLOATING POINTS ");
				x++;
			}

			// Given x index, every x bounds goes down and over.
			int o = subtexIndex - (x * x);

			// Defaulting o from 0 to x moves on x axis.
			Vector2Int coordinate = new Vector2Int(x, x);

			// Once we cap o to a value > x, we move back to 0 on x
			// and move downwards on y toward o - x.
			// Imagine an arrow going right until it hits an imaginary border,
			// then it moves in a straight downward motion, curving from horizontal
			// down to vertical, straight down for however many placements.

			if (o < x)
			{
				coordinate.x = o;
			}
			else
			{
				coordinate.y = o - x;
			}

			return coordinate;
		}

	}
}
