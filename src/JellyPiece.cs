/*
 * Jelly blocker that does not fall, cannot be collected and protects its tile. A normal jelly
 * hides its body and plays a splash effect when a neighboring explosion is handled. A mother jelly
 * does nothing visible and also ignores super items. The logical step changes no state here.
 */
using UnityEngine;
using Baklava;

public class JellyPiece : Piece
{
	public bool isMotherJelly;
	
	public GameObject jelly, mother;
	public GameObject splashAnimation;
	public GameObject[] splashParticleSystems;
	
	void Awake()
	{
		base.Awake();
		
		_fallType = FallType.DoesNotFall;
		_isCollectable = false;
		_isTileProtector = true;
		_isCollectableWithPowerups = false;
		
		// Splash particles are forced above the board so they draw over neighboring pieces.
		int count = splashParticleSystems.Length;
		for (int i = 0; i < count; i++)
		{
			Renderer rend = splashParticleSystems[i].GetComponent<Renderer>();
			rend.sortingLayerName = "TutorialLayer";
			rend.sortingOrder = 20;
		}
		
		if (isMotherJelly)
		{
			_isCollectableWithSuperItems = false;
		}
	}
	
	public override void LoadPiece(PieceDescriptor aDescriptor)
	{
		descriptor = aDescriptor;
		
		renderer.sortingOrder = 1;
	}
	
	protected override void HandleSingleNeighboringExplosionLogical()
	{
	}
	
	protected override void HandleSingleNeighboringExplosionAnimation()
	{
		// A mother jelly keeps its look and makes no sound when hit.
		if (isMotherJelly)
		{
			return;
		}
		jelly.SetActive(false);
		splashAnimation.SetActive(true);
		AudioManager audio = UIController.shared.audioManager;
		audio.PlaySound(audio.jellyBreak);
	}
	
	public override void NeighboringExplosions(int numExplosions)
	{
	}
}
