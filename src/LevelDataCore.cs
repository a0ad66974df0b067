/*
 * Holds one level's settings and fills them from XML nodes into plain fields that other code
 * reads. LoadLevel walks the level's nodes in document order and dispatches on each node name,
 * filling board grids, to-go pieces, move limits, goals, tug-of-war settings and tutorial steps,
 * and it skips names it does not know. The grid parser sizes each array from numRows and numCols
 * as they are when it runs, so the size nodes must come before any grid node. Fields the XML does
 * not set keep their initial values, such as an 8 by 8 board with 15 moves.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using Baklava;

public class LevelDataCore {

	public int level;

	public bool productsEnabled = true;
	public bool superItemsEnabled = true;
	
	public int numRows = 8;
	public int numCols = 8;
	public int numPieceTypes = 4;
	public int numPiecesPerProduct;
	public int[] pieceTypes;
	
	public bool doesHaveMoveLimit = true;
	public int movesLeft = 15;

	public LevelData.LevelType levelType;

	public BossType bossType;
	public int[] tugGoodItems;
	public float tugNormalizer;
	public int numItemsForBossCover = 5;

	public List<BaklavaGoal> goals;

	public List<Baklava.PieceDescriptor> togoPieces = new List<Baklava.PieceDescriptor>();
	
	public List<Tutorial.TutorialStep> tutorialSteps;

	public bool disableInstantThreeStars;

	/// <summary>
	/// Grids indexed [row, column], each holding the first character of a cell. Only layout is
	/// allocated up front, and the other grids stay null unless their node appears.
	/// </summary>
	public char[,] layout;
	public char[,] tiles;
	public char[,] packages;
	public char[,] bottles;
	public char[,] iceData;


	/// <summary>
	/// Strips all whitespace before an exact, case-sensitive match, so "Tug Of War" matches
	/// TugOfWar. An unknown string logs an error and falls back to Goals.
	/// </summary>
	public static LevelData.LevelType LevelTypeFromString(string levelTypeString)
	{
		levelTypeString = Regex.Replace(levelTypeString, @"\s", String.Empty);

		LevelData.LevelType theType = LevelData.LevelType.Goals;

		if (levelTypeString == "Goals") {
			theType = LevelData.LevelType.Goals;
		} else if (levelTypeString == "TugOfWar") {
			theType = LevelData.LevelType.TugOfWar;
		} else if (levelTypeString == "Tutorial") {
			theType = LevelData.LevelType.Tutorial;
		} else {
			UnityEngine.Debug.LogError("Unknown level type string!");
		}

		return theType;
	}

	/// <summary>
	/// Builds one goal from a child of the Goals node, chosen by element name. An unknown name logs
	/// an error and returns null.
	/// </summary>
	public static BaklavaGoal GoalFromGoalNode(XmlNode goalNode) 
	{
		BaklavaGoal theGoal = null;
		
		char[] splitCharacter = {'-'};

		if (goalNode.Name == "Goal") {
			// Regular product piece and collection goal, or regular item collection goal
			String goalRawNodeString = goalNode.InnerText;
			// A Goal's text holds three dash-separated fields: the piece type, the word Product or
			// anything else, and the amount. For example, 3-Product-20 becomes a product-piece
			// collection goal for item type 3 and 20 pieces, and 3-Item-20 collects 20 of plain
			// item 3. The fields are not trimmed, and fewer than three fields throws on the array
			// index.
			String[] goalStrings = goalRawNodeString.Split(splitCharacter, StringSplitOptions.RemoveEmptyEntries);
			int pieceType;
			bool isProduct = false;
			int collectAmount = 0;
			
			pieceType = XmlConvert.ToInt32(goalStrings[0]);
			isProduct = (goalStrings[1] == "Product");
			collectAmount = XmlConvert.ToInt32(goalStrings[2]);
			
			if (isProduct) {
				theGoal = new CollectionGoal(new Baklava.PieceDescriptor(Baklava.PieceType.ProductPiece, pieceType), collectAmount);
			} else {
				theGoal = new CollectionGoal(pieceType, collectAmount);
			}
		} else if (goalNode.Name == "CookieDrop") {
			// Each count-based goal reads only children named count, where the last one wins, and
			// keeps -1 when none is present.
			int dropCount = -1;
			
			foreach (XmlNode childNode in goalNode.ChildNodes) {
				if (childNode.Name == "count") {
					dropCount = XmlConvert.ToInt32(childNode.InnerText);
				}
			}

			// The single count fills all three constructor arguments.
			theGoal = new CookieGoal(dropCount, dropCount, dropCount);
		} else if (goalNode.Name == "ToGoCollect") {
			int collectCount = -1;

			foreach (XmlNode childNode in goalNode.ChildNodes) {
				if (childNode.Name == "count") {
					collectCount = XmlConvert.ToInt32(childNode.InnerText);
				}
			}

			theGoal = new ToGoGoal(collectCount);
		} else if (goalNode.Name == "ClearTiles") {
			int collectCount = -1;
			// The tile type is fixed here, and the XML supplies only the count.
			TileType tileType = TileType.TortillaTile;

			foreach (XmlNode childNode in goalNode.ChildNodes) {
				if (childNode.Name == "count") {
					collectCount = XmlConvert.ToInt32(childNode.InnerText);
				}
			}

			theGoal = new TileGoal(collectCount, tileType);
		} else if (goalNode.Name == "CollectToasts") {
			int collectCount = -1;
			
			foreach (XmlNode childNode in goalNode.ChildNodes) {
				if (childNode.Name == "count") {
					collectCount = XmlConvert.ToInt32(childNode.InnerText);
				}
			}
			
			theGoal = new ToastGoal(collectCount);
		} else if (goalNode.Name == "CollectCupcakes") {
			int collectCount = -1;
			
			foreach (XmlNode childNode in goalNode.ChildNodes) {
				if (childNode.Name == "count") {
					collectCount = XmlConvert.ToInt32(childNode.InnerText);
				}
			}
			
			theGoal = new CupcakeGoal(collectCount);
		} else if (goalNode.Name == "CollectBottles") {
			int collectCount = -1;
			
			foreach (XmlNode childNode in goalNode.ChildNodes) {
				if (childNode.Name == "count") {
					collectCount = XmlConvert.ToInt32(childNode.InnerText);
				}
			}
			
			theGoal = new BottleGoal(collectCount);
		} else if (goalNode.Name == "CollectSlices") {
			int collectCount = -1;
			
			foreach (XmlNode childNode in goalNode.ChildNodes) {
				if (childNode.Name == "count") {
					collectCount = XmlConvert.ToInt32(childNode.InnerText);
				}
			}
			
			theGoal = new PizzaSliceGoal(collectCount);
		} else {
			UnityEngine.Debug.LogError("Unknown goal name in goalNode.Name");
		}

		return theGoal;
	}

	/// <summary>
	/// Sets level and a layout of the current size first, then applies the nodes one by one. A
	/// later node with the same name overwrites the earlier result, except TOGOS, whose entries
	/// append to togoPieces.
	/// </summary>
	public void LoadLevel(int aLevel, XmlNodeList nodeList)
	{
		level = aLevel;
		layout = new char[numRows,numCols];
		
		foreach (XmlNode node in nodeList) {
			if (node.Name == "layout") {
				string theString = node.InnerText;
				layout = ExtractDoubleCharArray(theString);
			} else if (node.Name == "tiles") {
				string theString = node.InnerText;
				tiles = ExtractDoubleCharArray(theString);
			} else if (node.Name == "packages") {
				string theString = node.InnerText;
				packages = ExtractDoubleCharArray(theString);
			} else if (node.Name == "bottles") {
				string theString = node.InnerText;
				bottles = ExtractDoubleCharArray(theString);
			} else if (node.Name == "ice_data") {
				string theString = node.InnerText;
				iceData = ExtractDoubleCharArray(theString);
			} else if (node.Name == "TOGOS") {
				foreach (XmlNode togoNode in node.ChildNodes) {
					int pieceType = 0;
					int count = 0;
					bool isDynamic = false;

					foreach (XmlNode childNode in togoNode.ChildNodes) {
						string childName = childNode.Name;
						if (childName == "count") {
							count = XmlConvert.ToInt32(childNode.InnerText);
						} else if (childName == "piece_type") {
							pieceType = XmlConvert.ToInt32(childNode.InnerText);
						} else if (childName == "type") {
							string cType = childNode.InnerText;
							cType = Regex.Replace(cType, @"\s", String.Empty);
							cType = cType.ToLowerInvariant();
							
							if (cType == "dynamic") {
								isDynamic = true;
							} else {
								isDynamic = false;
							}
						}
					}

					// The to-go count is carried in numLayers. A missing count or piece_type child
					// leaves 0, and the piece is dynamic only when its type text reads dynamic
					// after whitespace removal and lower-casing.
					Baklava.PieceDescriptor pieceDesc = new Baklava.PieceDescriptor(PieceType.ToGoPiece, SuperItemType.None, pieceType, false, count);
					pieceDesc.isDynamic = isDynamic;
					togoPieces.Add(pieceDesc);
				}
			} else if (node.Name == "moves") {
				// Any negative move count turns the move limit off, and the negative value is
				// still stored in movesLeft.
				movesLeft = XmlConvert.ToInt32(node.InnerText);
				if (movesLeft < 0) {
					doesHaveMoveLimit = false;
				} else {
					doesHaveMoveLimit = true;
				}
			} else if (node.Name == "num_rows") {
				numRows = XmlConvert.ToInt32(node.InnerText);
			} else if (node.Name == "num_cols") {
				numCols = XmlConvert.ToInt32(node.InnerText);
			} else if (node.Name == "piece_types") {
				pieceTypes = ExtractIntArray(node.InnerText);
				// numPieceTypes follows the parsed list length and replaces its default of 4.
				numPieceTypes = pieceTypes.Length;
			} else if (node.Name == "products_enabled") {
				productsEnabled = IsEnabledString(node.InnerText);
			} else if (node.Name == "superitems_enabled") {
				superItemsEnabled = IsEnabledString(node.InnerText);
			} else if (node.Name == "items_per_product") {
				numPiecesPerProduct = XmlConvert.ToInt32(node.InnerText);
			} else if (node.Name == "level_type") {
				levelType = LevelTypeFromString(node.InnerText);
			} else if (node.Name == "Goals") {
				// Capacity 1 is only the starting size. Every child is added, including the null
				// returned for an unrecognised goal name.
				goals = new List<BaklavaGoal>(1);
				foreach (XmlNode goalNode in node.ChildNodes) {
					BaklavaGoal goal = GoalFromGoalNode(goalNode);
					goals.Add(goal);
				}
			} else if (node.Name == "TugOfWar") {
				// Only good, count, BossType and num_cover_items change state. A bad child is read
				// past, and a BossType outside the four names leaves bossType as it was.
				foreach (XmlNode childNode in node.ChildNodes) {
					if (childNode.Name == "good") {
						tugGoodItems = ExtractIntArray(childNode.InnerText);
					} else if (childNode.Name == "bad") {
					} else if (childNode.Name == "count") {
						tugNormalizer = (float)XmlConvert.ToDouble(childNode.InnerText);
					} else if (childNode.Name == "BossType") {
						string intermediateString = Regex.Replace(childNode.InnerText, @"\s", String.Empty);

						if (intermediateString == "Police") {
							bossType = BossType.Police;
						} else if (intermediateString == "Queen") {
							bossType = BossType.Queen;
						} else if (intermediateString == "Kid") {
							bossType = BossType.Kid;
						} else if (intermediateString == "Sleepy") {
							bossType = BossType.Sleepy;
						}
					} else if (childNode.Name == "num_cover_items") {
						numItemsForBossCover = XmlConvert.ToInt32(childNode.InnerText);
					}
				}
			} else if (node.Name == "DisableInstantThreeStars") {
				// The element's presence alone sets the flag, and its text is never read.
				disableInstantThreeStars = true;
			} else if (node.Name == "Tutorial") {
				tutorialSteps = new List<Tutorial.TutorialStep>(3);

				foreach (XmlNode stepNode in node.ChildNodes) {
					if (stepNode.Name == "TutorialStep") {
						string theText = null;
		
						List<SquareIndex> moveSequence = new List<SquareIndex>(3);
						List<SquareIndex> extraHighlights = new List<SquareIndex>(1);	

						Tutorial.TutorialStepType stepType = Tutorial.TutorialStepType.SimpleText;
						Tutorial.ScreenMaskType maskType = Tutorial.ScreenMaskType.Default;
						int [] orderIndices = null;
						bool powerupButtonsEnabled = false;

						int chefSequenceID = -1;

						float delay = -1;

						PowerUpType puType = PowerUpType.None;
						SquareIndex itemToSelect = new SquareIndex(Constants.INVALID_INDEX, Constants.INVALID_INDEX);

						// Children are read in document order, and each recognised kind overwrites
						// stepType, so the last one decides the step's type. A step with no such
						// child stays SimpleText.
						foreach (XmlNode childNode in stepNode.ChildNodes) {
							if (childNode.Name == "MoveSequence") {
								foreach (XmlNode moveNode in childNode.ChildNodes) {
									if (moveNode.Name == "Square") {
										stepType = Tutorial.TutorialStepType.SpecificMove;
										// A Square holds "row,column" text, so for example 2,5
										// becomes SquareIndex(2,5).
										int [] rowColArray = ExtractIntArray(moveNode.InnerText);
										moveSequence.Add(new SquareIndex(rowColArray[0], rowColArray[1]));
									} else if (moveNode.Name == "FreeMove") {
										stepType = Tutorial.TutorialStepType.FreeMove;
									}
								}
							} else if (childNode.Name == "SelectPowerUp") {
								stepType = Tutorial.TutorialStepType.SelectPowerUp;
								string intermediateString = Regex.Replace(childNode.InnerText, @"\s", String.Empty);
								puType = BaklavaData.DataFunctions.PowerUpTypeForShortCode(intermediateString);
							} else if (childNode.Name == "FinalizePowerUpUse") {
								stepType = Tutorial.TutorialStepType.FinalizePowerUpUse;
							} else if (childNode.Name == "SelectItem") {
								int [] rowColPair = ExtractIntArray(childNode.InnerText);
								itemToSelect = new SquareIndex(rowColPair[0],rowColPair[1]);
								stepType = Tutorial.TutorialStepType.SelectItem;
							} else if (childNode.Name == "ExtraHighlights" || childNode.Name == "ExtraHighlight") {
								foreach (XmlNode extraHighlightNode in childNode.ChildNodes) {
									if (extraHighlightNode.Name == "Square") {
										int [] rowColArray = ExtractIntArray(extraHighlightNode.InnerText);
										extraHighlights.Add(new SquareIndex(rowColArray[0], rowColArray[1]));
									}
								}
							} else if (childNode.Name == "Text") {
								theText = childNode.InnerText;
							} else if (childNode.Name == "MaskType") {
								string tNodeText = Regex.Replace(childNode.InnerText, @"\s", String.Empty);
								tNodeText = tNodeText.ToLowerInvariant();
								if (tNodeText == "boardunmasked") {
									maskType = Tutorial.ScreenMaskType.BoardUnmasked;
								} else if (tNodeText == "fullunmasked") {
									maskType = Tutorial.ScreenMaskType.FullUnmasked;
								}
							} else if (childNode.Name == "Orders") {
								orderIndices = ExtractIntArray(childNode.InnerText);
							} else if (childNode.Name == "HighlightPowerUp") {
								// Fills puType only when no earlier SelectPowerUp or
								// HighlightPowerUp has set it, so the outcome depends on element
								// order.
								if (puType == PowerUpType.None) {
									string intermediateString = Regex.Replace(childNode.InnerText, @"\s", String.Empty);
									puType = BaklavaData.DataFunctions.PowerUpTypeForShortCode(intermediateString);
								}
							} else if (childNode.Name == "PowerUpsEnabled") {
								powerupButtonsEnabled = IsEnabledString(childNode.InnerText);
							} else if (childNode.Name == "Chef") {
								chefSequenceID = -0;
								chefSequenceID = XmlConvert.ToInt32(childNode.InnerText);	

								// The id is stored whatever its value, but only a positive id
								// makes this a Chef step.
								if (chefSequenceID > 0) {
									stepType = Tutorial.TutorialStepType.Chef;
								}					
							} else if (childNode.Name == "Delay" || childNode.Name == "delay") {
								delay = (float)XmlConvert.ToDouble(childNode.InnerText);
							}
						}

						// A selected item is highlighted as well. An unset selection keeps its
						// INVALID_INDEX row of -1 and is left out.
						if (itemToSelect.row >= 0) {
							extraHighlights.Add(itemToSelect);
						}

						Tutorial.TutorialStep newStep = new Tutorial.TutorialStep(stepType, theText, moveSequence.ToArray(), maskType);
						newStep.extraHighlights = extraHighlights.ToArray();
						newStep.SetHighlightedOrders(orderIndices);
						newStep.powerupButtonsEnabled = powerupButtonsEnabled;
						newStep.chefSequenceID = chefSequenceID;
						newStep.puType = puType;
						newStep.itemToSelect = itemToSelect;

						// -1 marks an unset delay, so delayAfterStep keeps its own default unless
						// a Delay element gave another value.
						if (delay != -1) {
							newStep.delayAfterStep = delay;
						}

						tutorialSteps.Add(newStep);
					} 
				}
			}
		}
	}

	/// <summary>
	/// Removes whitespace and ignores case, so " Yes " is true. Any other text, including true,
	/// gives false.
	/// </summary>
	bool IsEnabledString(string enabledString) {
		enabledString = Regex.Replace(enabledString, @"\s", String.Empty);
		enabledString = enabledString.ToLowerInvariant();
		return enabledString == "yes";
	}

	/// <summary>
	/// Splits on commas, drops empty pieces and parses each with XmlConvert, which accepts
	/// surrounding whitespace. For example, "1, 2,,3" gives [1, 2, 3].
	/// </summary>
	int[] ExtractIntArray(string dataString) 
	{
		char[] splitCharacter = {','};
		
		string[] rowStrings = dataString.Split(splitCharacter, StringSplitOptions.RemoveEmptyEntries);
		int numWords = rowStrings.Length;
		int[] intArray = new int[numWords];

		for (int i = 0; i < numWords; i ++) {
			intArray[i] = XmlConvert.ToInt32(rowStrings[i]);
		}

		return intArray;
	}

	/// <summary>
	/// Reads exactly numRows lines with numCols cells each and keeps each cell's first character.
	/// Extra lines or cells are ignored, and too few throws. Splitting on both CR and LF with empty
	/// entries removed handles either line ending.
	/// </summary>
	char[,] ExtractDoubleCharArray(string dataString)
	{
		char[,] doubleCharArray = new char[numRows,numCols];

		char[] splitCharacter = {'\r', '\n'};

		string[] rowStrings = dataString.Split(splitCharacter, StringSplitOptions.RemoveEmptyEntries);

		for (int row = 0; row < numRows; row ++) {
			string rowString = rowStrings[row];
			// Cells must be separated by single spaces with no leading space, because an empty
			// piece has no character at index 0.
			string[] colStrings = rowString.Split(new char[] {' '});

			for (int column = 0; column < numCols; column ++) {
				string colString = colStrings[column];
			
				doubleCharArray[row,column] = colString[0];
			}
		}

		return doubleCharArray;
	}
}
