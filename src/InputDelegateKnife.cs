/*
 * Drives board input while the knife power-up is active, with one collectable piece selected at a
 * time. The selected piece is lifted to a front sorting layer, marked, and the selector moves onto
 * it. Init preselects the centre cell or, failing that, the first valid cell from the bottom. On
 * confirm, every piece BoardHelper.AllPiecesList returns for the selected piece's piece type and
 * item type is handled. Each collectable one gets a knife animation, and all are collected through
 * the board 0.4 s later. Cancel, or confirm with no selection, undoes the highlight and returns
 * control through boardInput.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Baklava;

public class InputDelegateKnife : InputDelegate {

    /// <summary>
    /// This is the piece currently on the front layer and marked; it must be reverted before it is
    /// replaced or the mode ends.
    /// </summary>
    private Piece savedPiece;
    
    public override void Init (Board aBoard, BoardInput aBoardInput, GameObject aSelector, GameObject aSelector2) {
        base.Init(aBoard, aBoardInput, aSelector, aSelector2);
        
        // Initialize it on the middle piece
        int centerRow = board.numRows/2;
        // Integer division: a 9x9 board gives cell (4,4), and an 8-column board gives column 4,
        // right of the middle.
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
            // Rows are scanned from numRows-1 up to 0, left to right within each row, stopping at
            // the first valid cell; if none is valid, nothing is preselected.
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
        // ProcessGesture maps the touch to a cell; ChoosePieceAtIndex ignores invalid cells, so
        // tapping an empty cell keeps the current selection.
        SquareIndex index = boardInput.ProcessGesture(gesture, false);
        CallChoosePieceAtIndex(index, true);
    }
    
    public override void On_Drag (Gesture gesture) {
    }
    
    public override void On_TouchUp (Gesture gesture) {
    }
    
    public override void On_TouchCancel (Gesture gesture) {
    }
    
    private bool IsIndexValid(SquareIndex index) {
        // A cell is valid only if it is in range, occupied, and its piece is collectable with
        // power-ups.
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
            // The previous piece must be reverted and unmarked before savedPiece is overwritten,
            // or it stays on the front layer.
            RestoreSavedPieceOrder();
            
            if(savedPiece != null) {
                savedPiece.SetMarked(false);
            }
            
            savedPiece = board.PieceAtIndex(index);
            savedPiece.TemporarySort("FrontTextLayer", 11);
            savedPiece.SetMarked(true);
            
            if(shouldAnimate) {
                // The animated switch fades out, moves and fades back in; otherwise the selector
                // jumps and flips at once.
                selector.GetComponent<PowerUpSelector>().SwitchPosition(pos);
            } else {
                selector.GetComponent<PowerUpSelector>().StartAtPosition(pos);
            }
            
            // On_Confirm reads this; it changes only when a valid cell is chosen.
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
        
        // A row of INVALID_INDEX counts as no selection, so confirming falls back to cancel.
        if(selectedIndex.row != Constants.INVALID_INDEX) {
            Piece knifedPiece = board.PieceAtIndex(selectedIndex);
            List<Piece> allPieces = BoardHelper.AllPiecesList(board.pieceScripts, board.numRows, board.numCols, knifedPiece.pieceType, knifedPiece.itemType);
            int totalPieces = allPieces.Count;
            float delay = 0.0f;
            List<SquareIndex> collectIndexList = new List<SquareIndex>(totalPieces);
            for(int i = 0; i < totalPieces; i++) {
                // Only power-up-collectable pieces are animated and collected; each one adds 0.1
                // s, so with 20 pieces the last knife starts at 1.9 s, while collection is
                // scheduled at a fixed 0.4 s.
                if(allPieces[i].isCollectableWithPowerups) {
                    SquareIndex index = allPieces[i].PieceIndex();
                    collectIndexList.Add(index);
                    StartCoroutine(PlayKnifeAnimation(index, delay));
                    delay += 0.1f;
                }
            }    

            StartCoroutine(FinishCollecting(collectIndexList, 0.4f));
            // Achievement
            if(knifedPiece.pieceType == PieceType.ProductPiece && knifedPiece.itemType == 2 && collectIndexList.Count >= 15) {
                BaklavaAchievementManager.shared.ReportAchievement("YOUR_ACHIEVEMENT_ID");
            }
            // This runs before the coroutines finish; they belong to this component and stop if
            // its GameObject is deactivated or it is destroyed first.
            boardInput.FinalizeOnConfirm(PowerUpType.Knife);
        } else {
            On_Cancel();
        }
    }

    IEnumerator PlayKnifeAnimation(SquareIndex knivedIndex, float delay) {
        yield return new WaitForSeconds(delay);
        GameObject knife = (GameObject) Object.Instantiate(GameResources.shared.knifeAnimationPrefab);
        // The knife spawns at the cell's world position, not its local position.
        knife.transform.position = board.GlobalPositionForCell(knivedIndex.row, knivedIndex.column);
        knife.SetActive(true);
        AudioManager audioManager = board.audioManager;
        audioManager.PlaySound(audioManager.powerUpKnife1);
    }

    IEnumerator FinishCollecting(List<SquareIndex> collect, float delay) {
        yield return new WaitForSeconds(delay);
        board.CollectPieces(collect, false, true, 1.5f, 0.1f, CollectionType.PowerUp);
    }
        
    public override void On_Cancel() {
        // Only the highlight is undone here; the board is untouched.
        RestoreSavedPieceOrder();
        if(savedPiece != null) {
            savedPiece.SetMarked(false);
        }
                              
        boardInput.FinalizeOnCancel();
    }
}
