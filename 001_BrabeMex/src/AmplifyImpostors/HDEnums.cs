/*
 * Enumerations naming impostor shapes, map sets, texture channel layouts, compression levels,
 * output image formats and render pipeline presets.
 */
namespace AmplifyImpostors
{
	public enum ImpostorType
	{
		Spherical,
		Octahedron,
		HemiOctahedron
	}

	public enum RenderingMaps
	{
		Standard,
		Custom
	}

	public enum TextureChannels
	{
		RGBA,
		RGB
	}

	public enum TextureCompression
	{
		None,
		Normal,
		High,
		Low
	}

	public enum ImageFormat
	{ 
		PNG, 
		TGA, 
		EXR 
	}

	public enum PresetPipeline
	{
		Legacy,
		Lightweight,
		HighDefinition
	}
}
