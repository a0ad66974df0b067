/*
 * Draws the background behind a piece that shows its super-item type by choosing one of three
 * sprites and a rotation. The SpriteRenderer is added in Awake, so SwitchType works only after
 * Awake has run.
 */
using UnityEngine;
using Baklava;

public class ItemBack : MonoBehaviour {
    
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Starts as the enum's zero value, and SwitchType skips a type equal to the stored one, so a
    /// first call with that value leaves the renderer empty and the rotation unchanged.
    /// </summary>
    private SuperItemType type;
    
    public Piece attachedPiece;
    
    public Sprite verticalBack;
    public Sprite crossBack;
    public Sprite fullBack;
    
    public void SwitchType(SuperItemType newType) {
        if(type != newType) {
            type = newType;
            // Straight and diagonal lines share verticalBack, turned 0, 90, 45 or 135 degrees; the
            // two crosses share crossBack at 0 or 45. None clears the sprite but keeps the last
            // rotation, and a value with no case changes only the stored type.
            switch(type) {
                case SuperItemType.None:
                    spriteRenderer.sprite = null;
                    break;
                case SuperItemType.StraightHorizontal:
                    spriteRenderer.sprite = verticalBack;
                    transform.localEulerAngles = new Vector3(0,0,90);
                    break;
                case SuperItemType.StraightVertical:
                    spriteRenderer.sprite = verticalBack;
                    transform.localEulerAngles = new Vector3(0,0,0);
                    break;
                case SuperItemType.DiagonalNegativeSlope:
                    spriteRenderer.sprite = verticalBack;
                    transform.localEulerAngles = new Vector3(0,0,45);
                    break;
                case SuperItemType.DiagonalPositiveSlope:
                    spriteRenderer.sprite = verticalBack;
                    transform.localEulerAngles = new Vector3(0,0,135);
                    break;
                case SuperItemType.StraightFull:
                    spriteRenderer.sprite = crossBack;
                    transform.localEulerAngles = new Vector3(0,0,0);
                    break;
                case SuperItemType.DiagonalFull:
                    spriteRenderer.sprite = crossBack;
                    transform.localEulerAngles = new Vector3(0,0,45);
                    break;
                case SuperItemType.Full:
                    spriteRenderer.sprite = fullBack;
                    transform.localEulerAngles = new Vector3(0,0,0);
                    break;
            }
        }
    }
    
    void Awake() {
        // Adds a fresh renderer instead of looking for one already on the object.
        spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
    }
}
