/*
 * Holds the slice array that Pizza indexes from 0 to 7 and nulls out as slices are collected.
 */
using UnityEngine;
using Holoville.HOTween;
using Baklava;

public class PizzaSlices : MonoBehaviour {

		public PizzaSlice [] slices;
}
