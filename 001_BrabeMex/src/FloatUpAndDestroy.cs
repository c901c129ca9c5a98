/*
 * Moves the object along direction at speed on each physics step. After timeBeforeDestroy seconds,
 * it deactivates or destroys the object.
 */
using UnityEngine;

public class FloatUpAndDestroy : MonoBehaviour
{

    [SerializeField]
        Vector3 direction;
        [SerializeField]
        float speed;
        [SerializeField]
        float timeBeforeDestroy;
        [SerializeField]
        bool disableInsteadOfDestroy = false;

        float _time = 0f;

        private void FixedUpdate()
        {
            if (!gameObject.activeSelf) return;

            // Example: with speed 2, direction up and a fixed step of 0.02, the object moves 0.04
            // units per step.
            transform.position += speed * Time.fixedDeltaTime * direction;

            // _time is never reset, so with disableInsteadOfDestroy set, a reactivated object is
            // hidden again after its next step.
            _time += Time.fixedDeltaTime;

            if (_time > timeBeforeDestroy)
            {
                if (disableInsteadOfDestroy)
                {
                    gameObject.SetActive(false);
                    return;
                }

                Destroy(gameObject);
            }
        }
}
