/*
 * Draws a sweeping line graph into a render texture that serves as the renderer's main texture,
 * writing one column per fixed step. For three seconds after Start nothing happens; after that,
 * three consecutive FixedUpdate calls build the textures, run UpdateColors and set up the
 * material, each call returning early. From then on, every fixed step advances a clock scaled by
 * curveSpeed. When a graph is assigned, the step samples the graph asset's looping curve into a
 * level between -1 and 1, then hands the matching pixel row to DrawNextLine. Without a graph, the
 * level comes from Level or SetLevel.
 */
using System.Linq;
using UnityEngine;
using BrabeMex.Data_Providers;

[RequireComponent(typeof(Renderer))]
public class FastPlot : MonoBehaviour
{
	private enum GraphicsState
	{
		Performance,
		StableFallback
	}

	[SerializeField]
	private GraphicsState graphicsMode;

	[SerializeField]
	private Color lineColor = Color.red;

	[SerializeField]
	private Color fillColor = Color.clear;

	[SerializeField]
	private float widthSeconds = 10f;

	[SerializeField]
	private int verticalResolution = 512;

	[SerializeField]
	private float curveSpeed = 1f;

	[SerializeField]
	private GraphAsset graph;

	[SerializeField]
	private int depthValue = 1;

	private RenderTexture lineTex;

	private AnimationCurve _curve;

	private RenderTexture _fill;

	private RenderTexture _color;

	/// <summary>
	/// Setting this clamps the value into -1..1 through SetLevel, so 1.7 is stored as 1.
	/// </summary>
	public float Level
	{
		get
		{
			return _level;
		}
		set
		{
			SetLevel(value);
		}
	}

	private int width { get; set; }

	private float _level { get; set; }

	private float _curveClock { get; set; }

	private int _pixLevel { get; set; }

	private int _pixIndex { get; set; }

	private bool _started { get; set; }

	/// <summary>
	/// Holds two entries per column: the height and the starting row of the segment last drawn
	/// there, so Performance mode can erase just that segment.
	/// </summary>
	private int[] _lineMemory { get; set; }

	private bool isWarm { get; set; }

	private bool rtsReady { get; set; }

	private bool colorReady { get; set; }

	private bool renderReady { get; set; }

	private float warmTime { get; set; }

	private void Start()
	{
		warmTime = Time.time + 3f;
	}

	private void Update()
	{
		if (Time.time > warmTime)
		{
			isWarm = true;
		}
	}

	private void MakeReady()
	{
		// One column per fixed step: with widthSeconds at 10 and a fixed step of 0.02 s, the
		// texture is 500 pixels wide, so the write position sweeps across it in ten seconds before
		// wrapping.
		width = (int)(widthSeconds / Time.fixedDeltaTime);
		lineTex = new RenderTexture(width, verticalResolution, depthValue, RenderTextureFormat.ARGB32);
		Texture2D texture2D = new Texture2D(width, verticalResolution, TextureFormat.ARGB32, 1, linear: false);
		texture2D.SetPixels(Enumerable.Repeat(fillColor, texture2D.width * texture2D.height).ToArray());
		Texture2D fillTexture = new Texture2D(1, verticalResolution, TextureFormat.ARGB32, 1, linear: false);
		if (_fill == null)
		{
			_fill = new RenderTexture(1, verticalResolution, depthValue, RenderTextureFormat.ARGB32);
		}
		fillTexture.SetPixels(Enumerable.Repeat(fillColor, fillTexture.width * fillTexture.height).ToArray());
		Texture2D colorTexture = new Texture2D(1, verticalResolution, TextureFormat.ARGB32, 1, linear: false);
		if (_color == null)
		{
			// Built from _fill's descriptor, so it is also one pixel wide and verticalResolution
			// tall.
			_color = new RenderTexture(_fill);
		}
		colorTexture.SetPixels(Enumerable.Repeat(lineColor, colorTexture.width * colorTexture.height).ToArray());
		texture2D.Apply();
		fillTexture.Apply();
		colorTexture.Apply();
		Graphics.CopyTexture(texture2D, lineTex);
		Graphics.CopyTexture(fillTexture, _fill);
		Graphics.CopyTexture(colorTexture, _color);
		lineTex.Create();
		_fill.Create();
		_color.Create();
		_lineMemory = new int[2 * width];
	}

	private void PrepRender()
	{
		_curve = graph?.curve;
		if (_curve != null)
		{
			_curve.postWrapMode = WrapMode.Loop;
		}
		Renderer component = GetComponent<Renderer>();
		component.material.mainTexture = lineTex;
		// Any translucent color switches the material to alpha blending (SrcAlpha,
		// OneMinusSrcAlpha), with no depth writes and in the transparent render queue.
		if (fillColor.a != 1f || lineColor.a != 1f)
		{
			component.material.SetFloat("_Mode", 2f);
			component.material.SetFloat("_Surface", 1f);
			component.material.SetInt("_SrcBlend", 5);
			component.material.SetInt("_DstBlend", 10);
			component.material.SetInt("_ZWrite", 0);
			component.material.DisableKeyword("_ALPHATEST_ON");
			component.material.EnableKeyword("_ALPHABLEND_ON");
			component.material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
			component.material.renderQueue = 3000;
		}
	}

	private void FixedUpdate()
	{
		if (isWarm)
		{
			if (!rtsReady)
			{
				MakeReady();
				rtsReady = true;
				return;
			}
			if (!colorReady)
			{
				UpdateColors();
				colorReady = true;
				return;
			}
			if (!renderReady)
			{
				PrepRender();
				renderReady = true;
				return;
			}
			_curveClock += Time.fixedDeltaTime * curveSpeed;
			if (graph != null)
			{
				SetLevel(_curve.Evaluate(_curveClock));
			}
			// Maps level -1..1 onto rows 0..verticalResolution-1: with 512 rows, -1 gives 0, 1
			// gives 511, and 0 gives 255 after truncation.
			int targetPixLevel = (int)((_level + 1f) * (float)(verticalResolution - 1) / 2f);
			DrawNextLine(targetPixLevel);
		}
	}

	private void OnDestroy()
	{
		if (lineTex != null)
		{
			lineTex.Release();
		}
		lineTex = null;
	}

	public void SetLevel(float graphLevel)
	{
		_level = Mathf.Clamp(graphLevel, -1f, 1f);
	}

	public void SetCurveScale(float scale)
	{
		curveSpeed = scale;
	}

	private void UpdateColors()
	{
	}

	private void DrawNextLine(int targetPixLevel)
	{
		// The first call only records the starting row, so the first drawn segment has a row to
		// connect to.
		if (!_started)
		{
			_pixLevel = targetPixLevel;
			_started = true;
			return;
		}
		int sourceY;
		int height = 1;
		_pixIndex++;
		_pixIndex %= lineTex.width;
		// The segment joins the previous row to the new one without repeating the previous pixel:
		// rising from 100 to 104 paints rows 101..104 (height 4), falling from 104 to 100 also
		// paints 101..104, and an unchanged row paints that single pixel.
		if (targetPixLevel == _pixLevel)
		{
			sourceY = _pixLevel;
		}
		else if (targetPixLevel > _pixLevel)
		{
			sourceY = _pixLevel + 1;
			height = targetPixLevel - _pixLevel;
		}
		else
		{
			sourceY = targetPixLevel + 1;
			height = _pixLevel - targetPixLevel;
		}
		_pixLevel = targetPixLevel;
		// Before the new segment is drawn, the column is cleared to the fill color: Performance
		// erases only the remembered segment, while StableFallback clears the whole column.
		switch (graphicsMode)
		{
		case GraphicsState.Performance:
			Graphics.CopyTexture(_fill, 0, 0, 0, 0, 1, _lineMemory[2 * _pixIndex], lineTex, 0, 0, _pixIndex, _lineMemory[2 * _pixIndex + 1]);
			break;
		case GraphicsState.StableFallback:
			Graphics.CopyTexture(_fill, 0, 0, 0, 0, 1, _fill.height, lineTex, 0, 0, _pixIndex, 0);
			break;
		}
		if (graphicsMode == GraphicsState.Performance || graphicsMode == GraphicsState.StableFallback)
		{
			Graphics.CopyTexture(_color, 0, 0, 0, 0, 1, height, lineTex, 0, 0, _pixIndex, sourceY);
		}
		_lineMemory[2 * _pixIndex] = height;
		_lineMemory[2 * _pixIndex + 1] = sourceY;
	}
}
