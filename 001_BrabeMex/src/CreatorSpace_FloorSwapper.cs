/*
 * Replaces one material slot of the registered floor with a private copy of FloorMat while any
 * floor swapper exists. When the last floor swapper is destroyed, the floor's cached original
 * material is put back. WhenAwake detects which tiling property the material exposes, WhenScaled
 * rescales that tiling every frame from this object's scale, and ApplyColorData tints the copy.
 */
using UnityEngine;

public class CreatorSpace_FloorSwapper : AbstractSwapper
{
    private static readonly int MainTex = Shader.PropertyToID("_MainTex");
    private static readonly int Tiling = Shader.PropertyToID("_Tiling");
    [SerializeField]
    private Material FloorMat;

    [SerializeField]
    private MeshRenderer Preview;

    [SerializeField]
    private Texture PreviewTex;

    private Material _duplicateMat;
    private Vector2 _originalTiling;
    private bool _hasMainTex;
    private bool _hasTilingVector;
    private bool _hasTilingFloat;
    private Material _defaultFloorMat;
    private CreatorSpace_FloorLink _theFloor;

    protected override void WhenLastDestroyed()
    {
        _theFloor = CreatorSpace_FloorLink.Instance;
        var mats = _theFloor.FloorRenderer.materials;
        mats[_theFloor.FloorMatIndex] = _defaultFloorMat;
        _theFloor.FloorRenderer.materials = mats;

        if (CreatorSpaceVFX.Instance)
            CreatorSpaceVFX.Instance.floorEffect.Play();
        if (CreatorSpaceSFX.Instance)
            CreatorSpaceSFX.Instance.floorEffect.Play();
    }

    protected override void WhenAwake()
    {
        _theFloor = CreatorSpace_FloorLink.Instance;
        // A copy is swapped in, so tiling and color edits never touch the FloorMat asset shared by
        // other swappers.
        _duplicateMat = new Material(FloorMat);
        if (_duplicateMat)
        {
            // Checks in order for _MainTex, then _Tiling as a vector, then _Tiling as a float;
            // only the first match is recorded, and WhenScaled uses only that one.
            if (_duplicateMat.HasProperty(MainTex))
            {
                _hasMainTex = true;
                _originalTiling = _duplicateMat.mainTextureScale;
            }
            else if (_duplicateMat.HasVector(Tiling))
            {
                _hasTilingVector = true;
                _originalTiling = _duplicateMat.GetVector(Tiling);
            }
            else if (_duplicateMat.HasFloat(Tiling))
            {
                _hasTilingFloat = true;
                _originalTiling = Vector2.one * _duplicateMat.GetFloat(Tiling);
            }
        }

        // Renderer.materials returns a copy of the array, so the slot is edited in that copy and
        // the copy is assigned back.
        var mats = _theFloor.FloorRenderer.materials;
        if (_theFloor.FloorMatIndex < 0 || _theFloor.FloorMatIndex >= mats.Length)
        {
            Debug.LogError("Invalid material index. Index out of range.");
            return;
        }

        mats[_theFloor.FloorMatIndex] = _duplicateMat;
        _theFloor.FloorRenderer.materials = mats;
        _defaultFloorMat = _theFloor.originalFloorMaterial;

        if (CreatorSpaceVFX.Instance)
            CreatorSpaceVFX.Instance.floorEffect.Play();
        if (CreatorSpaceSFX.Instance)
            CreatorSpaceSFX.Instance.floorEffect.Play();

        // Without a PreviewTex, the preview shows FloorMat's main texture when the material has
        // one; otherwise PreviewTex is used, even if it is null.
        if (!PreviewTex && _hasMainTex)
            Preview.material.mainTexture = FloorMat.mainTexture;
        else
            Preview.material.mainTexture = PreviewTex;
    }

    protected override void WhenScaled(float scale)
    {
        if (_hasMainTex)
        {
            // Tiling is divided by scale: an original tiling of (4, 4) becomes (2, 2) at scale 2
            // and (8, 8) at scale 0.5.
            var newTile = _originalTiling / scale;
            _duplicateMat.mainTextureScale = newTile;
        }
        else if (_hasTilingVector)
        {
            var newTile = _originalTiling / scale;
            _duplicateMat.SetVector(Tiling, newTile);
        }
        else if (_hasTilingFloat)
        {
            var newTile = _originalTiling / scale;
            _duplicateMat.SetFloat(Tiling, newTile.x);
        }
    }

    public override void ApplyColorData(Color color)
    {
        if (!_duplicateMat)
        {
            return;
        }
        _duplicateMat.color = color;
    }
}
