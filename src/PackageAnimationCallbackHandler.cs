/*
 * Forwards unwrap-finished and enter-complete animation callbacks on this object to the target
 * Package.
 */
using UnityEngine;

public class PackageAnimationCallbackHandler : MonoBehaviour
{
    public Package target;

    void UnwrapAnimationComplete()
    {
        target.UnwrapAnimationFinished();
    }

    void EnterAnimationComplete()
    {
        target.EnterAnimationComplete();
    }
}
