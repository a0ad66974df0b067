/*
 * Static helpers over a board stored as row-by-column 2D arrays: they accumulate explosion values
 * over orthogonal neighbors, pick random candidate item pieces or jelly spread moves, and list or
 * lazily enumerate pieces, valid squares and neighbors. Every scan runs over indices below numRows
 * and numCols, which must fit the arrays. The jelly picker asks a BoardSkeleton to reject
 * off-board or empty targets before indexing.
 */
using Baklava;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BoardHelper {
	public BoardHelper() {
	}

	/// <summary>
	/// Adds each cell's own explosion value plus those of its up-to-four orthogonal neighbors into
	/// outArray, on top of whatever it already holds. Example: a 3x3 grid with a single 1 at the
	/// center raises the center and its four side cells by 1 and leaves the corners unchanged.
	/// </summary>
	public static void CalculateNeighboringExplosions(int[,] outArray, int[,] explosions, int numRows, int numCols) {
		for (var r = 0; r < numRows; r++) {
			for (var c = 0; c < numCols; c++) {
				foreach (int nI in EffectiveNeighbors(explosions, numRows, numCols, r, c)) {
					outArray[r, c] += nI;
				}
				outArray[r, c] += explosions[r, c];
			}
		}
	}
	
	/// <summary>
	/// Collects every item piece that has no super item and no package, then draws up to
	/// numItemsToPick distinct ones by removing each pick from the pool. With 3 candidates and
	/// numItemsToPick 5 it returns all 3 in random order; with no candidates it returns an empty
	/// list.
	/// </summary>
	public static List<ItemPiece> RandomItemPieceToAddSuperItem(Piece[,] pieces, int numRows, int numCols, int numItemsToPick) {
		List<ItemPiece> list = new List<ItemPiece>(40);
		for (var r = 0; r < numRows; r++) {
			for (var c = 0; c < numCols; c++) {
				var pc = pieces[r, c];
				if (pc != null && pc.pieceType == PieceType.ItemPiece && pc.superItemType == SuperItemType.None
				    && ((ItemPiece)pc).package == null) {
					list.Add((ItemPiece) pc);
				}
			}
		}

		List<ItemPiece> packages = new List<ItemPiece>(numItemsToPick);

		for (int len = list.Count, i = 0; i < numItemsToPick && len > 0; len--, i++) {
			var randInt = UnityEngine.Random.Range(0, len);
			packages.Add(list[randInt]);
			list.RemoveAt(randInt);
		}
		return packages;
	}

	/// <summary>
	/// Uses the same candidate filter as RandomItemPieceToAddSuperItem and returns one random
	/// candidate, or null when none qualify. The loop stops after one draw because list entries are
	/// never null.
	/// </summary>
	public static ItemPiece RandomItemPieceToAddPackage(Piece[,] pieces, int numRows, int numCols) {
		List<ItemPiece> list = new List<ItemPiece>(40);
		for (var r = 0; r < numRows; r++) {
			for (var c = 0; c < numCols; c++) {
				var pc = pieces[r, c];
				if (pc != null && pc.pieceType == PieceType.ItemPiece && pc.superItemType == SuperItemType.None
				    && ((ItemPiece)pc).package == null) {
					list.Add((ItemPiece) pc);
				}
			}
		}

		ItemPiece tile = null;
		for (int len = list.Count; tile == null && len > 0; len--) {
			var randInt = UnityEngine.Random.Range(0, len);
			tile = list[randInt];
			list.RemoveAt(randInt);
		}
		return tile;
	}

	/// <summary>
	/// Pairs a jelly piece with the side it would spread to; a null jelly with Direction.None means
	/// there is no move.
	/// </summary>
	public struct JellyExpansion {
		public Piece jelly;
		public Direction direction;

		public JellyExpansion(Piece jell, Direction dir) {
			direction = dir;
			jelly = jell;
		}
	}

	/// <summary>
	/// Gathers every (jelly, direction) pair whose target is a regular square holding nothing or a
	/// piece that CanBeJellyExpanded, with row+1 as Top and row-1 as Bottom, then picks one pair
	/// uniformly. A jelly with more open sides is therefore likelier to spread. IsRegularSquare is
	/// false for out-of-range indices, so the array reads stay in bounds.
	/// </summary>
	public static JellyExpansion RandomJellyExpansion(Piece[,] pieces, BoardSkeleton skeleton,int numRows, int numCols) {
		List<JellyExpansion> list = new List<JellyExpansion>(9);

		foreach (Piece element in AllPieces(pieces, numRows, numCols, PieceType.JellyPiece)) {
			var row = element.row;
			var col = element.col;

			if (skeleton.IsRegularSquare(row+1, col)) {
				var pc1 = pieces[row+1, col];
				if (pc1 == null || pc1.CanBeJellyExpanded())
					list.Add(new JellyExpansion(element, Direction.Top));
			}

			if (skeleton.IsRegularSquare(row, col+1)) {
				var pc1 = pieces[row, col+1];
				if (pc1 == null || pc1.CanBeJellyExpanded())
					list.Add(new JellyExpansion(element, Direction.Right));
			}

			if (skeleton.IsRegularSquare(row-1, col)) {
				var pc1 = pieces[row-1, col];
				if (pc1 == null || pc1.CanBeJellyExpanded())
					list.Add(new JellyExpansion(element, Direction.Bottom));
			}

			if (skeleton.IsRegularSquare(row, col-1)) {
				var pc1 = pieces[row, col-1];
				if (pc1 == null || pc1.CanBeJellyExpanded())
					list.Add(new JellyExpansion(element, Direction.Left));
			}
		}

		var count = list.Count;
		if (count == 0)
			return new JellyExpansion(null, Direction.None);
		
		return list[UnityEngine.Random.Range(0, count)];
	}
	
	public static List<Piece> AllPiecesList(Piece[,] pieces, int numRows, int numCols) {
		List<Piece> list = new List<Piece>(5);
		for (var r = 0; r < numRows; r++) {
			for (var c = 0; c < numCols; c++) {
				if(pieces[r, c] != null)
					list.Add(pieces[r, c]);
			}
		}
		return list;
	}

	/// <summary>
	/// Only cells marked '.' count here, while BoardSkeleton treats every in-range character except
	/// 'o' as a regular square.
	/// </summary>
	public static List<SquareIndex> AllValidBoardIndices(char[,] skeleton, int numRows, int numCols) {
		List<SquareIndex> list = new List<SquareIndex>(40);
		for (var r = 0; r < numRows; r++) {
			for (var c = 0; c < numCols; c++) {
				if(skeleton[r, c] == '.')
					list.Add(new SquareIndex(r,c));
			}
		}
		return list;
	}

	/// <summary>
	/// For item and product pieces the itemType must also match; for any other pieceType the
	/// itemType argument is ignored.
	/// </summary>
	public static List<Piece> AllPiecesList(Piece[,] pieces, int numRows, int numCols, PieceType pieceType, int itemType) {
		List<Piece> list = new List<Piece>(5);
		Piece pc = null;
		for (var r = 0; r < numRows; r++) {
			for (var c = 0; c < numCols; c++) {
				pc = pieces[r, c];
				if (pc != null && pc.pieceType == pieceType) {
					if (pieceType == PieceType.ItemPiece || pieceType == PieceType.ProductPiece) {
						if (pc.itemType == itemType)
							list.Add(pieces[r, c]);
					}
					else {
						list.Add(pieces[r, c]);
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Lazily yields non-null pieces in row-major order; because the sequence is non-generic, a
	/// caller's foreach casts each item.
	/// </summary>
	public static IEnumerable AllPieces(Piece[,] pieces, int numRows, int numCols) {
		for (var r = 0; r < numRows; r++) {
			for (var c = 0; c < numCols; c++) {
				if (pieces[r, c] != null)
					yield return pieces[r, c];
			}
		}
	}

	public static IEnumerable AllPieces(Piece[,] pieces, int numRows, int numCols, PieceType pieceType) {
		Piece pc = null;
		for (var r = 0; r < numRows; r++) {
			for (var c = 0; c < numCols; c++) {
				pc = pieces[r, c];
				if (pc != null)
					if (pc.pieceType == pieceType)
						yield return pieces[r, c];
			}
		}
	}

	/// <summary>
	/// Yields the values, nulls included, of the up-to-eight surrounding cells in a fixed circular
	/// order starting at the left cell. Cells outside the grid are skipped, so a corner cell yields
	/// 3 values.
	/// </summary>
	public static IEnumerable<T> AllNeighbors<T>(T[,] pieces, int numRows, int numCols, int row, int col) {
		if (col > 0)
			yield return pieces[row, col - 1];
		if (row < numRows-1 && col > 0)
			yield return pieces[row + 1, col - 1];
		if (row < numRows-1)
			yield return pieces[row + 1, col];
		if (row < numRows-1 && col < numCols-1)
			yield return pieces[row + 1, col + 1];
		if (col < numCols-1)
			yield return pieces[row, col + 1];
		if (col < numCols-1 && row > 0)
			yield return pieces[row - 1, col + 1];
		if (row > 0)
			yield return pieces[row - 1, col];
		if (row > 0 && col > 0)
			yield return pieces[row - 1, col - 1];
	}

	/// <summary>
	/// Same as AllNeighbors, but only the four orthogonal cells: left, row+1, right, then row-1.
	/// </summary>
	public static IEnumerable<T> EffectiveNeighbors<T>(T[,] explosions, int numRows, int numCols, int row, int col) {
		if (col > 0)
			yield return explosions[row, col-1];
		if (row < numRows-1)
			yield return explosions[row + 1, col];
		if (col < numCols-1)
			yield return explosions[row, col+1];
		if (row > 0)
			yield return explosions[row - 1, col];
	}
}
