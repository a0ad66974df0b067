/*
 * Confirmation panel for a power-up. It shows the power-up's image and, for the spatula only, two
 * slots that each show a piece sprite or a question mark. UserConfirmed and UserCancelled raise
 * On_Confirm and On_Cancel when subscribers exist.
 */
using UnityEngine;
using Baklava;

public class PowerUpConfirm : MonoBehaviour {
    public delegate void SimpleDelegate();
    
    public event SimpleDelegate On_Confirm;
    public event SimpleDelegate On_Cancel;
                 
    public GameObject twoItems;
    public SpriteRenderer subItem1;
    public SpriteRenderer subItem2;
    public GameObject questionMark1;
    public GameObject questionMark2;
    public GameObject okButton;
    
    public SpriteRenderer powerUpImage;
    
    private PowerUpType currentPowerUp;
    
    void Start () {
    }
    
    public void SetSpriteSubItem1(Sprite sprite) {
        subItem1.sprite = sprite;
        // A null sprite empties the slot and shows its question mark instead.
        questionMark1.SetActive(sprite == null);
    }
    
    public void SetSpriteSubItem2(Sprite sprite) {
        subItem2.sprite = sprite;
        questionMark2.SetActive(sprite == null);
    }
    
    public void LoadPowerUp(PowerUpType powerUpType) {
        currentPowerUp = powerUpType;
        powerUpImage.sprite = GameResources.shared.SpriteForPowerUpType(powerUpType);
        
        // Only the spatula uses the two slots, and each load resets both to question marks.
        if(powerUpType == PowerUpType.Spatula) {
            twoItems.SetActive(true);
            SetSpriteSubItem1(null);
            SetSpriteSubItem2(null);
        } else {
            twoItems.SetActive(false);
        }
    }
    
    void UserConfirmed() {
        // An event with no subscribers is null, so it is checked before invoking.
        if(On_Confirm != null) {
            On_Confirm();
        }
    }
    
    void UserCancelled() {
        if(On_Cancel != null) {
            On_Cancel();
        }
    }
}
