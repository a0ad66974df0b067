// Stand-in for the GameSparks Unity component (GameSparksUnity): starts the local GameSparks stand-in (GS) when its object becomes active.
using GameSparks.Core;
using UnityEngine;

public class GameSparksUnity : MonoBehaviour
{
	void OnEnable()
	{
		GS.Start();
	}

	void OnDisable()
	{
		GS.Stop();
	}
}
