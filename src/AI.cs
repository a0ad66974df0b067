using UnityEngine;
using System.Collections.Generic;

using Baklava;

	/// <summary>
	/// Finds a chain for a computer-controlled player: first three chainable pieces, otherwise one
	/// product piece per row.
	/// </summary>
	public class AI : MonoBehaviour
	{
		private Board board;
	    int _numRows;
	    int _numCols;
	
	    Piece[,] pieces;

	    public void LoadBoard(Board aBoard)
	    {
	    	board = aBoard;
	        _numRows = board.numRows;
	        _numCols = board.numCols;
	    }

		public List<SquareIndex> FindChain()
		{
			int rows = board.numRows;
			int cols = board.numCols;

			// Works on a copy, because the search sets visited squares to null.
			pieces = (Piece[,])board.pieceScripts.Clone();

			// start with a chain of nothing
			List<SquareIndex> aChain = new List<SquareIndex>();
			List<SquareIndex> moreToLook = new List<SquareIndex>();
			// loop through all of the spaces to see if any curChains are three in a row
			for (int row = 0; row < rows; row++)
			{
				for (int col = 0; col < cols; col++)
				{
					aChain.Clear();
					// empty spot so nothing here
					Piece curPiece = pieces[row,col];
					if (curPiece == null)
					{
						continue;
					}

					// the first one is the current one
					aChain.Add(curPiece.PieceIndex());

					// look at the neighbors
					List<Piece> neighbors = new List<Piece>(BoardHelper.AllNeighbors<Piece>(pieces, _numRows, _numCols, curPiece.row, curPiece.col));
					// Fast path: a piece with two chainable neighbours already makes a chain of
					// three.
					foreach (Piece neighbor in neighbors)
					{
						// if this neighbor is chainable then add it
						if (curPiece.Chainable(neighbor))
						{
							aChain.Add(neighbor.PieceIndex());
							if (aChain.Count >= Constants.MIN_CHAIN)
							{
								break;
							}
						}
					}

					// if the chain is less than the minimum then keep looking for additional pieces
					if (aChain.Count < Constants.MIN_CHAIN)
					{
						// clear the chain
						aChain.Clear();
						//look at the neighbors to see if there are more squares that we can look at
						moreToLook.Add(new SquareIndex(){row = curPiece.row, column = curPiece.col});
						int curType = curPiece.itemType;
						// Queue search from the start square. Visited squares are nulled so they
						// are not added twice.
						while (moreToLook.Count > 0)
						{
							Piece newPiece = board.PieceAtIndex(moreToLook[0]);
							if (!curPiece.Chainable(newPiece))
							{
								moreToLook.RemoveAt(0);
							}
							else
							{
								aChain.Add(moreToLook[0]);
								moreToLook.RemoveAt(0);
								pieces[newPiece.row, newPiece.col] = null;
								List<Piece> moreNeighbors = new List<Piece>(BoardHelper.AllNeighbors<Piece>(pieces, _numRows, _numCols, newPiece.row, newPiece.col));
								foreach (Piece neighbor in moreNeighbors)
								{
									// if this neighbor is chainable then add it
									if (curPiece.Chainable(neighbor))
									{
										moreToLook.Add(new SquareIndex(){row = neighbor.row, column = neighbor.col});
										// Only the first chainable neighbour is queued, so the
										// search follows one path.
										break;
									}
								}
							}
						}
					}
					if (aChain.Count >= Constants.MIN_CHAIN)
					{
						// Setting both indices to their limits ends both loops once a chain is
						// found.
						row = rows;
						col = cols;
					}
				}
			}

			if (aChain.Count < Constants.MIN_CHAIN)
			{
				aChain.Clear();
				// just try to collect some product
				pieces = board.pieceScripts;
				for (int row=0;row<rows;row++)
				{
					for (int col=0;col<cols;col++)
					{
						if ((pieces[row,col] != null) && (pieces[row,col].pieceType == PieceType.ProductPiece))
						{
							aChain.Add(new SquareIndex(row,col));
							// Takes at most one product piece per row.
							break;
						}
					}
				}
				pieces = null;
			}
			
			return aChain;
		}
	}
