using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// sequenceID is only set by the private Init; nothing else here reads it.
/// </summary>
public class TutorialChef : MonoBehaviour 
{
	public TutorialText tutorialBubbleText;

	private int sequenceID = -1;

	private void Init(int aSequenceID)
	{
		sequenceID = aSequenceID;
	}

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
