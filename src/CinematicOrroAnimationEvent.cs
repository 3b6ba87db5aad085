/*
 * Keeps an animator disabled from Init until StartOrroAnimation enables it, and gives every child
 * sprite renderer the stencil material during Init. SetTrigger passes straight to the animator, so
 * Init must run first.
 */
using UnityEngine;

public class CinematicOrroAnimationEvent : MonoBehaviour
{
    public Material StencilMaterial = default;

    private GameManager _gameManager;
    private Animator _animator;
    
    public void Init(GameManager gameManager)
    {
        _gameManager = gameManager;
        _animator = GetComponent<Animator>();
        // Disabled here so that the animation cannot play before StartOrroAnimation is called.
        _animator.enabled = false;
        SetUpMaterials(StencilMaterial);
    }

    public void StartOrroAnimation()
    {
        _animator.enabled = true;
    }

    protected void SetUpMaterials(Material stencilMaterial)
    {
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer renderer in renderers)
        {
            renderer.material = stencilMaterial;
        }
    }

    public void SetTrigger(string name)
    {
        _animator.SetTrigger(name);
    }

    public void EndOpenUpEvent()
    {

    }

    public void EndWakeUpEvent()
    {

    }

    public void EndChompEvent()
    {

    }
}
