/// <summary>
/// Constant key strings, each equal to its own name, for room and player settings: pen, spawnable
/// and unmute permissions, 3D voice, frozen movement, and forced-pose position, rotation, sequence
/// and ignore-until fields.
/// </summary>
public class RoomAndPlayerProperty
{
	public const string Can3DPen = "Can3DPen";
	public const string CanSpawnableSpawn = "CanSpawnableSpawn";
	public const string CanSpawnableUse = "CanSpawnableUse";
	public const string CanUnmute = "CanUnmute";
	public const string Is3DVoice = "Is3DVoice";
	public const string IsMovementFrozen = "IsMovementFrozen";
	public const string ForcedPosePos = "ForcedPosePos";
	public const string ForcedPoseRot = "ForcedPoseRot";
	public const string ForcedPoseSeq = "ForcedPoseSeq";
	public const string IgnorePoseStreamUntil = "IgnorePoseStreamUntil";
}
