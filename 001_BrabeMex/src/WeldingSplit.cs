/*
 * Animates a piece splitting into two halves each time it is enabled, then advances the station's
 * lesson to the next step.
 */
using UnityEngine;

public class WeldingSplit : WeldMetal
{
    [SerializeField] private Transform left, right;
    private bool _splitting, _done;
    private float _splitTime;
    private Vector3 _leftPos, _rightPos;

    protected override void Start()
    {
        _leftPos = left.localPosition;
        _rightPos = right.localPosition;
        base.Start();
    }

    private void OnEnable()
    {
        // A piece left at zero scale is restored to its start scale and position before the split
        // replays.
        if (transform.localScale == Vector3.zero)
        {
            transform.localScale = _startScale;
            transform.localPosition = _startPos;
        }
        _splitTime = 0;
        _splitting = true; _done = false;
    }

    protected override void Update()
    {
        base.Update();
        if (_splitting)
        {
            _splitTime += Time.deltaTime;
            if (_splitTime < 1)
            {
                // Each half moves 0.05 outward over one second; at _splitTime 0.5 each is 0.025
                // from its start.
                left.localPosition = Vector3.Lerp(_leftPos, _leftPos + Vector3.left*0.05f, _splitTime);
                right.localPosition = Vector3.Lerp(_rightPos, _rightPos + Vector3.right*0.05f, _splitTime);
            }
            else
            {
                left.localPosition = _leftPos + Vector3.left * 0.05f;
                right.localPosition = _rightPos + Vector3.right * 0.05f;
                _splitting = false;
                _done = true;
            }
        }

        // Set and consumed in the same frame, so NextStep runs once per enable.
        if (_done)
        {
            _done = false;
            station.NextStep();
        }
    }
}
