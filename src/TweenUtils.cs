/*
 * Static helpers that tween a target's "color" to white with a chosen alpha, using a 0–255 Color32
 * for TextMeshPro. Because RGB also goes to white, a tinted target loses its tint, and
 * FadeWithDelay waits before starting.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
public class TweenUtils  {

	public static void Fade32(TMPro.TextMeshPro tmp, byte targetAlpha, float duration)
	{
		Color fadeToColor = new Color32 (byte.MaxValue, byte.MaxValue, byte.MaxValue, targetAlpha);
		HOTween.To (tmp, duration, "color", new Holoville.HOTween.Plugins.Core.PlugColor32(fadeToColor));
	}

	public static void Fade<T>(T target, float targetAlpha, float duration)
	{
		Color fadeToColor = new Color (1.0f, 1.0f, 1.0f, targetAlpha);
		HOTween.To (target, duration, "color", fadeToColor);
	}

    public static void FadeWithDelay<T>(T target, float targetAlpha, float duration , float delay)
    {
        Color fadeToColor = new Color(1.0f, 1.0f, 1.0f, targetAlpha);
        // The false argument makes the end color absolute rather than relative to the current
        // color.
        TweenParms parms = new TweenParms().Prop("color", fadeToColor, false).Delay(delay);
        HOTween.To(target, duration, parms);
    }
}
