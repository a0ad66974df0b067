/*
 * Builds and removes bottle items on the board. BottleWithType instantiates the shared
 * small-bottle prefab and sizes the bottle from its type. Both removal animations end in
 * RemoveAnimationFinished, which fires the stored CollectionComplete callback and then destroys
 * the object: one fades the sprite out, the other flies it along a PathTween to a target.
 */
using UnityEngine;
using Holoville.HOTween;
using Baklava;

public class Bottle : GameItem {
    
    public BottleType bottleType;
    public GameObject spriteObject;
    
    /// <summary>
    /// Row and column stay -1 until the bottle is placed.
    /// </summary>
    public int row = -1;
    public int col = -1;
    /// <summary>
    /// Width and height stay -1 unless LoadBottleType matches one of its two cases.
    /// </summary>
    public int width = -1;
    public int height = -1;
    
    public static Bottle BottleWithType(BottleType bottleType) {
        GameResources resources = GameResources.shared;
        GameObject bottleObj = (GameObject) Object.Instantiate(resources.smallBottlePrefab);
        // The prefab must carry a Bottle component, or GetComponent returns null and the next call
        // throws.
        Bottle bottle = bottleObj.GetComponent<Bottle>();
        bottle.LoadBottleType(bottleType);
        return bottle;
    }
    
    public bool IsBlockedByPiece(Piece piece) {
        // Only ice and jelly pieces block; a null piece never does.
        return piece != null && (piece.pieceType == PieceType.IcePiece || piece.pieceType == PieceType.JellyPiece);
    }
    
    public void LoadBottleType(BottleType bottleType) {
        switch(bottleType) {
            case BottleType.SmallHorizontal:
                width = 2;
                height = 1;
                // Rotate is relative to the current rotation, so loading SmallHorizontal twice
                // turns the sprite 180 degrees in total.
                spriteObject.transform.Rotate(new Vector3(0,0,-90.0f));
                break;
            case BottleType.SmallVertical:
                width = 1;
                height = 2;
                break;
        }
    }
    
    public virtual void PlayRemoveAnimation() {
        SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
        // Alpha goes to 0 over 0.5 s while the sound plays at once; destruction waits for the
        // tween's OnComplete.
        HOTween.To(spriteRenderer, 0.5f, new TweenParms()
                   .Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f))
                   .Ease(EaseType.EaseInOutSine)
                   .OnComplete(RemoveAnimationFinished)
        );
        AudioManager audioManager = UIController.shared.audioManager;
        audioManager.PlaySound(audioManager.bottle);
    }
    
    public virtual void PlayRemoveAnimation(Vector3 collectionTarget, PieceCollected callback) {
        SpriteRenderer spriteRenderer = spriteObject.GetComponent<SpriteRenderer>();
        if(spriteRenderer != null) {
            // Sorting order 1 keeps the flying bottle drawn above items at the default order 0.
            spriteRenderer.sortingOrder = 1;
        }
        PathTween pathTween = gameObject.GetComponent<PathTween>();
        pathTween.Init(collectionTarget);
        pathTween.enabled = true;
        // The tween must not destroy the object itself, because RemoveAnimationFinished must still
        // fire the callback before destroying it.
        pathTween.destroyOnComplete = false;
        pathTween.On_AnimationComplete += RemoveAnimationFinished;
        // The callback is stored before the path completes, so RemoveAnimationFinished can find
        // it.
        CollectionComplete = callback;
        AudioManager audioManager = UIController.shared.audioManager;
        audioManager.PlaySound(audioManager.bottle);
    }
    
    public void RemoveAnimationFinished() {
        if(CollectionComplete != null) {
            // The callback runs before Destroy, and Unity destroys the object at the end of the
            // frame, so the callback can still read this bottle.
            CollectionComplete(this);
        }
        Destroy(gameObject);
    }
}
