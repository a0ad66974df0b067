/*
 * Manages a package overlay whose type decides how it unwraps. A wrap package hides its sprite and
 * destroys itself after one second. A cover package triggers the animator's Exit and moves to
 * sorting order 5. GotInPlace triggers Enter for cover packages only. A pending sorting layer and
 * order are applied once, when EnterAnimationComplete arrives.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class Package : MonoBehaviour
{
    public GameObject unwrapParticles;
    public GameObject package;
    public Animator animator;
    public Baklava.PackageType packageType;
    [HideInInspector]
    public string afterEnterAnimationSortingLayer;
    [HideInInspector]
    public int afterEnterAnimationSortingOrder = -1000;

    public void LoadPackageType(Baklava.PackageType aPackageType)
    {
        packageType = aPackageType;
    }

    public void SetSortingOrder(int aSortingOrder, string sortingLayerName = null)
    {
        var spriteRenderer = package.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.sortingOrder = aSortingOrder;

            // A null layer name keeps the renderer's current sorting layer.
            if (sortingLayerName != null) {
                spriteRenderer.sortingLayerName = sortingLayerName;
            }
        }
    }

    public void GotInPlace()
    {
        if (packageType == Baklava.PackageType.CoverPackage && animator != null)
        {
            animator.SetTrigger("Enter");
        }
    }

    public void Unwrap()
    {
        // Particles copy the package's sorting from before any change, so they draw at its depth.
        int lastSortingOrder = package.renderer.sortingOrder;
        int lastSortingLayerId = package.renderer.sortingLayerID;
        if (unwrapParticles != null)
        {
            foreach (Transform particle in unwrapParticles.transform)
            {
                particle.renderer.sortingOrder = lastSortingOrder;
                particle.renderer.sortingLayerID = lastSortingLayerId;
            }
            unwrapParticles.SetActive(true);
        }

        if (packageType == Baklava.PackageType.WrapPackage)
        {
            package.SetActive(false);
            this.Invoke("UnwrapAnimationFinished", 1.0f);
        }
        else if (packageType == Baklava.PackageType.CoverPackage)
        {
            if (animator != null) {
                animator.SetTrigger("Exit");
            }
            SetSortingOrder(5);
        }

        AudioManager audioManager = UIController.shared.audioManager;
        audioManager.PlaySound(audioManager.packageBreak);
    }

    public void UnwrapAnimationFinished()
    {
        Destroy(gameObject);
    }

    public void EnterAnimationComplete()
    {
        if (afterEnterAnimationSortingLayer != null && afterEnterAnimationSortingOrder != -1000){
            SetSortingOrder(afterEnterAnimationSortingOrder, afterEnterAnimationSortingLayer);
            afterEnterAnimationSortingLayer = null;
            afterEnterAnimationSortingOrder = -1000;
        }
    }
}
