/*
 * Drives board input for the sponge power-up. It selects one collectable piece the same way the
 * knife does: front-layer highlight, mark and selector, with the centre or lowest valid cell
 * preselected in Init. Confirm collects every power-up-collectable piece in the selected piece's
 * row. A sponge animation spawns beside the row, and the board collects the pieces 0.125 s later
 * through a coroutine. Cancel, or confirm with no selection, undoes the highlight and hands
 * control back through boardInput.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Baklava;

public class InputDelegateSponge : InputDelegate {
    
    /// <summary>
    /// The piece currently lifted and marked; reverted before replacement and on leaving.
    /// </summary>
    private Piece savedPiece;
    
    public override void Init (Board aBoard, BoardInput aBoardInput, GameObject aSelector, GameObject aSelector2) {
        base.Init(aBoard, aBoardInput, aSelector, aSelector2);
        
        // Initialize it on the middle piece
        int centerRow = board.numRows/2;
        // Integer division: a 7x9 board starts at row 3, column 4.
        int centerCol = board.numCols/2;
        
        SquareIndex centerIndex;
        centerIndex.row = centerRow;
        centerIndex.column = centerCol;
        
        if(IsIndexValid(centerIndex)) {
            CallChoosePieceAtIndex(centerIndex, false);
        }
        else {
            // Search for the lowest possible index
            int numCols = board.numCols;
            // The bottom row is scanned first, each row left to right, and scanning stops at the
            // first valid cell.
            for(int row = board.numRows - 1; row >= 0; row--) {
                for(int col = 0; col < numCols; col++) {
                    centerIndex.row = row;
                    centerIndex.column = col;
                    if(IsIndexValid(centerIndex)) {
                        CallChoosePieceAtIndex(centerIndex, false);
                        return;
                    }
                }
            }
        }
    }
    
    /* Gestures */
    public override void On_TouchStart (Gesture gesture) {
        SquareIndex index = boardInput.ProcessGesture(gesture, false);
        // Invalid cells are ignored in ChoosePieceAtIndex, so the selection stays where it was.
        CallChoosePieceAtIndex(index, true);
    }
    
    public override void On_Drag (Gesture gesture) {
    }
    
    public override void On_TouchUp (Gesture gesture) {
    }
    
    public override void On_TouchCancel (Gesture gesture) {
    }
    
    private bool IsIndexValid(SquareIndex index) {
        // Valid means in range, occupied, and collectable with power-ups.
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
            // The old piece is reverted and unmarked before savedPiece changes, so it does not
            // stay on the front layer.
            RestoreSavedPieceOrder();
            
            if(savedPiece != null) {
                savedPiece.SetMarked(false);
            }
            
            savedPiece = board.PieceAtIndex(index);
            savedPiece.TemporarySort("FrontTextLayer", 11);
            savedPiece.SetMarked(true);
            
            if(shouldAnimate) {
                selector.GetComponent<PowerUpSelector>().SwitchPosition(pos);
            } else {
                selector.GetComponent<PowerUpSelector>().StartAtPosition(pos);
            }
            
            // Only a valid choice updates selectedIndex, which On_Confirm reads.
            selectedIndex = index;
        }
    }
    
    private void RestoreSavedPieceOrder() {
        if(savedPiece != null) {
            savedPiece.RevertSorting();
        }
    }

    public override void On_Confirm() {
        RestoreSavedPieceOrder();
        if(savedPiece != null) {
            savedPiece.SetMarked(false);
        }
        
        // A row of INVALID_INDEX counts as no selection, so confirming cancels instead.
        if(selectedIndex.row != Constants.INVALID_INDEX) {
            // A row never holds more than numCols cells, so the list never needs to grow.
            List<SquareIndex> collectIndexList = new List<SquareIndex>(board.numCols);
            
            int numCols = board.numCols;
            int selectedRow = selectedIndex.row;
            // Populate the collect index list with a single row of non-blocked pieces
            for(int i = 0; i < numCols; i++) {
                SquareIndex index = new SquareIndex(selectedRow, i);
                Piece piece = board.PieceAtIndex(index);
                // Empty and non-collectable cells are skipped: a 9-column row with one empty cell
                // gives 8 indices.
                if(piece != null && piece.isCollectableWithPowerups) { 
                    collectIndexList.Add(new SquareIndex(selectedRow, i));
                }
            }
            
            GameObject spongeAnimation = (GameObject) Object.Instantiate(GameResources.shared.spongeAnimationPrefab);
            // Column -1, one column before the first, is passed as the cell for the animation's
            // position.
            spongeAnimation.transform.position = board.GlobalPositionForCell(selectedRow, -1);
            spongeAnimation.SetActive(true);
            // FinalizeOnConfirm runs right after, before the delayed collection happens.
            StartCoroutine(FinishCollectingPieces(collectIndexList));
            boardInput.FinalizeOnConfirm(PowerUpType.Sponge);
            AudioManager audioManager = board.audioManager;
            audioManager.PlaySound(audioManager.powerUpSponge);
        } else {
            On_Cancel();
        }
    }
    
    public IEnumerator FinishCollectingPieces(List<SquareIndex> collect) {
        // Collection waits 0.125 s after confirm, using the list built in On_Confirm.
        yield return new WaitForSeconds(0.125f);
        board.CollectPieces(collect, false, false, 1.5f, 0.075f, CollectionType.PowerUp);
    }
        
    public override void On_Cancel() {
        // Only the highlight is undone; no pieces are collected.
        RestoreSavedPieceOrder();
        if(savedPiece != null) {
            savedPiece.SetMarked(false);
        }
                              
        boardInput.FinalizeOnCancel();
    }
}
