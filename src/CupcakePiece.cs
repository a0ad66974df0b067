/*
 * A board piece that never falls and protects its tile, baking one step for each neighbouring
 * explosion and being collected as a special item once fully baked. Super-item explosions reach an
 * empty override and are ignored. The collecting removal waits 0.75 seconds through Invoke, then
 * hides the background and shadow and runs the base removal with the stored target and callback.
 * Sorting queries and changes act on the cupcake sprite's renderer.
 */
using UnityEngine;
using Baklava;
using Holoville.HOTween;

public class CupcakePiece : Piece
{
    public GameObject background;
    public GameObject shadow;
    public GameObject dustParticle;
    public GameObject starParticle;
    public Animator glowAnimator;
    public GameObject cupcakeSprite;
    
    private Vector3 _collectionTarget;
    private PieceCollected _callback;
    /// <summary>
    /// Runs from 0 up to 3 and is sent to the animator as the BakeState integer.
    /// </summary>
    private int bakeState = 0;
    
    void Awake()
    {
        _fallType = FallType.DoesNotFall;
        _isCollectable = false;
        _isTileProtector = true;
        _isCollectableWithPowerups = false;
        _isCollectableWithSuperItems = false;
    }
    
    protected override void HandleSingleNeighboringExplosionLogical ()
    {
        Bake();
    }
    
    protected override void HandleSingleNeighboringExplosionAnimation ()
    {
        
    }
    
    public override void SuperItemExplosionOccurred (SuperItemType superItemType)
    {
        
    }
    
    private void Bake()
    {
        // Neighbouring explosions one to three raise the state (0→1→2→3). The fourth and any later
        // ones only replay effects and request collection.
        if (bakeState < 3)
        {
            bakeState++;
            animator.SetInteger("BakeState", bakeState);
            GlowAndParticleEffects();
            AudioManager am = UIController.shared.audioManager;
            am.PlaySound(am.cupcakeBake);
        }
        else
        {
            GlowAndParticleEffects();
            GameController.shared.board.SpecialCollectPiece(this, CollectionType.SpecialItemCollect);
            AudioManager am = UIController.shared.audioManager;
            am.PlaySound(am.cupcakeBake);
        }
    }
    
    public bool IsBakedFully()
    {
        return bakeState >= 3;
    }
    
    public override void LoadPiece(PieceDescriptor aDescriptor)
    {
        // Only the descriptor is stored, so bake state always starts at 0.
        descriptor = aDescriptor;
    }
    
    protected override string SortingLayerName ()
    {
        return cupcakeSprite.renderer.sortingLayerName;
    }
    
    protected override int SortingOrder ()
    {
        return cupcakeSprite.renderer.sortingOrder;
    }
    
    protected override void SetSorting (string sortingLayer, int sortingOrder)
    {
        cupcakeSprite.renderer.sortingLayerName = sortingLayer;
        cupcakeSprite.renderer.sortingOrder = sortingOrder;
    }
    
    public override void PlayRemoveAnimation ()
    {
        // The background fades over 0.1 s while the piece shrinks to zero over 0.5 s, and only the
        // scale tween calls RemoveAnimationFinished.
        HOTween.To(background.GetComponent<SpriteRenderer>(), 0.1f,
                   new TweenParms().Prop("color", new Color(1, 1, 1, 0f)).Ease(EaseType.EaseInOutSine));
        
        HOTween.To(transform, 0.5f,
                   new TweenParms().Prop("localScale", new Vector3(0f, 0f, 1)).Ease(EaseType.EaseInOutSine).OnComplete(RemoveAnimationFinished));
    }
    
    private void GlowAndParticleEffects()
    {
        glowAnimator.SetTrigger("Glow");
        dustParticle.SetActive(false);
        // Turning the objects off before on makes them enable again even if they were still active
        // from the last bake.
        dustParticle.SetActive(true);
        
        starParticle.SetActive(false);
        starParticle.SetActive(true);
    }
    
    private void ExecuteRemoveAnimation()
    {
        background.SetActive(false);
        shadow.SetActive(false);
        base.PlayRemoveAnimation(_collectionTarget, _callback);
    }
    
    public override void PlayRemoveAnimation (Vector3 collectionTarget, PieceCollected callback)
    {
        _callback = callback;
        _collectionTarget = collectionTarget;
        // The removal is looked up by method name, so renaming ExecuteRemoveAnimation stops it
        // silently. A second call before it fires overwrites the stored target and callback.
        Invoke("ExecuteRemoveAnimation", 0.75f);
    }
}
