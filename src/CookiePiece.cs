/*
 * A piece that matches, super items and power-ups can never collect; it falls with priority and
 * adds a cookie sound to the base removal animation.
 */
using UnityEngine;
using Baklava;

public class CookiePiece : Piece {
    
    void Awake() {
        base.Awake();
        _isCollectable = false;
        _isCollectableWithSuperItems = false;
        _isCollectableWithPowerups = false;
        _fallType = FallType.Priority;
    }

    public override bool ShouldPriorityFall() {
        // Priority falling applies only until this step's move has been determined.
        return (fallType == FallType.Priority && !currentStepDetermined);
    }
        
    public override void LoadPiece(PieceDescriptor aDescriptor) {
        descriptor = aDescriptor;
        // The base loading is not called; this only stores the descriptor and raises the sorting
        // order.
        renderer.sortingOrder = 1;
    }
    
    public override void PlayRemoveAnimation(Vector3 collectionTarget, PieceCollected callback) {
        base.PlayRemoveAnimation(collectionTarget, callback);
        AudioManager audioManager = UIController.shared.audioManager;
        audioManager.PlaySound(audioManager.cookieCollect);
    }
}
