using UnityEngine;

using Baklava;

//when game items fall and collect phases in game manager is finished
//game items are collected and depending on the type the collection results are generated
//the results are held in the structure below
public struct CollectionResponse
{
    //has the item been collected by the game?
    public bool collected;

    //where the collected item should fly to
    public Vector3 collectionTarget;
    
    //the callback to call when the item is collected
    public PieceCollected CollectedCallback;
}
