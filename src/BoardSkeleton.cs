/*
 * Builds the board's background from sprite objects parented under skeletonObject. Each regular
 * square gets a checkerboard tile, and each empty square gets inner corners, outer corners and
 * edge segments wherever it borders regular squares. A square is empty when its indices are out of
 * range or its skeleton character is 'o'. Awake takes the shared GameResources, and Start copies
 * the sprites from it before calling ConstructSkeleton, which reads them.
 */
using Baklava;
using UnityEngine;

public class BoardSkeleton : MonoBehaviour {
	public Board board;
	private GameResources resources;
	public GameObject skeletonObject;

	private Sprite square, squareDark, innerCorner, outerCorner,
					segmentLeft, segmentRight, segmentUp, segmentDown;

	/// <summary>
	/// Out-of-range indices count as empty, so neighbors past the edges can be probed without
	/// bounds checks.
	/// </summary>
	public bool IsEmptySquare(int row, int col) {
		return !board.AreIndicesInRange(row, col) || board.skeleton[row, col] == 'o';
	}

	public bool IsRegularSquare(int row, int col) {
		return !IsEmptySquare(row, col);
	}

	/// <summary>
	/// Spawns one prefab object holding its own copy of the sprite under skeletonObject, with the
	/// given local position, z rotation in degrees and scale; the shorter overload uses unit scale.
	/// </summary>
	void AddSprite(Sprite sprite, Vector3 localPosition, float rotation, Vector3 scale) {
		var newObj = (GameObject)Instantiate(resources.spriteObjectPrefab);
		var newSprite = (Sprite)Instantiate(sprite);
		var spriteRenderer = newObj.GetComponent<SpriteRenderer>();
		spriteRenderer.sprite = newSprite;
		newObj.transform.parent = skeletonObject.transform;
		newObj.transform.localPosition = localPosition;
		newObj.transform.localEulerAngles = new Vector3(0, 0, rotation);
		newObj.transform.localScale = scale;
	}

	void AddSprite(Sprite sprite, Vector3 localPosition, float rotation) {
		AddSprite(sprite, localPosition, rotation, new Vector3(1,1,1));
	}

	void ConstructSkeleton() {
		var numRows = board.numRows;
		var numCols = board.numCols;
		var startX = board.startX;
		var startY = board.startY;
		var tab = board.tab;

		// Running from -1 to numRows and from -1 to numCols adds a ring of out-of-range, hence
		// empty, squares, so the border is also drawn around the board's outside.
		for (var r = -1; r < numRows+1; r++) {
			for (var c = -1; c < numCols+1; c++) {

				if (IsRegularSquare(r, c)) {
					Sprite selectedSquare;
					if ((r + c) % 2 == 0)
						selectedSquare = square;
					else
						selectedSquare = squareDark;
					AddSprite(selectedSquare, new Vector3(startX + c * tab, startY + r * tab, 0), 0);
				}
				else if (IsEmptySquare(r, c)) {
					// Index i is a side: 0 is c-1, 1 is r+1, 2 is c+1 and 3 is r-1.
					// visibleSquares[i] marks the corner between sides i and i+1 when both
					// neighbors are regular, and finished[i] records that an inner corner was
					// drawn there.
					var surroundingRegular = new bool[4];
					var visibleSquares = new bool[4];
					var finished = new bool[4];
					// Left
					surroundingRegular[0] = !(c <= 0 || IsEmptySquare(r, c-1));
					// Down
					surroundingRegular[1] = !(r >= numRows-1 || IsEmptySquare(r+1, c));
					// Right
					surroundingRegular[2] = !(c >= numCols-1 || IsEmptySquare(r, c+1));
					// Up
					surroundingRegular[3] = !(r <= 0 || IsEmptySquare(r-1, c));

					for (int i = 0; i < 4; i++) {
						visibleSquares[i] = surroundingRegular[i] && surroundingRegular[(i+1)%4];
						finished[i] = false;
					}

					bool onLeftEdge = false;
					bool onBottomEdge = false;
					bool onRightEdge = false;
					bool onTopEdge = false;

					if (c <= 0) onLeftEdge = true;
					if (c >= numCols-1) onRightEdge = true;
					if (r <= 0) onTopEdge = true;
					if (r >= numRows-1) onBottomEdge = true;

					// Walks the cell's corners: left/r+1, left/r-1, right/r-1, right/r+1, turning
					// the sprite 90 degrees per step. Stepping by tab minus the corner size keeps
					// each sprite flush with the cell edges.
					var cornerSize = innerCorner.bounds.size;

					float width = tab - cornerSize.x;
					float height = tab - cornerSize.y;
					var pos = new Vector3(startX + c * tab - tab/2 + cornerSize.x/2, startY + r * tab + tab/2 - cornerSize.y/2, 0);
					if (visibleSquares[0]) {
						AddSprite(innerCorner, pos, 0);
						finished[0] = true;
					}

					pos.y -= height;
					if (visibleSquares[3]) {
						AddSprite(innerCorner, pos, 90);
						finished[3] = true;
					}

					pos.x += width;
					if (visibleSquares[2]) {
						AddSprite(innerCorner, pos, 180);
						finished[2] = true;
					}

					pos.y += height;
					if (visibleSquares[1]) {
						AddSprite(innerCorner, pos, 270);
						finished[1] = true;
					}

					// An outer corner is drawn where two adjacent sides are both empty but the
					// diagonal square between them is regular, and only when the cell is off the
					// matching edge rows and columns. It follows the same corner walk.
					var outerCornerSize = outerCorner.bounds.size;
					width = tab - outerCornerSize.x;
					height = tab - outerCornerSize.y;
					pos = new Vector3(startX + c * tab - tab/2 + outerCornerSize.x/2, startY + r * tab + tab/2 - outerCornerSize.y/2, 0);
					//left down
					if (!surroundingRegular[0] && !surroundingRegular[1]
					    && !onBottomEdge && !onLeftEdge && IsRegularSquare(r+1, c-1)) {
						AddSprite(outerCorner, pos, 0);
					}

					pos.y -= height;
					if (!surroundingRegular[3] && !surroundingRegular[0]
					    && !onLeftEdge && !onTopEdge && IsRegularSquare(r-1, c-1)) {
						AddSprite(outerCorner, pos, 90);
					}

					pos.x += width;
					if (!surroundingRegular[2] && !surroundingRegular[3]
					    && !onRightEdge && !onTopEdge && IsRegularSquare(r-1, c+1)) {
						AddSprite(outerCorner, pos, 180);
					}

					pos.y += height;
					if (!surroundingRegular[1] && !surroundingRegular[2]
					    && !onBottomEdge && !onRightEdge && IsRegularSquare(r+1, c+1)) {
						AddSprite(outerCorner, pos, 270);
					}

					// Edge segment on the r+1 side, drawn when that neighbor is regular. It spans
					// the tab minus the corners at its two ends, and delta recenters it: with tab
					// 1, a 0.2 corner on the left and none on the right, the span is 0.8 and delta
					// is 0.2+0.4-0.5 = 0.1, so it covers 0.2..1.0 of the cell.
					var segmentDownSize = segmentDown.bounds.size;
					pos.x = startX + c * tab;
					pos.y = startY + r * tab + tab/2 - segmentDownSize.y/2;

					if (surroundingRegular[1]) {
						float length = 0;
						float delta = 0;

						float leftCorner = 0;
						float rightCorner = 0;
						if (visibleSquares[0])
							leftCorner = finished[0] ? cornerSize.x : outerCornerSize.x;
						if (visibleSquares[1])
							rightCorner = finished[1] ? cornerSize.x : outerCornerSize.x;
						length = leftCorner + rightCorner;
						delta = (leftCorner + (tab - length) / 2f) - tab/2;

						AddSprite(segmentDown, new Vector3(pos.x + delta, pos.y, pos.z), 0,
							new Vector3((tab - length) / segmentDownSize.x, 1, 1));
					}

					// Up
					var segmentUpSize = segmentUp.bounds.size;
					// Moves from the r+1 edge to the r-1 edge, offsetting by half of each
					// segment's height; y scale -1 mirrors the sprite, and its end corners come
					// from sides 3 and 2.
					pos.y -= tab - segmentUp.bounds.size.y/2 - segmentDown.bounds.size.y /2;

					if (surroundingRegular[3]) {
						float length = 0;
						float delta = 0;

						float leftCorner = 0;
						float rightCorner = 0;
						if (visibleSquares[3])
							leftCorner = finished[3] ? cornerSize.x : outerCornerSize.x;
						if (visibleSquares[2])
							rightCorner = finished[2] ? cornerSize.x : outerCornerSize.x;
						length = leftCorner + rightCorner;
						delta = (leftCorner + (tab - length) / 2f) - tab/2;

						AddSprite(segmentUp, new Vector3(pos.x + delta, pos.y, pos.z), 0,
							new Vector3((tab - length) / segmentUpSize.x, -1, 1));
					}

					// Left
					var segmentLeftSize = segmentLeft.bounds.size;
					// Draws segmentLeft along the +x edge when side 2 is regular, sized to fit
					// between corners 1 and 2; delta works out to (rightCorner - leftCorner)/2.
					pos.x = startX + c * tab + tab/2 - segmentLeftSize.x/2;
					pos.y = startY + r * tab;
					if (surroundingRegular[2]) {
						float length = 0;
						float delta = 0;

						float leftCorner = 0;
						float rightCorner = 0;
						if (visibleSquares[1])
							leftCorner = finished[1] ? cornerSize.x : outerCornerSize.x;
						if (visibleSquares[2])
							rightCorner = finished[2] ? cornerSize.x : outerCornerSize.x;
						length = leftCorner + rightCorner;
						delta = (rightCorner + (tab - length) / 2f) - tab/2;

						AddSprite(segmentLeft, new Vector3(pos.x, pos.y + delta, pos.z), 0,
							new Vector3(1, (tab - length) / segmentLeftSize.y, 1));
					}

					// Right
					var segmentRightSize = segmentRight.bounds.size;
					// The same on the -x edge when side 0 is regular, using x scale -1 and corners
					// 0 and 3; pos.y is still the cell center set above.
					pos.x = startX + c * tab - tab/2 + segmentRightSize.x/2;

					if (surroundingRegular[0]) {
						float length = 0;
						float delta = 0;

						float leftCorner = 0;
						float rightCorner = 0;
						if (visibleSquares[0])
							leftCorner = finished[0] ? cornerSize.x : outerCornerSize.x;
						if (visibleSquares[3])
							rightCorner = finished[3] ? cornerSize.x : outerCornerSize.x;
						length = leftCorner + rightCorner;
						delta = (rightCorner + (tab - length) / 2f) - tab/2;

						AddSprite(segmentRight, new Vector3(pos.x, pos.y + delta, pos.z), 0,
							new Vector3(-1, (tab - length) / segmentRightSize.y, 1));

					}
				}
			}
		}
	}

	void Awake() {
		resources = GameResources.shared;
	}

	void Start () {
		square = resources.square;
		squareDark = resources.squareDark;
		innerCorner = resources.innerCorner;
		outerCorner = resources.outerCorner;
		segmentLeft = resources.segmentLeft;
		segmentRight = resources.segmentRight;
		segmentUp = resources.segmentUp;
		segmentDown = resources.segmentDown;
		ConstructSkeleton();
	}
}
