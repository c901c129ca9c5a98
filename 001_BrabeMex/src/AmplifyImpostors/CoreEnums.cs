/*
 * Enumerations for configuring impostors: texture scale factors, folder and cut modes, deferred
 * buffer and override flag sets, LOD replacement strategies and the render pipeline in use.
 */
namespace AmplifyImpostors
{
	public enum TextureScale
	{
		Full = 1,
		Half = 2,
		Quarter = 4,
		Eighth = 8
	}

	public enum FolderMode
	{
		RelativeToPrefab,
		Global
	}

	public enum CutMode
	{
		Automatic,
		Manual
	}

	/// <summary>
	/// Flag values are powers of two so they combine by bitwise OR; all four buffers together give
	/// 15.
	/// </summary>
	[System.Flags]
	public enum DeferredBuffers
	{
		AlbedoAlpha = 1,
		SpecularSmoothness = 2,
		NormalDepth = 4,
		EmissionOcclusion = 8
	}

	public enum LODReplacement
	{
		DoNothing,
		ReplaceCulled,
		ReplaceLast,
		ReplaceAllExceptFirst,
		ReplaceSpecific,
		ReplaceAfterSpecific,
		InsertAfter
	}

	[System.Flags]
	public enum OverrideMask
	{
		OutputToggle = 1,
		NameSuffix = 2,
		RelativeScale = 4,
		ColorSpace = 8,
		QualityCompression = 16,
		FileFormat = 32
	}

	public enum RenderPipelineInUse
	{
		None = 0,
		LW = 1,
		HD = 2,
		URP = 3,
		Custom = 4
	}
}
