/*
 * Spins its object about the z axis by rotateSpeed degrees each frame.
 */
using UnityEngine;

public class BaklavaRotator : MonoBehaviour {
	public float rotateSpeed = 10;

	Transform cachedTransform;

	void Awake() {
		cachedTransform = GetComponent<Transform>();
	}

	void Update() {
		cachedTransform.Rotate(new Vector3(0, 0, rotateSpeed));
	}
}
