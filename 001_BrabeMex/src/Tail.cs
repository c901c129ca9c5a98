/*
 * Draws a trail of orb copies from this object toward a target, spaced at a fixed interval and
 * shrinking toward the far end. Start creates all orbs once, and each Update places as many as fit
 * within the capped distance and hides the rest.
 */
using UnityEngine;

public class Tail : MonoBehaviour
{
    [SerializeField] private int maxCount = 5;
    [SerializeField] private float maxDistanceApart = .1f;
    [SerializeField] GameObject template;
    [SerializeField] float minSize = .01f;
    [SerializeField] float maxSize = 1f;

    [SerializeField] Transform target;
    Transform[] orbs;

    [SerializeField] float maxDistance;

    void Start()
    {
        orbs = new Transform[maxCount];

        for (int i = 0; i < maxCount; i++)
        {
            orbs[i] = Instantiate(template, transform).transform;
            // Starting scale shrinks with index: with maxCount 5, orbs sit 0, 0.2, 0.4, 0.6 and
            // 0.8 of the way from maxSize to minSize.
            orbs[i].localScale *= Mathf.Lerp(maxSize, minSize, ((float)i / maxCount));
        }
    }

    void Update()
    {
        Vector3 dir = target.position - transform.position;

        float distance = dir.magnitude;

        Vector3 direction = dir.normalized;

        // Capping the distance limits how far the trail reaches even when the target is further
        // away.
        if (distance > maxDistance)
            distance = maxDistance;

        float currentDistance = maxDistanceApart;

        int currentIndex = 0;


        // Orbs go at multiples of maxDistanceApart up to the distance: with distance 0.35 and
        // spacing 0.1, orbs sit at 0.1, 0.2 and 0.3.
        for (; currentDistance <= distance && currentIndex < maxCount; currentIndex++, currentDistance += maxDistanceApart)
        {
            var orb = orbs[currentIndex];

            orb.position = transform.position + direction * currentDistance;
            // Overwrites the Start scale, taking the template scale times the fraction of the
            // trail covered: 0.3 of 0.35 is about 0.86 of the way to minSize.
            orb.localScale = template.transform.localScale * Mathf.Lerp(maxSize, minSize, currentDistance / distance);

            if (!orb.gameObject.activeSelf)
                orb.gameObject.SetActive(true);
        }

        // Hides the remaining orbs and stops at the first inactive one, relying on active orbs
        // forming a prefix.
        for (; currentIndex < maxCount && orbs[currentIndex].gameObject.activeSelf; currentIndex++) 
        {
            orbs[currentIndex].gameObject.SetActive(false);
        }
    }
}
