/*
 * Defines the shared value types and static helpers used across the game: descriptors for tiles
 * and pieces, a row and column square index with eight-way direction logic, and utility, store,
 * layer, tag, scene and constant classes. SquareIndex and the direction checks in Functions share
 * one grid convention, where Top raises the row and Right raises the column. Choosing a super item
 * runs from a swipe's final direction and the chain length into a SuperItemType, which the
 * SuperItemTypeIncludes checks then split back into the lines it covers. The other helpers are
 * stateless wrappers over Unity transforms, renderers, the main camera, buttons and TextMeshPro
 * text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Baklava {

	/// <summary>
	/// Plain value pair, where numLayers defaults to 1 when the constructor gets only a tile type.
	/// </summary>
	public struct TileDescriptor {
		public TileType tileType;
		public int numLayers;

		public TileDescriptor (TileType aTileType, int aNumLayers = 1)
		{
			tileType = aTileType;
			numLayers = aNumLayers;
		}
	}

	/// <summary>
	/// Each constructor assigns every field, as a struct constructor must. Fields a caller leaves
	/// out fall back to one layer, no super item, not mother, not dynamic and not restricted, with
	/// itemType -1 where no item type is given.
	/// </summary>
	public struct PieceDescriptor {
		public PieceType pieceType;
		public SuperItemType superItemType;
		public int itemType;
		public bool isMother;
		public int numLayers;
		public bool isDynamic;
		public bool isRestricted;

		/// <summary>
		/// Only this overload takes a layer count, and LoadLevel uses it to carry a to-go count in
		/// numLayers.
		/// </summary>
		public PieceDescriptor (PieceType aPieceType, SuperItemType aSuperItemType, int anItemType, bool anIsMother, int layers)
		{
			pieceType = aPieceType;
			superItemType = aSuperItemType;
			itemType = anItemType;
			isMother = anIsMother;
			numLayers = layers;
			isDynamic = false;
			isRestricted = false;
		}

		public PieceDescriptor (PieceType aPieceType, SuperItemType aSuperItemType, int anItemType, bool anIsMother)
		{
			pieceType = aPieceType;
			superItemType = aSuperItemType;
			itemType = anItemType;
			isMother = anIsMother;
			numLayers = 1;
			isDynamic = false;
			isRestricted = false;
		}

		public PieceDescriptor (PieceType aPieceType, SuperItemType aSuperItemType, int anItemType)
		{
			pieceType = aPieceType;
			superItemType = aSuperItemType;
			itemType = anItemType;
			isMother = false;
			numLayers = 1;
			isDynamic = false;
			isRestricted = false;
		}

		public PieceDescriptor (PieceType aPieceType, int anItemType)
		{
			pieceType = aPieceType;
			itemType = anItemType;
			superItemType = SuperItemType.None;
			isMother = false;
			numLayers = 1;
			isDynamic = false;
			isRestricted = false;
		}

		public PieceDescriptor (PieceType aPieceType)
		{
			pieceType = aPieceType;
			superItemType = SuperItemType.None;
			itemType = -1;
			isMother = false;
			numLayers = 1;
			isDynamic = false;
			isRestricted = false;
		}

		public PieceDescriptor (PieceType aPieceType, bool anIsMother)
		{
			pieceType = aPieceType;
			superItemType = SuperItemType.None;
			itemType = -1;
			isMother = anIsMother;
			numLayers = 1;
			isDynamic = false;
			isRestricted = false;
		}
	}

	/// <summary>
	/// Grid coordinate where row grows toward Top and column grows toward Right, which
	/// ApplyDirection and DirectionTowards both assume.
	/// </summary>
	public struct SquareIndex {
		public int row;
		public int column;

		public SquareIndex(int r, int c)
		{
			row = r;
			column = c;
		}

		/// <summary>
		/// Moves this index one step in place, and Direction.None or any unlisted value leaves it
		/// unchanged. Because it changes the struct itself, calling it on a copy changes only that
		/// copy.
		/// </summary>
		public void ApplyDirection(Direction direction) 
		{
			switch (direction) {
			default:
				break;
			case Direction.Left:
				column -= 1;
				break;
			case Direction.TopLeft:
				column -= 1;
				row += 1;
				break;
			case Direction.Top:
				row += 1;
				break;
			case Direction.TopRight:
				row += 1;
				column += 1;
				break;
			case Direction.Right:
				column += 1;
				break;
			case Direction.BottomRight:
				column += 1;
				row -= 1;
				break;
			case Direction.Bottom:
				row -= 1;
				break;
			case Direction.BottomLeft:
				row -= 1;
				column -= 1;
				break;
			}
		}

		/// <summary>
		/// Returns a direction only when the target lies on one of the eight straight or diagonal
		/// lines from this square, at any distance. Otherwise, and for the same square, it returns
		/// None. For example, from (2,2) to (5,5) both differences are 3, giving TopRight, while
		/// from (2,2) to (4,3) the differences are 1 column and 2 rows, giving None.
		/// </summary>
		public Direction DirectionTowards(SquareIndex square)
		{
			int diffC = square.column - this.column;
			int diffR = square.row - this.row;
			if (diffC < 0) {
				if (diffR == diffC) {
					return Direction.BottomLeft;
				} else if (diffR == 0) {
					return Direction.Left;
				} else if (diffR == -diffC) {
					return Direction.TopLeft;
				} else {
					return Direction.None;
				}
			} else if (diffC == 0) {
				if (diffR < 0) {
					return Direction.Bottom;
				} else if (diffR == 0) {
					return Direction.None;
				} else {
					return Direction.Top;
				}
			} else if (diffC > 0) {
				if (diffR == -diffC) {
					return Direction.BottomRight;
				} else if (diffR == 0) {
					return Direction.Right;
				} else if (diffR == diffC) {
					return Direction.TopRight;
				} else {
					return Direction.None;
				}
			} else {
				return Direction.None;
			}
		}

		/// <summary>
		/// Compares by row and column only, and != is written as the exact negation of this test.
		/// </summary>
		public static bool operator ==(SquareIndex s1, SquareIndex s2) 
		{
			return (s1.row == s2.row && s1.column == s2.column);
		}

		public static bool operator !=(SquareIndex s1, SquareIndex s2) 
		{
			return (s1.row != s2.row || s1.column != s2.column);
		}
	}

	// So, I'm not sure if this is a common or a weird practice, but I 
	// find it useful.  I like to write a group of functions that I think
	// of as "utility" - end up being used all over the place which are 
	// not members of any class - the 'Functions' class is a place I put
	// them.
	internal class Functions
	{
		// Using a fancy O(n) Fisher-Yates Shuffle to shuffle a List 
		// http://www.codinghorror.com/blog/2007/12/the-danger-of-naivete.html
		// http://en.wikipedia.org/wiki/Fisher-Yates_shuffle
		public static void Shuffle<T>(List<T> list) 
		{
			System.Random _random = new System.Random();
			int n = list.Count;
			// Random.Next(n+1) picks k from 0 to n inclusive, so an element may stay where it is.
			// Lists with zero or one element pass through unchanged.
			while (n > 1) {
				n--;
				int k = _random.Next(n+1);
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
		}

		/// <summary>
		/// Copies the parent, local position and local scale from the placeholder so the target
		/// takes its slot in the same hierarchy. Rotation is not copied.
		/// </summary>
		public static void EqualizeToPlaceholder(Transform target, Transform placeholder) 
		{
			target.parent = placeholder.parent;
			target.localPosition = placeholder.localPosition;
			target.localScale = placeholder.localScale;
		}

		/// <summary>
		/// Same as the two-argument overload, but shifts the local position by offset, which is
		/// given in the parent's local space.
		/// </summary>
		public static void EqualizeToPlaceholder(Transform target, Transform placeholder, Vector3 offset) 
		{
			target.parent = placeholder.parent;
			target.localPosition = placeholder.localPosition + offset;
			target.localScale = placeholder.localScale;
		}

		/// <summary>
		/// Copies both the sorting order and the sorting layer so the target draws at the same
		/// depth as the source.
		/// </summary>
		public static void EqualizeSortingToPlaceholder(Renderer target, Renderer source) 
		{
			target.sortingOrder = source.sortingOrder;
			target.sortingLayerID = source.sortingLayerID;
		}

		public static bool IsHorizontal(Direction direction) 
		{
			return (direction == Direction.Left || direction == Direction.Right);
		}

		public static bool IsVertical(Direction direction) 
		{
			return (direction == Direction.Top || direction == Direction.Bottom);
		}


		public static bool IsDiagonal(Direction direction) 
		{
			return (direction == Direction.TopRight ||
			        direction == Direction.BottomRight ||
			        direction == Direction.BottomLeft ||
			        direction == Direction.TopLeft);
		}

		/// <summary>
		/// Positive slope means the row rises with the column (TopRight) or both fall (BottomLeft),
		/// following SquareIndex's grid.
		/// </summary>
		public static bool IsDiagonalPositiveSlope(Direction direction) 
		{
			return (direction == Direction.TopRight || direction == Direction.BottomLeft);
		}

		public static bool IsDiagonalNegativeSlope(Direction direction) 
		{
			return (direction == Direction.TopLeft || direction == Direction.BottomRight);
		}

		/// <summary>
		/// Chooses by chain length first and direction second. Below 9 the result follows the
		/// swipe's axis, 9 to 11 gives the full diagonal or full straight set, and 12 or more gives
		/// Full. For example, a chain of 10 ending on TopRight gives DiagonalFull, and a chain of 5
		/// with Direction.None keeps None.
		/// </summary>
		public static SuperItemType SuperItemTypeForFinalSwipeDirection(Direction swipeDir, int chainLength)
		{
			// init with this value
			SuperItemType returnType = SuperItemType.None;

			if (chainLength < 9) {
				if (IsHorizontal(swipeDir)) {
					returnType = SuperItemType.StraightHorizontal;
				} else if (IsVertical(swipeDir)) {
					returnType = SuperItemType.StraightVertical;
				} else if (IsDiagonalPositiveSlope(swipeDir)) {
					returnType = SuperItemType.DiagonalPositiveSlope;
				} else if (IsDiagonalNegativeSlope(swipeDir)) {
					returnType = SuperItemType.DiagonalNegativeSlope;
				}
			} else if (chainLength < 12) {
				if (IsDiagonal(swipeDir)) {
					returnType = SuperItemType.DiagonalFull;
				} else {
					returnType = SuperItemType.StraightFull;
				}
			} else {
				returnType = SuperItemType.Full;
			}

			return returnType;
		}

		/// <summary>
		/// Across the four Includes checks, StraightFull covers horizontal and vertical,
		/// DiagonalFull covers both diagonals, and Full covers all four lines.
		/// </summary>
		public static bool SuperItemTypeIncludesHorizontal(SuperItemType superItemType) 
		{
			return (superItemType == SuperItemType.StraightHorizontal ||
				superItemType == SuperItemType.StraightFull || 
				superItemType == SuperItemType.Full);
		}

		public static bool SuperItemTypeIncludesVectical(SuperItemType superItemType) 
		{
			return (superItemType == SuperItemType.StraightVertical ||
				superItemType == SuperItemType.StraightFull || 
				superItemType == SuperItemType.Full);
		}

		public static bool SuperItemTypeIncludesDiagonalPositiveSlope(SuperItemType superItemType) 
		{
			return (superItemType == SuperItemType.DiagonalPositiveSlope ||
			        superItemType == SuperItemType.DiagonalFull || 
				superItemType == SuperItemType.Full);
		}

		public static bool SuperItemTypeIncludesDiagonalNegativeSlope(SuperItemType superItemType) 
		{
			return (superItemType == SuperItemType.DiagonalNegativeSlope ||
			        superItemType == SuperItemType.DiagonalFull || 
				superItemType == SuperItemType.Full);
		}



		/// <summary>
		/// GetComponentsInChildren without includeInactive finds buttons only on active objects, go
		/// itself included. Buttons under inactive children keep their current enabled state.
		/// </summary>
		public static void SetTouchInputEnabled(GameObject go, bool touchInputEnabled)
		{
			foreach (UnityEngine.UI.Button button in go.GetComponentsInChildren<UnityEngine.UI.Button>()) {
				button.enabled = touchInputEnabled;
			}
		}

		/// <summary>
		/// Has the same effect as SetTouchInputEnabled, with the arguments in the other order.
		/// </summary>
		public static void EnableButtonInput(bool touchInputEnabled, GameObject target) 
		{
			foreach (UnityEngine.UI.Button button in target.GetComponentsInChildren<UnityEngine.UI.Button>()) {
				button.enabled = touchInputEnabled;
			}
		}

		public static Vector2 GetWorldSize() 
		{	
			// c.orthographicSize is the amount of world-space the camera can see from
			//  the center of the camera to the top of the camera's frustrum
			float ySize = (Camera.main.orthographicSize * 2.0f);
			// Width follows from the aspect ratio. For example, orthographicSize 5 on a 1920 by
			// 1080 screen gives ySize 10 and xSize about 17.78 world units.
			float xSize = ySize * (float)Screen.width / (float)Screen.height;
			
			Vector2 screenSize = new Vector2(xSize, ySize);

			return screenSize;
		}

		public static long GetGMTInSeconds() 
		{
			// Gives seconds since the Unix epoch in UTC, and the cast to long drops the fractional
			// part.
			TimeSpan t = DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			return (long)(t.TotalSeconds);
		}

		/// <summary>
		/// Wraps the text in a TextMeshPro rich-text color tag, with a short hex opening tag closed
		/// by &lt;/color&gt;.
		/// </summary>
		public static string MakeYellow(string text) 
		{
			return "<#ffe614>" + text + "</color>";
		}

		/// <summary>
		/// ForceMeshUpdate rebuilds textInfo so the line data matches the current text before it is
		/// read. The result is the largest right edge among the lines' extents, in the text's local
		/// units before any transform scale.
		/// </summary>
		public static float GetTextWidth(TMPro.TextMeshPro text)
		{
			float width = 0.0f;

			text.ForceMeshUpdate();

			foreach (TMPro.LineInfo info in text.textInfo.lineInfo) {
				float lineWidth = info.lineExtents.max.x;
				
				if (lineWidth > width) {
					width = lineWidth;
				}
			}

			return width;
		}

		/// <summary>
		/// Returns a uniform scale that keeps the text within maxWidth. It is defaultScale when the
		/// text already fits, otherwise maxWidth divided by the unscaled width. For example, width
		/// 4, maxWidth 3 and defaultScale 1 give 0.75. With defaultScale 0.5 the scaled width of 2
		/// fits, so 0.5 is kept.
		/// </summary>
		public static float GetTextScale(TMPro.TextMeshPro text, float maxWidth, float defaultScale)
		{		
			float width = Functions.GetTextWidth(text);

			// if there's no text, the width damn well better be 0.0f
			if (width == 0) {
				return defaultScale;
			}

			return ((width * defaultScale) > maxWidth)?
				maxWidth / width:
				defaultScale;
		}

		public static void FitTextToWidth(TMPro.TextMeshPro text, float maxWidth, float defaultScale)
		{		
			float scale = Functions.GetTextScale(text, maxWidth, defaultScale);

			// Applies the scale to x and y only and keeps z at 1.
			text.transform.localScale = new Vector3(scale, scale, 1.0f);
		}

		/// <summary>
		/// Reuses a BLocalizeTMPro already on the target or adds one, so repeated calls do not
		/// stack components, then points it at the given term.
		/// </summary>
		public static void LocalizeTextMeshPROObject(GameObject target, string term)
		{
			BLocalizeTMPro bl = target.GetComponent<BLocalizeTMPro>();

			if (bl == null) {
				bl = target.AddComponent<BLocalizeTMPro>();
			}

			bl.UpdateStringKey(term);
		}

		public static void OpenLink(string link) {		
			Application.OpenURL(link);
		}

		/// <summary>
		/// Returns null for a null item. When the item's ISO currency symbol is JPY in any letter
		/// case, the result is the yen sign followed by the local price. All other items use the
		/// localized price string as given.
		/// </summary>
		public static string PriceTextForUnibillItem(PurchasableItem item)
		{
			string priceText = null;

			if (item != null) {
				if ((item.isoCurrencySymbol == "JPY") || (item.isoCurrencySymbol.ToLowerInvariant() == "jpy") ){
					priceText = "¥" + item.priceInLocalCurrency;
				} else {
					priceText = item.localizedPriceString;
				}
			}


			return priceText;
		}

	} // END CLASS Functions

	/// <summary>
	/// Holds the store product identifiers and maps them to yen amounts, or to them from short
	/// virtual item codes.
	/// </summary>
	internal class IAPS
	{
		public const string ExtraMiniCoinPackId	= "com.duellogames.baklava.xmcoin";
		public const string MiniCoinPackId 	= "com.duellogames.baklava.mcoin";
		public const string LargeCoinPackId	= "com.duellogames.baklava.lcoin";
		public const string ExtraLargeCoinPackId	= "com.duellogames.baklava.xlcoin";
		public const string StarterPackOneId	= "com.duellogames.baklava.sp1";
		public const string StarterPackTwoId	= "com.duellogames.baklava.sp2";

		/// <summary>
		/// Returns a fixed yen amount for each listed product id, and -1 for any other id.
		/// </summary>
		public static int YensForUnibillId(string unibillId)
		{
			int numYens = -1;

			if (unibillId == IAPS.ExtraMiniCoinPackId) {
				numYens = 120;
			} else if (unibillId == IAPS.MiniCoinPackId) {
				numYens = 600;
			} else if (unibillId == IAPS.LargeCoinPackId) {
				numYens = 1200;
			} else if (unibillId == IAPS.ExtraLargeCoinPackId) {
				numYens = 6000;
			} else if (unibillId == IAPS.StarterPackOneId) {
				numYens = 120;
			} else if (unibillId == IAPS.StarterPackTwoId) {
				numYens = 240;
			}

			return numYens;
		}

		/// <summary>
		/// Maps each of the six short codes to its product id, and unknown codes return
		/// String.Empty.
		/// </summary>
		public static string UnibillIdForVirtualItemShortCode(string visc)
		{
			if (visc == "HC1") {
				return ExtraMiniCoinPackId;
			} else if (visc == "HC2") {
				return MiniCoinPackId;
			} else if (visc == "HC3") {
				return LargeCoinPackId;
			} else if (visc == "HC4") {
				return ExtraLargeCoinPackId;
			} else if (visc == "SP1") {
				return StarterPackOneId;
			} else if (visc == "SP2") {
				return StarterPackTwoId;
			}

			return String.Empty;
		}
		
		/// <summary>
		/// True only for the two starter pack ids.
		/// </summary>
		public static bool IsStarterPack(string itemId) {
			return (itemId == StarterPackOneId || itemId == StarterPackTwoId);
		}
	}

	/// <summary>
	/// Integer layer numbers, kept apart from the string names in Layers.
	/// </summary>
	internal class CameraLayers {
		public const int Default = 0;
		public const int UI = 5;
		public const int TutorialMask = 8;
		public const int FrontUI = 9;

	}
	
	internal class Layers
	{
		public const string BackgroundLayer = "Background";
		public const string PanelLayer = "PanelLayer";
		public const string BoardLayer = "Default";
		public const string GameUILayer = "GameUILayer";
		public const string UILayer = "UILayer";
		public const string PopupLayer = "PopupLayer";
		public const string TutorialLayer = "TutorialLayer";
		public const string FrontUI = "FrontUI";
	} // END CLASS Layers


	
	
	
	internal class Tags
	{
		public const string LevelButtonsParent = "LevelButtonsParent";
		public const string UICamera = "UICamera";
		public const string MainCamera = "MainCamera";
		public const string GameController = "GameController";

	} // END CLASS Tags

	/// <summary>
	/// Integer scene numbers, where None is -1 for no scene.
	/// </summary>
	internal class Scenes
	{
		public const int Moot = 0;
		public const int Entry = 1;
		public const int Map = 2;
		public const int Game = 3;
		public const int Intro = 4;
		public const int None = -1;

	} // END CLASS Scenes





	internal class Constants
	{
		/// <summary>
		/// Marks an unset square; LevelDataCore starts a tutorial step's selected item at this
		/// value for both row and column.
		/// </summary>
		public const int INVALID_INDEX = -1;
		/// <summary>
		/// Lists the five power-up types in a fixed order.
		/// </summary>
		public static PowerUpType[] AllPowerUpTypes = {PowerUpType.Glove, PowerUpType.Sponge, PowerUpType.Spatula, PowerUpType.Knife, PowerUpType.Mixer};

		public const int MIN_CHAIN = 3;
		public const int MIN_SUPER_CHAIN = 6;

		public const int PIECES_PER_PRODUCT = 20;
		public const int MAX_PIECE_TYPES = 7;
	} // END CLASS Constants
} // END NAMESPACE Baklava
