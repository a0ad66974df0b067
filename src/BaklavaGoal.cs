/*
 * Defines level goals that count how many matching things remain to be collected. Each concrete
 * goal overrides one Accepts method to match a kind of piece, tile, toast, bottle or pizza slice;
 * the rest stay false. DidCollect lowers itemsToCollect and IsComplete reports true once it
 * reaches zero or below. Clone builds a fresh goal of the same kind that keeps the remaining count
 * and orderID.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class BaklavaGoal
{
  public GoalType goalType;
  public int orderID; // reference to the pile - adding for ease of redundancy
  public int itemsToCollect;
  
  protected BaklavaGoal() {
    
  }

  /// <summary>
  /// Uses &lt;= 0 so a count pushed below zero by extra DidCollect calls still reads as complete,
  /// e.g. 1 collected twice gives -1 and true.
  /// </summary>
  public bool IsComplete() {
    return itemsToCollect <= 0;
  }

  /// <summary>
  /// Has no lower bound, so each call removes one even after the goal is complete.
  /// </summary>
  public virtual void DidCollect() {
    this.itemsToCollect--;
  }

  /// <summary>
  /// The base goal never adds cookies; only CookieGoal overrides this.
  /// </summary>
  public virtual bool ShouldAddCookie() {
    return false;
  }

  //Check if a piece counts as this goal
  public virtual bool AcceptsPiece (Piece piece) {
    return false;
  }

  public virtual bool AcceptsTile (Tile tile) {
    return false;
  }

  public virtual bool AcceptsToast (GameObject toast) {
    return false;
  }

  public virtual bool AcceptsBottle (Bottle bottle) {
    return false;
  }

  public virtual bool AcceptsSlice (PizzaSlice pizzaSlice) {
    return false;
  }

  /// <summary>
  /// Returns the same instance, so a subclass without an override would share its count with its
  /// clone; every subclass shown here overrides it.
  /// </summary>
  public virtual BaklavaGoal Clone() {
    return this;
  }

}

public class CollectionGoal : BaklavaGoal
{

  public Baklava.PieceDescriptor descriptor;
  

  /// <summary>
  /// Builds a plain item descriptor: item piece type, the given itemType and no super item type;
  /// goalType is left at its default.
  /// </summary>
  public CollectionGoal(int type, int toCollect)
  {
    this.itemsToCollect = toCollect;
    this.descriptor = new Baklava.PieceDescriptor();
    this.descriptor.pieceType = Baklava.PieceType.ItemPiece;
    this.descriptor.itemType = type;
    this.descriptor.superItemType = Baklava.SuperItemType.None;
  }

  public CollectionGoal(Baklava.PieceDescriptor pieceDescriptor,int toCollect)
  {
    this.descriptor = pieceDescriptor;
    this.itemsToCollect = toCollect;
  }

  /// <summary>
  /// Compares only itemType and pieceType, so superItemType in the descriptor does not affect the
  /// match.
  /// </summary>
  public override bool AcceptsPiece(Piece piece)
  {
    return piece.itemType == descriptor.itemType && piece.pieceType == descriptor.pieceType;
  }

  public override BaklavaGoal Clone()
  {
    return new CollectionGoal(descriptor, itemsToCollect) {orderID = this.orderID};
  }

}

public class BottleGoal : BaklavaGoal
{

  public BottleGoal(int count)
  {
    goalType = GoalType.Bottles;
    this.itemsToCollect = count;
  }

  public override BaklavaGoal Clone()
  {
    return new BottleGoal(itemsToCollect){ orderID = orderID } ;
  }

  public override bool AcceptsBottle (Bottle bottle)
  {
    return true;
  }
}

public class PizzaSliceGoal : BaklavaGoal
{

  public PizzaSliceGoal(int count)
  {
    goalType = GoalType.PizzaSliceCollect;
    this.itemsToCollect = count;
  }

  public override BaklavaGoal Clone()
  {
    return new PizzaSliceGoal(itemsToCollect){ orderID = orderID } ;
  }

  public override bool AcceptsSlice(PizzaSlice slice) {
    return true;
  }

  /// <summary>
  /// The event fires only on the call that lands on exactly zero, e.g. 1 to 0; a later call takes
  /// it to -1 without firing again.
  /// </summary>
  public override void DidCollect()
  {
    itemsToCollect--;
    if (itemsToCollect == 0)
    { 
      EventManager.PizzaGoalComplete(this);
    }
  }


}

public class CookieGoal : BaklavaGoal
{

  /// <summary>
  /// Set once by the constructor and used as the cap on how many cookies ShouldAddCookie approves.
  /// </summary>
  int numTotalCookies;
  public int numCookiesAdded;
  /// <summary>
  /// The single constructor always overwrites this initializer with its argument.
  /// </summary>
  public int numConsecutiveCookies = 2;

  public CookieGoal(int aNumCookies, int aNumCookiesAdded, int aNumConsecutiveCookies)
  {
    goalType = GoalType.CookieDrop;
    numTotalCookies = aNumCookies;
    this.itemsToCollect = aNumCookies;
    numCookiesAdded = aNumCookiesAdded;
    numConsecutiveCookies = aNumConsecutiveCookies;
  }

  public override BaklavaGoal Clone()
  {
    return new CookieGoal(itemsToCollect, numCookiesAdded, numConsecutiveCookies) { orderID = orderID };
  }

  public override bool AcceptsPiece(Piece piece)
  {
    return piece.pieceType == Baklava.PieceType.CookiePiece;
  }

  /// <summary>
  /// A true answer also records the cookie as added, so each call is a claim, not just a query:
  /// with 3 total and 1 added it returns true twice, then false.
  /// </summary>
  public override bool ShouldAddCookie()
  {
    bool result = numCookiesAdded < numTotalCookies;

    if (result)
    {
      numCookiesAdded++;
    }

    return result;
  }
}

public class ToastGoal : BaklavaGoal
{

  public ToastGoal(int count)
  {
    goalType = GoalType.Toasts;
    this.itemsToCollect = count;
  }

  public override BaklavaGoal Clone()
  {
    return new ToastGoal(itemsToCollect){ orderID = orderID } ;
  }

  public override bool AcceptsToast(GameObject toast) {
    return true;
  }
}

public class ToGoGoal : BaklavaGoal
{
  public bool isDynamic;
  public ToGoGoal(int count)
  {
    goalType = GoalType.ToGoCollect;
    this.itemsToCollect = count;
  }

  public override BaklavaGoal Clone()
  {
    // isDynamic is not a constructor argument, so it is copied here alongside orderID.
    return new ToGoGoal(itemsToCollect){ orderID = orderID, isDynamic = isDynamic } ;
  }

  public override bool AcceptsPiece(Piece piece)
  {
    return piece.pieceType == Baklava.PieceType.ToGoPiece;
  }
}

public class CupcakeGoal : BaklavaGoal
{
  public CupcakeGoal(int count)
  {
    goalType = GoalType.CupCakes;
    this.itemsToCollect = count;
  }
  
  public override BaklavaGoal Clone()
  {
    return new CupcakeGoal(itemsToCollect){ orderID = orderID } ;
  }
  
  public override bool AcceptsPiece(Piece piece)
  {
    return piece.pieceType == Baklava.PieceType.CupcakePiece;
  }
}

public class TileGoal : BaklavaGoal
{
  public Baklava.TileType tileType;

  public TileGoal(int count, Baklava.TileType aTileType)
  {
    goalType = GoalType.ClearTiles;
    this.itemsToCollect = count;
    this.tileType = aTileType;
  }

  public override BaklavaGoal Clone()
  {
    return new TileGoal(itemsToCollect, tileType) { orderID = orderID } ;
  }

  public override bool AcceptsTile(Tile tile)
  {
      return tile.tileType == tileType;
  }
}

/// <summary>
/// Not derived from BaklavaGoal, so it has no count, Accepts methods or Clone, only a boss type,
/// goodItems and normalizer.
/// </summary>
public class TugOfWarGoal{

  public BossType bossType;
  public List<int> goodItems;
  public float normalizer = 20;
}
