/*
 * Animates a weld piece out of and back into the scene, taking one second for each direction, and
 * clears the workstation's shared path line, marker particles and slag particles. Despawn shrinks
 * the piece to zero scale and puts it back at its start position. It then either respawns the
 * piece, when Retry set the flag, or deactivates it. Respawn, which OnEnable also starts, grows
 * the piece back while it drops from one unit above, then calls StartAndEndReset. Subclasses fill
 * in the empty hooks to clear weld nodes and to answer weld-point checks.
 */
using UnityEngine;

public class WeldMetal : MonoBehaviour
{
    //this object handles the behaviour for each welding item
    //it is mostly just here to simply let metals respawn properly after finishing a step involving them
    public WeldingWorkstation station;
    /// <summary>
    /// When set, a finished despawn leads into a respawn instead of deactivation; the flag is
    /// cleared only when a respawn completes.
    /// </summary>
    protected bool _retry;
    protected bool _despawn;
    protected bool _respawn;
    /// <summary>
    /// Timers count seconds and are used directly as the Lerp factor, so each animation lasts one
    /// second whatever the frame rate.
    /// </summary>
    protected float _despawnTime;
    protected float _respawnTime;
    protected Vector3 _startPos;
    protected Vector3 _startScale;
    protected Weld.Tool _lastTool;
    protected virtual void Start()
    {
        // Captured before Reset runs; both animations return the piece to these values.
        _startPos = transform.localPosition;
        _startScale = transform.localScale;
        Reset();
    }

    public void SetWeldDisabled()
    {
        // Starts a despawn without setting _retry, so the piece ends deactivated unless a retry is
        // already pending.
        station.path.positionCount = 1;
        station.markers.Clear();
        station.slagSystem.gameObject.SetActive(false);
        _despawnTime = 0;
        _despawn = true;
    }

    private void OnEnable()
    {
        // Start runs before the first Update, so _startPos and _startScale are set by the time
        // this respawn reads them, even on the first enable.
        _respawnTime = 0;
        _respawn = true;
    }

    private void OnDisable()
    {
        // Deactivation by any path, including the end of a despawn, clears the station's shared
        // line and particles.
        station.path.positionCount = 1;
        station.markers.Clear();
        station.slagSystem.gameObject.SetActive(false);
    }

    protected virtual void Update()
    {
        if (_despawn)
        {
            _despawnTime += Time.deltaTime;
            // Example: at 50 fps each frame adds 0.02, so after 25 frames the factor is 0.5 and
            // the piece is at half its start scale.
            if (_despawnTime < 1)
            {
                transform.localScale = Vector3.Lerp(_startScale, Vector3.zero, _despawnTime);
            }
            else
            {
                transform.localScale = Vector3.zero;
                // The piece is moved back to its start position while it is invisible, so a
                // following respawn starts from the right place.
                transform.localPosition = _startPos;
                InterNodeReset();
                _despawn = false;
                if (_retry)
                {
                    Respawn();
                }
                else
                {
                    // Deactivating fires OnDisable now, and any later reactivation fires OnEnable,
                    // which plays the respawn.
                    gameObject.SetActive(false);
                }
            }
        }

        // This block runs in the same frame in which a retry despawn finishes, so the respawn
        // starts with one deltaTime step straight away.
        if (_respawn)
        {
            _respawnTime += Time.deltaTime;
            if (_respawnTime < 1)
            {
                transform.localScale = Vector3.Lerp(Vector3.zero, _startScale, _respawnTime);
                // The piece slides down from one unit above its start position while it grows.
                transform.localPosition = Vector3.Lerp(_startPos + Vector3.up, _startPos, _respawnTime);
            }
            else
            {
                transform.localScale = _startScale;
                transform.localPosition = _startPos;
                // The hook runs only after the full respawn, so weld nodes are cleared once the
                // piece is back in place.
                StartAndEndReset();
                _despawn = false;
                _respawn = false;
                _retry = false;
            }
        }
    }

    //this function will clear the list of inter-nodes made by welding
    protected virtual void InterNodeReset()
    {
        
    }

    public virtual void Reset()
    {
        // Reset clears only the last-used tool; positions and flags are not touched.
        _lastTool = Weld.Tool.None;
    }

    //this function will clear the start, inter, and end nodes made by welding
    public virtual void StartAndEndReset()
    {
        
    }

    public bool Moving()
    {
        // True during either animation, including the despawn half of a retry.
        return _despawn || _respawn;
    }

    public void Retry()
    {
        _retry = true;
        Despawn();
    }

    public void Despawn()
    {
        _despawn = true;
        _despawnTime = 0;
    }

    public void Respawn()
    {
        _respawn = true;
        _respawnTime = 0;
    }

    public Weld.Tool GetTool()
    {
        return _lastTool;
    }

    public void SetTool(Weld.Tool tool, Color color)
    {
        _lastTool = tool;
        // The chosen tool's colour tints the whole shared path line.
        station.path.startColor = color;
        station.path.endColor = color;
    }

    internal virtual bool CheckForWeldPoint(int i)
    {
        // The base answer is false, so SetParticles draws red markers for pieces that do not
        // override this.
        return false;
    }
}
