/*
 * Shows tutorial bubble text. The first SetText only sets the localization key; later calls also
 * fade the label to opaque and then show the OK button. Pressing OK hides the button and fades the
 * label out, and when that fade ends, sequence 1 is reported as ended.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class TutorialText : MonoBehaviour 
{
	private string prevText;

	public TMPro.TextMeshPro	labelTextMeshPro;
	public BLocalizeTMPro		labelLocalizer;

	public GameObject okButton;

	void Awake()
	{

	}

	public void SetText(string text)
	{	
		if(prevText == null)
		{
			StartWithText(text);
		}
		else
		{
			ReappearWithText(text);
		}

		// A null prevText means nothing has been shown yet, which selects StartWithText over the
		// fading path.
		prevText = text;
	}

	private void StartWithText(string text)
	{
		labelLocalizer.UpdateStringKey(text);
	}

	private void ReappearWithText(string text)
	{
		labelLocalizer.UpdateStringKey(text);

		Color color = new Color32(255, 255, 255, 255);
		TweenParms tweenParms = new TweenParms().Prop("color", new PlugColor32(color)).OnComplete(TextAppearAnimationDidEnd);
		HOTween.To(labelTextMeshPro, 0.16f, tweenParms);
	}

	private void TextAppearAnimationDidEnd()
	{
		okButton.SetActive(true);
	}

	private void TextDisappearAnimationDidEnd()
	{
        EventManager.TutorialChefSequenceEnded(1);
	}

	private void OKButtonPressed()
	{
		Color color = new Color32(255, 255, 255, 0);
		TweenParms tweenParms = new TweenParms().Prop("color", new PlugColor32(color)).OnComplete(TextDisappearAnimationDidEnd);
		HOTween.To(labelTextMeshPro, 0.16f, tweenParms);
		
		okButton.SetActive(false);
	}
}
