/*
 * Declares a renderer array field; its Awake callback has no body.
 */
using UnityEngine;

public class Sorter : MonoBehaviour {

    private Renderer[] renderersToSort;

    void Awake()
    {
    }

}
