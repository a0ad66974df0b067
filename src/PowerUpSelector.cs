/*
 * Highlight that marks the selected cell during power-up mode. It fades in when the mode starts
 * and fades out when it ends. SwitchPosition cross-fades and jumps to the new cell midway, in
 * MidTransition. The selector and its power-up image are mirrored horizontally on the right half
 * of the board.
 */
using UnityEngine;
using Baklava;

public class PowerUpSelector : MonoBehaviour {
    
    public SpriteRenderer selectorBg;
    public SpriteRenderer powerUpImage;
    
    /// <summary>
    /// Set by SwitchPosition and read by MidTransition; with overlapping switches, every pending
    /// move goes to the latest position.
    /// </summary>
    private Vector3 nextPos;
    
    void Awake() {
    }
    
    // Use this for initialization
    void Start () {
    }
    
    public void PowerUpModeStart(PowerUpType powerUpType) {
        Color transparent = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        Color opaque = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            
        // Alpha starts at 0 and tweens to 1 over 0.1 s; the image sprite is assigned after its
        // fade starts.
        selectorBg.color = transparent;
        Holoville.HOTween.HOTween.To(selectorBg, 0.1f, "color", opaque);
        if(powerUpImage != null) {
            powerUpImage.color = transparent;
            Holoville.HOTween.HOTween.To(powerUpImage, 0.1f, "color", opaque);
            powerUpImage.sprite = GameResources.shared.SpriteForPowerUpType(powerUpType);
        }
    }
    
    public void StartAtPosition(Vector3 pos) {
        transform.localPosition = pos;
        UpdateFlipX();
    }

    public void SwitchPosition(Vector3 pos) {
        nextPos = pos;
        Color transparent = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        Color opaque = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        
        Holoville.HOTween.Tweener tween1 = Holoville.HOTween.HOTween.To(selectorBg, 0.1f, "color", transparent);
        Holoville.HOTween.Tweener tween2 = Holoville.HOTween.HOTween.To(selectorBg, 0.1f, "color", opaque);
        
        // Fade out 0.1 s, move and flip in the callback, then fade in 0.1 s, for 0.2 s in total.
        Holoville.HOTween.Sequence sequenceTween = new Holoville.HOTween.Sequence();
        sequenceTween.Append(tween1);
        sequenceTween.AppendCallback(MidTransition);
        sequenceTween.Append(tween2);
        sequenceTween.Play();
        
        if(powerUpImage != null) {
            Holoville.HOTween.Tweener tween3 = Holoville.HOTween.HOTween.To(powerUpImage, 0.1f, "color", transparent);
            Holoville.HOTween.Tweener tween4 = Holoville.HOTween.HOTween.To(powerUpImage, 0.1f, "color", opaque);
            
            // The image follows the same timing but its sequence has no callback of its own.
            sequenceTween = new Holoville.HOTween.Sequence();
            sequenceTween.Append(tween3);
            sequenceTween.Append(tween4);
            sequenceTween.Play();
        }
    }
    
    public  void PowerUpModeEnd() {
        // Ending the mode only fades out; the position is left as it is.
        FadeOut();
    }
    
    public void FadeOut() {
        Color transparent = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        
        // Only alpha changes; the object stays active.
        Holoville.HOTween.HOTween.To(selectorBg, 0.1f, "color", transparent);
        if(powerUpImage != null) {
            Holoville.HOTween.HOTween.To(powerUpImage, 0.1f, "color", transparent);
        }
    }
    
    void UpdateFlipX() {
        if(powerUpImage != null && powerUpImage != null) {
            // A local x of 1.5 mirrors both transforms with scale (-1,1,1); x of 0 or less
            // restores (1,1,1).
            if(transform.localPosition.x > 0) {
                Vector3 localScale = new Vector3(-1,1,1);
                transform.localScale = localScale;
                powerUpImage.transform.localScale = localScale;
            } else {
                Vector3 localScale = new Vector3(1,1,1);
                transform.localScale = localScale;
                powerUpImage.transform.localScale = localScale;
            }
        }
    }
    
    // Positon and flip the selector in the middle of the transition
    public void MidTransition() {
        transform.localPosition = nextPos;
        UpdateFlipX();
    }
}
