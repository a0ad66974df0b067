/*
 * Two-by-two toaster that does not fall, cannot be collected by any means and protects its tiles.
 * Each accepted neighboring explosion plays its toast animation and sound after the delay. No
 * layer count or other state changes.
 */
using UnityEngine;
using Baklava;

public class ToasterPiece : Piece
{
	void Awake()
	{
		base.Awake();
		
		_fallType = FallType.DoesNotFall;
		_isCollectable = false;
		_isTileProtector = true;
		_isCollectableWithPowerups = false;
		_isCollectableWithSuperItems = false;
		_isTwoByTwo = true;
	}
	
	public override void LoadPiece(PieceDescriptor aDescriptor)
	{
		descriptor = aDescriptor;
	}
	
	protected override void HandleSingleNeighboringExplosionLogical()
	{
	}
	
	protected override void HandleSingleNeighboringExplosionAnimation()
	{
		SpitToast();
	}
	  
	public void SpitToast()
	{
		animator.SetTrigger("Toast");
		AudioManager audio = UIController.shared.audioManager;
		audio.PlaySound(audio.toaster);
	}
}
