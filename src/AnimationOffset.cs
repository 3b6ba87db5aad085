/*
 * Gives the attached Animator a random "Offset" float between 0 and 1 on Awake.
 */
using UnityEngine;

public class AnimationOffset : MonoBehaviour
{
    [SerializeField]
    private float Offset;

    private void Awake()
    {
        GetComponent<Animator>().SetFloat("Offset", UnityEngine.Random.Range(0f, 1f));
        Offset = UnityEngine.Random.Range(0f, 1f);
    }
}
