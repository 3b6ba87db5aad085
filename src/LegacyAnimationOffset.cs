/*
 * Starts the named legacy animation clip at a random point, so copies of it do not move in step.
 */
using UnityEngine;

public class LegacyAnimationOffset : MonoBehaviour
{
    public Animation legacyAnimation;
    public string animationName = "Awake";

    private void Start()
    {
        legacyAnimation[animationName].normalizedTime = Random.Range(0.0f, 1.0f);
    }
}
