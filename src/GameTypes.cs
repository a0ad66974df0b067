using System;
using UnityEngine;

//the bosses of the game
public enum BossType
{
    Police,
    Queen,
    Kid,
    Sleepy,
}

//how an item falls on the board
public enum FallType
{
    Normal,
    Priority,
    DoesNotFall,
}

//the goal of a level
public enum GoalType
{
    /// <summary>
    /// PieceCollect is 0, so a zero-initialized GoalType means PieceCollect, not None.
    /// </summary>
    None = -1,
    PieceCollect = 0,
    CookieDrop = 1,
    ClearTiles = 2,
    Toasts = 3,
    CupCakes = 4,
    PackedItems = 5,
    Bottles = 6,
    ToGoCollect = 7,
    PizzaSliceCollect = 8,
}

//a map piece and its sprites
[Serializable]
public struct MapPieceItem
{
    public GameObject prefab;
    public string spriteNames;
}

//where a popup currently is
public enum PopupState
{
    NotStarted,
    OnScreenOnTop,
    OffScreenTemporary,
    OffScreenPermanent,
}

//how to sort objects
public enum SortMode
{
    ByGameObject,
    ById,
    ByCreationTime,
}
