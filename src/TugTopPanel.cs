/*
 * Runs a tug goal in which collecting the level's good items fills a progress bar toward a boss
 * character's satisfaction. Start shows the level's boss, builds sprites for the cover package and
 * up to two good items on their placeholders, and records where good pieces should fly.
 * NoteCollectedPiece routes each piece to the good or bad target and attaches a callback; when the
 * flight ends a good piece adds to tugNumber and may win the level, while a bad one upsets the
 * boss. A set number of ordinary bad pieces makes a cover fall from the bad placeholder.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using TMPro;
using Baklava;

public class TugTopPanel : TopPanel {

  public GameObject bar;
  public GameObject badPlaceholder;
  public GameObject goodPlaceholder;

  public Police police;
  public Queen queen;
  public Kid kid;
  public Sleepless sleepless;

  float bossBoost = 1.0f;

  float itemSpacing = 0.5f;

  BossCharacter currentBoss;

  /// <summary>
  /// Raw accumulated value; tugAmount divides it by the level's normalizer to give the bar ratio.
  /// </summary>
  float tugNumber;
  List<Vector3> goodTargets = new List<Vector3>();
	ProgressBar progress;

  int itemsForCoverFall = 5;
  int itemsLeftBeforeCoverFall;

  public float tugAmount {
    get {
      return tugNumber / levelData.tugGoal.normalizer;
    }
  }

  void Awake() {
    // base.Awake must run first because it sets levelData, which the next line reads.
    base.Awake();
    itemsForCoverFall = levelData.numItemsForBossCover;
    itemsLeftBeforeCoverFall = itemsForCoverFall;
  }

  void Start() {

    tugNumber = 0;
    
    progress = bar.GetComponent<ProgressBar>();

    var goalData = levelData.tugGoal;
    var resources = GameResources.shared;

    // bossBoost multiplies every good piece's value: level setting 1 gives 1.15, 2 gives 1.3,
    // anything else keeps 1.0.
    if (levelData.bossBoost == 1) {
      bossBoost = 1.15f;
    } else if (levelData.bossBoost == 2) {
      bossBoost = 1.3f;
    }

    // Only the boss matching the level is activated; an unlisted type activates none.
    switch (goalData.bossType) {
      case BossType.Police:
                police.gameObject.SetActive(true);
                currentBoss = police;
                break;

      case BossType.Queen:
                queen.gameObject.SetActive(true);
                currentBoss = queen;
                break;

      case BossType.Kid:
        kid.gameObject.SetActive(true);
        currentBoss = kid;
        break;

      case BossType.Sleepy:
        sleepless.gameObject.SetActive(true);
        currentBoss = sleepless;
        break;

      default:
        break;
    }

    GameObject coverPackage = null;
    GameObject packageTwo = null;
    GameObject goodOne = null;
    GameObject goodTwo = null;

    int numGoodItems = goalData.goodItems.Count;
    // The bad side shows exactly one cover package, so packageTwo stays null and the
    // single-placement branch below is the one taken.
    int numBadItems = 1;

    if (numBadItems > 0) {
      coverPackage = resources.SpriteObject(resources.topCoverPackageSprite);
    }

    if (numGoodItems > 0) {
      goodOne = resources.SpriteObject(resources.bigPieceSprites[goalData.goodItems[0]]);
    }

    // Only the first two good item types get sprites and targets.
    if (numGoodItems > 1) {
      goodTwo = resources.SpriteObject(resources.bigPieceSprites[goalData.goodItems[1]]);
    }

    if (coverPackage != null) {
      SpriteRenderer badSpriteRenderer = badPlaceholder.GetComponent<SpriteRenderer>();
      SpriteRenderer coverRenderer = coverPackage.GetComponent<SpriteRenderer>();
      coverRenderer.sortingLayerID = badSpriteRenderer.sortingLayerID;
      coverRenderer.sortingOrder = badSpriteRenderer.sortingOrder;

      var badTransform = badPlaceholder.transform;

      if (packageTwo == null) {
        Functions.EqualizeToPlaceholder(coverPackage.transform, badTransform, Vector3.zero);
      } else {
        SpriteRenderer packageTwoRenderer = packageTwo.GetComponent<SpriteRenderer>();

        packageTwoRenderer.sortingLayerID = badSpriteRenderer.sortingLayerID;
        packageTwoRenderer.sortingOrder = badSpriteRenderer.sortingOrder + 1;

        var offset = new Vector3(itemSpacing / 2, 0, 0);
        Functions.EqualizeToPlaceholder(
            coverPackage.transform,
            badTransform,
            -offset);
        Functions.EqualizeToPlaceholder(
            packageTwo.transform,
            badTransform,
            offset);

      }
    }

    if (goodOne != null) {
      SpriteRenderer goodSpriteRenderer = goodPlaceholder.GetComponent<SpriteRenderer>();
      SpriteRenderer goodieOneRenderer = goodOne.GetComponent<SpriteRenderer>();
      goodieOneRenderer.sortingLayerID = goodSpriteRenderer.sortingLayerID;
      goodieOneRenderer.sortingOrder = goodSpriteRenderer.sortingOrder;

      var goodTransform = goodPlaceholder.transform;

      if (goodTwo == null) {
        Functions.EqualizeToPlaceholder(
            goodOne.transform,
            goodTransform,
            Vector3.zero);
        // goodTargets lines up with goodItems by index, which NoteCollectedPiece relies on.
        goodTargets.Add(goodTransform.position);
      } else {
        SpriteRenderer goodieTwoRenderer = goodTwo.GetComponent<SpriteRenderer>();

        goodieTwoRenderer.sortingLayerID = goodSpriteRenderer.sortingLayerID;
        goodieTwoRenderer.sortingOrder = goodSpriteRenderer.sortingOrder + 1;

        // The two items sit half a spacing either side of the placeholder: 0.25 left and right
        // with the default 0.5.
        var offset = new Vector3(itemSpacing / 2, 0, 0);
        Functions.EqualizeToPlaceholder(
            goodOne.transform,
            goodTransform,
            -offset);
        Functions.EqualizeToPlaceholder(
            goodTwo.transform,
            goodTransform,
            offset);
        goodTargets.Add(goodTransform.position - offset);
        goodTargets.Add(goodTransform.position + offset);
      }
    }

    LevelDataUpdated();
  }

  public override void LevelDataUpdated() {
    progress.SetRatio(tugAmount);
  }


  public override CollectionResponse NoteCollectedPiece(GameItem aPiece, CollectionType collectionType) {
    var piece = (Piece)aPiece;
    var response = new CollectionResponse();
    response.collected = false;

    if (levelData.tugGoal.goodItems.Contains(piece.itemType)) {
      var goodiesPool = levelData.tugGoal.goodItems;
      var numTargets = goodTargets.Count;
      var numGoodies = goodiesPool.Count;
      // A mismatch arises with more than two good types, since Start adds at most two targets;
      // pieces then fly to the placeholder's center.
      if (numTargets != numGoodies) {
        Debug.LogWarning("numGoodTargets is not equal to numGoodies in TugTopPanel!");
        response.collectionTarget = goodPlaceholder.transform.position;
      } else if (numGoodies == 1) {
        response.collectionTarget = goodTargets[0];
      } else if (piece.itemType == goodiesPool[0]) {
        response.collectionTarget = goodTargets[0];
      } else {
        response.collectionTarget = goodTargets[1];
      }

      response.collected = true;
      response.CollectedCallback += CollectionCompleteForGoodPiece;

    } else if ((collectionType != CollectionType.SuperItem)
        && (collectionType != CollectionType.PowerUp)
        && (collectionType != CollectionType.ProductExplosion)) {

      // Only bad pieces cleared by ordinary means reach here; those from super items, power-ups or
      // product explosions stay uncollected and do not count.
      itemsLeftBeforeCoverFall--;
      if (itemsLeftBeforeCoverFall <= 0) {
        // Adding rather than resetting keeps the countdown in step: with 5 per fall, a count of 0
        // becomes 5, so the next cover falls after five more pieces.
        itemsLeftBeforeCoverFall += itemsForCoverFall;
        GameController.shared.board.CoverWillFallFromTransform(badPlaceholder.transform);
      }

      response.collectionTarget = badPlaceholder.transform.position;
      response.collected = true;
      response.CollectedCallback += CollectionCompleteForBadPiece;
    }

    // Stats are recorded for every piece, whether this panel collects it or not.
    levelStats.RecordPieceCollected(piece);
    return response;
  }

  public void CollectionCompleteForGoodPiece(GameItem aPiece) {
    var piece = (Piece)aPiece;

    // Product pieces are worth 3 and others 1, both scaled by bossBoost: a product at boost 1.3
    // adds 3.9.
    var value = 1f;
    if (piece.pieceType == PieceType.ProductPiece) {
      value = 3f;
    }

    tugNumber += value * bossBoost;

    // With normalizer 10, a tugNumber of 9.95 gives 0.995, enough to win.
    var bossHappy = (tugAmount > 0.99f);
    currentBoss.GotHappy(bossHappy);
    LevelDataUpdated();

    if (bossHappy) {
      LevelWon();
    }
  }

  public void CollectionCompleteForBadPiece(GameItem aPiece) {
    // Pieces still flying when the game ends no longer upset the boss.
    if (GameController.shared.gameover) {
      return;
    }

    currentBoss.GotUpset();
  }
}
