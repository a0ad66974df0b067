/*
 * Drives board input for the spatula, which needs two pieces: savedPiece1 shown by selector and
 * savedPiece2 by selector2. Tapping a selected piece unselects it, unless the tutorial forbids
 * that. Any other tap fills slot 1, then slot 2, then replaces slot 2. After every handled tap the
 * confirm panel shows each slot's sprite or a question mark. Confirm acts only with both slots
 * set: it calls board.UseSpatulaOnPieces, records a stat, clears the slots and finalizes. Cancel
 * clears the slots and finalizes without touching the board.
 */
using UnityEngine;
using Baklava;

public class InputDelegateSpatula : InputDelegate {
    /// <summary>
    /// savedPiece2 is only non-null while savedPiece1 is too, because piece 2 is promoted when
    /// piece 1 is dropped.
    /// </summary>
    private Piece savedPiece1;
    private Piece savedPiece2;
    
    /// <summary>
    /// Set in Init; On_TouchStart uses it, so Init must run before any touch.
    /// </summary>
    private PowerUpConfirm confirmPanel;
    
    public override void Init (Board aBoard, BoardInput aBoardInput, GameObject aSelector, GameObject aSelector2) {
        base.Init(aBoard, aBoardInput, aSelector, aSelector2);
        confirmPanel = GameController.shared.powerUpPanel.confirmPanel.GetComponent<PowerUpConfirm>();
    }
    
    /* Gestures */
    public override void On_TouchStart (Gesture gesture) {
        SquareIndex index = boardInput.ProcessGesture(gesture, false);
        if(savedPiece1 != null && index == savedPiece1.PieceIndex()) {
            if(!IsUnselectAllowedForTutorial()) {
                // Returning here also skips the panel refresh below.
                return;
            }
            // Switch the position of sel1 and sel2
            savedPiece1.RevertSorting();
            selector.GetComponent<PowerUpSelector>().FadeOut();
            savedPiece1.SetMarked(false);
            
            
            // After slot 1 is cleared, the swap moves piece 2 and its selector into slot 1, while
            // slot 2 gets null and the just-faded selector, which the next pick for slot 2 reuses.
            savedPiece1 = null;
            if(savedPiece2 != null) {
                Piece tempPiece = savedPiece2;
                GameObject tempSelector = selector2;
                
                savedPiece2 = savedPiece1;
                selector2 = selector;
                
                savedPiece1 = tempPiece;
                selector = tempSelector;
            }
        }
        else if(savedPiece2 != null && index == savedPiece2.PieceIndex()) {
            if(!IsUnselectAllowedForTutorial()) {
                return;
            }
            savedPiece2.RevertSorting();
            selector2.GetComponent<PowerUpSelector>().FadeOut();
            savedPiece2.SetMarked(false);
            savedPiece2 = null;
        }
        else {
            // The tap is neither selected piece, so it becomes a new pick.
            CallChoosePieceAtIndex(index, true);
        }
        
        GameResources resources = GameResources.shared;

        if(savedPiece1 == null) {
            confirmPanel.SetSpriteSubItem1(null);
        } else {
            int itemType = savedPiece1.itemType;
            // Product pieces look up productSprites and all others pieceSprites, both indexed by
            // itemType; a null sprite shows the slot's question mark.
            Sprite sprite = (savedPiece1.pieceType == PieceType.ProductPiece) ?
                resources.productSprites[itemType] : resources.pieceSprites[itemType];
            
            confirmPanel.SetSpriteSubItem1(sprite);
        }
        
        if(savedPiece2 == null) {
            confirmPanel.SetSpriteSubItem2(null);
        } else {
            int itemType = savedPiece2.itemType;
            Sprite sprite = (savedPiece2.pieceType == PieceType.ProductPiece) ?
                resources.productSprites[itemType] : resources.pieceSprites[itemType];
            
            confirmPanel.SetSpriteSubItem2(sprite);
        }
    }
    
    public override void On_Drag (Gesture gesture) {
    }
    
    public override void On_TouchUp (Gesture gesture) {
    }
    
    public override void On_TouchCancel (Gesture gesture) {
    }
    
    /* Spatula */
    private bool IsIndexValid(SquareIndex index) {
        // Same rule as the other power-ups: in range, occupied, and collectable with power-ups.
        if(board.AreIndicesInRange(index.row, index.column)) {
            Piece piece = board.PieceAtIndex(index);
            if(piece != null) {
                if(piece.isCollectableWithPowerups) {
                    return true;
                }
            }
        }
        
        return false;
    }
    
    public override void ChoosePieceAtIndex(SquareIndex index, bool shouldAnimate) {
        if(IsIndexValid(index)) {
            Vector3 pos = board.PositionForCell(index.row, index.column);
            
            if(savedPiece1 == null) {
                savedPiece1 = board.PieceAtIndex(index);
                savedPiece1.TemporarySort("FrontTextLayer", 11);
                if(shouldAnimate) {
                    selector.GetComponent<PowerUpSelector>().SwitchPosition(pos);
                } else {
                    // The non-animated path places the selector directly, with no fade and no flip
                    // update.
                    selector.transform.localPosition = pos;
                }
                savedPiece1.SetMarked(true);
            } else if(savedPiece2 == null) {
                savedPiece2 = board.PieceAtIndex(index);
                savedPiece2.TemporarySort("FrontTextLayer", 11);
                if(shouldAnimate) {
                    selector2.GetComponent<PowerUpSelector>().SwitchPosition(pos);
                } else {
                    selector2.transform.localPosition = pos;
                }
                savedPiece2.SetMarked(true);
            } else {
                // With both slots full, a new pick replaces only piece 2; piece 1 stays selected.
                savedPiece2.RevertSorting();
                savedPiece2.SetMarked(false);
                
                savedPiece2 = board.PieceAtIndex(index);
                savedPiece2.TemporarySort("FrontTextLayer", 11);
                if(shouldAnimate) {
                    selector2.GetComponent<PowerUpSelector>().SwitchPosition(pos);
                } else {
                    selector2.transform.localPosition = pos;
                }
                savedPiece2.SetMarked(true);
            }
        }
    }
    
    private void RestoreSavedPieceOrder() {
        if(savedPiece1 != null) {
            savedPiece1.RevertSorting();
        }
        if(savedPiece2 != null) {
            savedPiece2.RevertSorting();
        }
    }
    
    public override void On_Confirm() {
        // With fewer than two pieces nothing happens and the mode stays open.
        if(savedPiece1 != null && savedPiece2 != null) {
            // Sorting is reverted before the board moves the pieces.
            RestoreSavedPieceOrder();
            board.UseSpatulaOnPieces(savedPiece1, savedPiece2);
            // Log the coffee/tomato swap
            if(savedPiece1.pieceType == PieceType.ProductPiece && savedPiece2.pieceType == PieceType.ProductPiece) {
                // The stat counts only when both are products and one has item type 0 and the
                // other item type 5.
                if(savedPiece1.itemType == 0 || savedPiece2.itemType == 0) {
                    if(savedPiece1.itemType == 5 || savedPiece2.itemType == 5) {
                        GameController.shared.levelStats.RecordCoffeeTomatoSpatulaSwap();
                    }
                }
            }
            
            if(savedPiece1 != null) {
                savedPiece1.SetMarked(false);
            }
            
            if(savedPiece2 != null) {
                savedPiece2.SetMarked(false);
            }
            
            // Both slots are cleared so the next spatula use starts empty.
            savedPiece1 = null;
            savedPiece2 = null;
            
            boardInput.FinalizeOnConfirm(PowerUpType.Spatula);
            AudioManager audioManager = board.audioManager;
            audioManager.PlaySound(audioManager.powerUpSpatula);
        }
    }
    
    public override void On_Cancel() {
        // Same cleanup as confirm, but the board is untouched.
        RestoreSavedPieceOrder();
        if(savedPiece1 != null) {
            savedPiece1.SetMarked(false);
        }
        
        if(savedPiece2 != null) {
            savedPiece2.SetMarked(false);
        }
        
        savedPiece1 = null;
        savedPiece2 = null;
        
        boardInput.FinalizeOnCancel();
    }
}
