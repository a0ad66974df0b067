/*
 * Shows a score label that rises half a unit over 0.75 seconds while fading to transparent white,
 * then destroys itself.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class ScoreAnimation : MonoBehaviour
{
	public void StartForScore(int score)
	{
		TMPro.TextMeshPro tmpro = GetComponent<TMPro.TextMeshPro>();
		tmpro.text = score.ToString();
		
		// Score/300 × 0.25, clamped to 0.3–0.65: a score of 600 gives 0.5, and scores below 360
		// get the 0.3 floor.
		float scale = (float)score / 300;
		float labelScale = scale * 0.25f;
		if (labelScale < 0.3f) labelScale = 0.3f;
		if (labelScale > 0.65f) labelScale = 0.65f;
		
		transform.localScale = new Vector3(labelScale, labelScale, 1);

		TweenParms parms = new TweenParms();
		parms.Prop("localPosition", transform.localPosition + new Vector3(0, 0.5f, 0));

		parms.OnComplete(OnAnimationComplete);
		parms.Ease(EaseType.EaseOutQuad);

		HOTween.To(transform, 0.75f,  parms);


		Color32 endColor = new Color32(255, 255, 255, 0);

		// The fade starts after 0.25 seconds, so it ends together with the rise.
		TweenParms parms2 = new TweenParms().Prop("color", new PlugColor32(endColor), false).Delay(0.25f);
		
		HOTween.To(tmpro, 0.5f, parms2);
	}
	
	private void OnAnimationComplete()
	{
		Destroy(gameObject);
	}
}
