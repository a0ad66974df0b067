using UnityEngine;

/// <summary>
/// Controller of the intro story scene: its full-screen button sends IntroTapped once the story is
/// tapped through, which marks the intro as seen and starts the first level.
/// </summary>
public class IntroLevelScene : MonoBehaviour
{
	void IntroTapped()
	{
		UserData.current.DidCompleteIntro(1);
		UIController.shared.StartFirstLevelFromIntro();
	}
}
