/*
 * On Awake, puts every assigned particle system's renderer on the FrontPopUILayer sorting layer at
 * order 5.
 */
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;
using Baklava;

public class CollectAnimation : MonoBehaviour
{
    public ParticleSystem[] particleSystems;

    private void Awake()
    {
        foreach (ParticleSystem ps in particleSystems)
        {
            ps.renderer.sortingLayerName = "FrontPopUILayer";
            ps.renderer.sortingOrder = 5;
        }
    }
}
