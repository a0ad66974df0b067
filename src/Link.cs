/*
 * Creates link objects: diagonal directions use the cross prefab and all others the straight one.
 */
using UnityEngine;
using Baklava;

public class Link : MonoBehaviour {
    
    public Animator animator;
    
    public static Link LinkTowards(Direction direction) {
        GameResources resources = GameResources.shared;
        GameObject newLinkObj;
        if(Functions.IsDiagonal(direction)) {
            newLinkObj = (GameObject) Object.Instantiate(resources.crossLinkPrefab);
        } else {
            newLinkObj = (GameObject) Object.Instantiate(resources.straightLinkPrefab);
        }
        // The direction only picks the prefab; the instance keeps the prefab's transform.
        return newLinkObj.GetComponent<Link>();
    }
    
    // Use this for initialization
    void Start () {
    
    }
    
    // Update is called once per frame
    void Update () {
    
    }
}
