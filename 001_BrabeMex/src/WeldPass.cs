using UnityEngine;

/// <summary>
/// Unlike WeldMetal, this piece shrinks to the smallSize pose rather than to zero, and it keeps its
/// weld nodes.
/// </summary>
public class WeldPass : WeldMetal
{
    //this object handles the metal piece that is actually shown off as having been welded, and has separate behaviour than a weld metal
    //its main difference is it has a target node that it uses as a target when despawning/respawning
    [SerializeField]
    private Transform smallSize;
    private Vector3 _shrunkScale;
    private Vector3 _shrunkPos;
    protected override void Start()
    {
        base.Start();
        // The target pose is read after base.Start has stored the full-size pose.
        _shrunkScale = smallSize.localScale;
        _shrunkPos = smallSize.localPosition;
    }

    protected override void Update()
    {
        if (_despawn)
        {
            _despawnTime += Time.deltaTime;
            if (_despawnTime < 1)
            {
                transform.localScale = Vector3.Lerp(_startScale, _shrunkScale, _despawnTime);
                transform.localPosition = Vector3.Lerp(_startPos, _shrunkPos, _despawnTime);
            }
            else
            {
                // Inter-nodes are not reset here.
                transform.localPosition = _shrunkPos;
                transform.localScale = _shrunkScale;
                _despawn = false;
                if (_retry)
                {
                    Respawn();
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }

        if (_respawn)
        {
            _respawnTime += Time.deltaTime;
            if (_respawnTime < 1)
            {
                transform.localScale = Vector3.Lerp(_shrunkScale, _startScale, _respawnTime);
                transform.localPosition = Vector3.Lerp(_shrunkPos, _startPos, _respawnTime);
            }
            else
            {
                // StartAndEndReset is not called when the grow-in ends.
                transform.localScale = _startScale;
                transform.localPosition = _startPos;
                _despawn = false;
                _respawn = false;
                _retry = false;
            }
        }
    }
}
