/*
 * Declares one part of the partial small popup base class, which holds references to a text label
 * and to button labels that subclasses and their prefabs can fill in.
 */
using UnityEngine;
using TMPro;
	
public partial class SmallBaklavaPopup : BaklavaPopup {
	public TextMeshPro textAndTextboxLabel;
	
	public TextMeshPro yesButtonLabel;
	public TextMeshPro noButtonLabel;
	public TextMeshPro externalLinkButtonLabel;
	public TextMeshPro okayButtonLabel;
	public TextMeshPro backButtonLabel;
	public TextMeshPro returnToTitleScreenButtonLabel;
	public TextMeshPro undoButtonLabel;
	public TextMeshPro nextLevelButtonLabel;
	public TextMeshPro purchaseButtonLabel;
	public TextMeshPro giveUpButtonLabel;
	public TextMeshPro sendAccountButtonLabel;
	
	void Awake() {
		// Forwards to the base Awake so the dashboard-adjusted on-screen position is still
		// computed.
		base.Awake();
	}
}
