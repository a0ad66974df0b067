/*
 * Base component that holds the callback removal animations invoke when collection ends.
 */
using UnityEngine;
using Baklava;

public class GameItem : MonoBehaviour {
    public PieceCollected CollectionComplete;
}
