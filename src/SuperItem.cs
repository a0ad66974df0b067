/*
 * Animates a super item through forming, ready and blast phases. Start shows the forming animation
 * and lifts the four particle objects onto a front sorting layer. After 0.55 seconds,
 * FormingAnimationEnded shows the main item and attaches it to parentPiece. SwitchToType rotates
 * the object for its direction and PrepareToBlast swaps to the ready animation. Blast plays the
 * blast animation and triggers each blast animator. The didBlast flag makes a repeated blast, or
 * destruction without one, get logged.
 */
using UnityEngine;
using Baklava;
using Holoville.HOTween;

public class SuperItem : MonoBehaviour
{
    public Animator animator;

    public Animator[] blastAnimators;

    public GameObject formingAnimation;
    public GameObject readyAnimation;
    public GameObject blastAnimation;

    public GameObject mainSuperItem;

    private bool didBlast = false;

    public GameObject ps1;
    public GameObject ps2;
    public GameObject ps3;
    public GameObject ps4;

    private Baklava.SuperItemType type = Baklava.SuperItemType.None;

    public ItemPiece parentPiece;
    

    public void Start()
    {
        formingAnimation.SetActive(true);
        mainSuperItem.SetActive(false);

        // Each particle object renders on FrontTextLayer at order 100, so it draws over renderers
        // with lower orders on that layer.
        ps1.renderer.sortingLayerName = "FrontTextLayer";
        ps1.renderer.sortingOrder = 100;

        ps2.renderer.sortingLayerName = "FrontTextLayer";
        ps2.renderer.sortingOrder = 100;

        ps3.renderer.sortingLayerName = "FrontTextLayer";
        ps3.renderer.sortingOrder = 100;

        ps4.renderer.sortingLayerName = "FrontTextLayer";
        ps4.renderer.sortingOrder = 100;

        Invoke("FormingAnimationEnded", 0.55f);
    }

    private void FormingAnimationEnded()
    {
        mainSuperItem.SetActive(true);
        
        if(parentPiece != null)
            transform.parent = parentPiece.transform;

        // After reparenting, this centres the item on the piece; without a parentPiece it resets
        // to the origin of its current parent.
        transform.localPosition = Vector3.zero;
    }

    public void SwitchToType(Baklava.SuperItemType aType)
    {
        // Rotations add to the current one, and the cases without a rotation leave any earlier
        // angle in place; e.g. StraightVertical then DiagonalPositiveSlope ends at 135 degrees.
        if(aType != type)
        {
            type = aType;

            switch (type)
            {
                case Baklava.SuperItemType.StraightHorizontal :
                    
                    break;
                case Baklava.SuperItemType.StraightVertical :
                {
                    transform.Rotate(0, 0, 90);
                }
                    break;
                case Baklava.SuperItemType.DiagonalNegativeSlope :
                {
                    transform.Rotate(0, 0, 135);
                }
                    break;
                case Baklava.SuperItemType.DiagonalPositiveSlope :
                {
                    transform.Rotate(0, 0, 45);
                }
                    break;
                case Baklava.SuperItemType.StraightFull :
                    
                    break;
                case Baklava.SuperItemType.DiagonalFull :
                {
                    transform.Rotate(0, 0, 45);
                }
                    break;
                case Baklava.SuperItemType.None :
                    
                    break;
            }
        }
    }

    public void PrepareToBlast()
    {
        formingAnimation.SetActive(false);
        mainSuperItem.SetActive(false);
        readyAnimation.SetActive(true);
    }

    public void Blast()
    {
        // The error is only logged; the blast still replays below.
        if(didBlast)
        {
            Debug.LogError("Trying to blast super item twice!" + type);
        }

        if(mainSuperItem == null){
            Debug.Log("Trying to blast while null!");
            Debug.Log("blastAnimation: " + blastAnimation + ", " + readyAnimation);
            // Debug.Break pauses the Editor at the end of the frame, so the method keeps running
            // past this block.
            Debug.Break();
        }

        mainSuperItem.SetActive(false);
        
        blastAnimation.SetActive(true);
        readyAnimation.SetActive(false);

        for(int i = 0; i < blastAnimators.Length; i++)
        {
            blastAnimators[i].SetTrigger("Blast");
        }

        didBlast = true;
    }

    void OnDestroy()
    {
        if(!didBlast)
        {
            Debug.Log("SuperItem destroyed without blast!" + type);
            Debug.Log("OnDestroy parent piece: " + parentPiece);
        }
    }
}
