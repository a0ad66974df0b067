/*
 * Abstract base for a level's top panel, which tracks moves left, score on the star bar and goal
 * collection for one level. Awake reads level data from the shared game controller, shows the move
 * count, computes the full-bar score and loads sprites, then calls the subclass hook Init. Board
 * code reports each cleared tile or collected item through the Note methods, which return a
 * CollectionResponse; the base versions record stats and report nothing collected, leaving goal
 * behaviour to subclasses. MoveUsed and MoveSequenceCompleted drive the move counter and the loss
 * check.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using Baklava;

abstract public class TopPanel : MonoBehaviour {
  public GameObject moveCounter;
  public TextMeshPro movesLeft;
  public StarBar starBar;
  public MoveCounter moveCounterScript;

  public GameObject[] orderPlaceholders;
  public GameObject[] nextPlaceholders;
  public GameObject upcomingOrdersBoard;

  public SpriteRenderer topBackgroundRenderer;
  public SpriteRenderer caravanTopRenderer;
  public SpriteRenderer caravanCounterRenderer;

  public LevelStats levelStats;

  protected LevelData levelData;
  int numMovesLeft;
  protected List<BaklavaGoal> goals;
  protected CustomerOrder[] orders;
  protected UpcomingOrder[] nextOrders;
  TouchInputValve touchInputValve;

  public float GetTopPanelHeight() {
    return Functions.GetWorldSize().y / 2
    - caravanCounterRenderer.transform.position.y
    - caravanCounterRenderer.bounds.size.y * 0.2f;
  }

  bool didWin;
  protected GameController gameController;

  bool doesHaveMoveLimit = true;
  bool inputEnabled = true;

  public CustomerOrder[] GetOrders() {
    return orders;
  }

  float fullBarScore;

  public void ChangeScore(int deltaScore) {
    gameController.levelStats.score += deltaScore;

    float score = gameController.levelStats.score;
    // The ratio is not clamped, so scores past fullBarScore pass a value above 1 to the star
    // bar.
    starBar.SetPercentage(score / fullBarScore, gameController.levelStats.TentativeNumStars(), true);
  }

  public void SetInputEnabled(bool isEnabled) {
    inputEnabled = isEnabled;
    Functions.SetTouchInputEnabled(gameObject, isEnabled);
    // Runs after the touch state changes, so subclass overrides see the new inputEnabled value.
    OnInputEnabledChanged();
  }

  public void Awake() {
    // Reads GameController.shared, so the shared controller and its levelData must exist before
    // this panel awakes.
    levelData = GameController.shared.levelData;
    doesHaveMoveLimit = levelData.doesHaveMoveLimit;
    numMovesLeft = levelData.movesLeft;
    UpdateMovesLeftLabel();

    gameController = GameController.shared;

    // Three stars sit at 90% of the bar: scoreForThreeStars 9000 gives a fullBarScore of 10000.
    fullBarScore = levelData.scoreForThreeStars / 0.9f;

    topBackgroundRenderer.sprite = GameResources.shared.topBackground;
    caravanTopRenderer.sprite = GameResources.shared.topCaravan;
    caravanCounterRenderer.sprite = GameResources.shared.topCaravanCounter;
    // Subclass setup runs last, after levelData, gameController and the sprites are set.
    Init();
  }


  void Start() {
    if (upcomingOrdersBoard != null) {
      var position = upcomingOrdersBoard.transform.position;
      // Sets x to half the world width minus half the board's sprite width, so the board's right
      // edge lands at half the world width.
      position.x = Functions.GetWorldSize().x / 2 - upcomingOrdersBoard.GetComponent<SpriteRenderer>().bounds.size.x / 2;
      upcomingOrdersBoard.transform.position = position;
    }
  }

  virtual protected void Init() {

  }

  virtual public Vector3 GetGlobalPositionForOrder(int orderIndex) {
    return Vector3.zero;
  }

  virtual public void OnInputEnabledChanged() {

  }

  virtual public void OnItemWillStartMovingTowardGoal(GameItem item) {

  }

  virtual public void OnItemDidEndMovingTowardGoal(GameItem item) {

  }

  virtual public void LevelDataUpdated() {

  }

  virtual public bool ShouldAddCookie() {
    return false;
  }

  virtual public CollectionResponse NoteClearedTile(GameItem aTile) {
    var response = new CollectionResponse();
    response.collected = false;

    levelStats.RecordTileCollected((Tile)aTile);

    return response;
  }

  virtual public CollectionResponse NoteCollectedPiece(GameItem aPiece, CollectionType collectionType) {
    var response = new CollectionResponse();
    response.collected = false;

    levelStats.RecordPieceCollected((Piece)aPiece);

    return response;
  }

  virtual public CollectionResponse NoteCollectedToast(GameObject toast) {
    var response = new CollectionResponse();
    response.collected = false;

    return response;
  }

  virtual public CollectionResponse NoteCollectedBottle(Bottle bottle) {
    var response = new CollectionResponse();
    response.collected = false;

    return response;
  }

  virtual public CollectionResponse NoteCollectedPizzaSlice(PizzaSlice aSlice) {
    var response = new CollectionResponse();
    response.collected = false;

    levelStats.RecordPizzaSliceCollected(aSlice);

    return response;
  }

  virtual public List<BaklavaGoal> GetGoalsWithType(GoalType goalType) {
    return null;
  }

  virtual protected void HandleGoalCompletions() {

  }

  int NumActiveGoals() {
    return Mathf.Min(3, goals.Count);
  }

  public int NumGoalsLeft() {
    // Returns 0 before any subclass fills goals.
    return (goals == null) ? 0 : goals.Count;
  }

  public void MoveSequenceCompleted() {
    HandleGoalCompletions();
    
    if (!GameController.shared.gameover) {
      // HandleGoalCompletions runs first so subclasses can end the game on the final move before
      // this zero-move loss check is reached.
      if (numMovesLeft == 0) {
        LevelLost();
      }
    }
  }

  public void MoveUsed() {
    numMovesLeft--;
    UpdateMovesLeftLabel();

    if (doesHaveMoveLimit) {
      // With a move limit, every move from five left downward replays the warning animation, at 5,
      // 4, 3, 2, 1 and 0.
      if (numMovesLeft <= 5) {
        moveCounterScript.PlayLastFiveMovesAnimation();
      }
    }
  }

  void UpdateMovesLeftLabel() {
    if (doesHaveMoveLimit) {
      movesLeft.text = numMovesLeft.ToString();
    } else {
      // Levels without a move limit show a dash, though numMovesLeft is still decremented.
      movesLeft.text = "-";
    }
  }

  public void SuperItemIsBeingCreatedFromBonusMove() {
    // Each bonus super item spends one leftover move.
    numMovesLeft--;
    UpdateMovesLeftLabel();
    LevelDataUpdated();
  }

  public Vector3 BonusSuperItemStartPosition() {
    return moveCounter.transform.position;
  }

  public void AddExtraMoves(int movesToAdd) {
    numMovesLeft += movesToAdd;
    UpdateMovesLeftLabel();
    LevelDataUpdated();
  }

  public void LevelWon() {
    var controller = GameController.shared;
    // Guards against reporting a result after the game has already ended; the remaining moves go
    // to the controller.
    if (!controller.gameover) {
      didWin = true;
      controller.LevelWon(numMovesLeft);
    }
  }


  public void LevelLost() {
    var gameController = GameController.shared;
    if (!gameController.gameover) {
      GameController.shared.LevelLost(true);
    }
  }


}
