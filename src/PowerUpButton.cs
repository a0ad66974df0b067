/*
 * Shows a power-up button's icon, item count, lock and curtain. Whether it can be pressed comes
 * from three pieces of state: locked, onlyPressableIfZero and numItems. Each setter recomputes
 * Button.isActive after changing its part.
 */
using UnityEngine;
using Baklava;
using TMPro;

public class PowerUpButton : MonoBehaviour {
    
    public SpriteRenderer powerUpSpriteRenderer;
    public GameObject curtain;
    public SpriteRenderer numItemsBg;
    public TextMeshPro numItemsText;
    public GameObject lockObject;
    
    // Level-specific override sprites; if null, will use defaults
    public Sprite powerUpPlusSign;
    public Sprite powerUpNumBg;
    
    private bool locked = false;
    /// <summary>
    /// When set, the button can be pressed only while no items are left, as
    /// UpdateButtonActiveStatus checks.
    /// </summary>
    private bool onlyPressableIfZero = false;
    
    /// <summary>
    /// Starts at -1 so the first UpdateItemAvailability call with any other count applies its
    /// changes.
    /// </summary>
    private float numItems = -1;
    public PowerUpType puType;
    
    public void SetPowerUpSprite(Sprite sprite, PowerUpType aPuType) {
        powerUpSpriteRenderer.sprite = sprite;
        puType = aPuType;
    }
    
    private void SetEnabled(bool enabled) {
        curtain.SetActive(!enabled);
    }
    
    private void UpdateButtonActiveStatus() {
        // Locked always disables the button. Otherwise, with onlyPressableIfZero set, a count of 3
        // disables it and 0 enables it; any positive count, even 0.5, disables it.
        if((onlyPressableIfZero && numItems > 0) || locked) {
            GetComponent<Button>().isActive=false;
        } else {
            GetComponent<Button>().isActive=true;
        }
    }
    
    public void SetOnlyPressableIfZero(bool pressable) {
        onlyPressableIfZero = pressable;
        UpdateButtonActiveStatus();
    }
    
    public void SetLocked(bool shouldBeLocked) {
        locked = shouldBeLocked;
        // Locking hides the icon and count background and shows the curtain. Unlocking shows the
        // count background even below one item, where it holds the plus sign.
        if(locked) {
            lockObject.SetActive(true);
            powerUpSpriteRenderer.gameObject.SetActive(false);
            curtain.SetActive(true);
            numItemsBg.gameObject.SetActive(false);
        } else {
            lockObject.SetActive(false);
            powerUpSpriteRenderer.gameObject.SetActive(true);
            // The curtain stays while no items are left.
            curtain.SetActive(numItems < 1);
            numItemsBg.gameObject.SetActive(true);
        }
        UpdateButtonActiveStatus();
    }
    
    public void UpdateItemAvailability(float aNumItems) {
        // An unchanged count is skipped entirely, including the active-status refresh.
        if(numItems != aNumItems) {
            numItems = aNumItems;
            if(numItems < 1) {
                SetEnabled(false);
                numItemsText.gameObject.SetActive(false);
                // A level's override sprite is used when assigned, otherwise the shared default.
                numItemsBg.sprite = powerUpPlusSign == null ? GameResources.shared.powerUpPlusSign : powerUpPlusSign;
            } else {
                SetEnabled(true);
                numItemsText.gameObject.SetActive(true);
                // The count is a float, so 3 shows as "3" and 2.5 as "2.5".
                numItemsText.text = numItems.ToString();
                numItemsBg.sprite = powerUpNumBg == null ? GameResources.shared.powerUpNumItemsBg : powerUpNumBg;
            }
            UpdateButtonActiveStatus();
        }
    }
    
    void Start () {
        
    }
    
    void Update () {
        
    }
}
