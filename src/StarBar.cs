/*
 * Draws a progress bar made of segments, plus star unlocks. SetPercentage clamps the target and
 * either draws it at once or tweens the _animP field with HOTween. Each tween update redraws
 * through ShowPercentage. ShowPercentage turns the fraction into a length along the fixed segment
 * lengths, fills each mask, and triggers star animators up to numStarsToUnlock. Reset kills any
 * tween, hides the masks and resets the stars.
 */
using UnityEngine;
using Holoville.HOTween;

public class StarBar : MonoBehaviour 
{
    /// <summary>
    /// Awake reads one length per mask, so masks must not outnumber these entries.
    /// </summary>
    private float[] lengths = {3.43f, 3.14f, 3.03f};
    private float _percentage = 0.0f;
    private float totalLength;
    int numStarsToUnlock = 0;

    [System.NonSerialized]
    public float _animP;

    private bool[] unlockedStars;
    private GameObject[] maskGos;

    public float[] starPercentages;

    public float barSpeed = 20;

    private bool isAnimationPlaying = false;
    
    [Header("Linked Objects")]
    public Transform[] masks;
    public Animator[] stars;
    
    void Awake () 
    {
        int maskCount = masks.Length;
        maskGos = new GameObject[maskCount];

        totalLength = 0.0f;

        for (int i = 0; i < maskCount; i++)
        {
            totalLength += lengths[i];
            maskGos[i] = masks[i].gameObject;
        }

        // One flag per star percentage; the stars array must be at least this long.
        unlockedStars = new bool[starPercentages.Length];

        for (int i = 0; i < unlockedStars.Length; i++)
        {
            unlockedStars[i] = false;
        }
    }

    public void SetPercentage(float percentage, int numStarsUnlocked, bool withAnimation = true)
    {
        percentage = Mathf.Clamp(percentage, 0.0f, 1.0f);

        // Stored before the equality check, so a new star count at an unchanged percentage only
        // appears at the next draw.
        numStarsToUnlock = numStarsUnlocked;

        if(percentage == _percentage)
        {
            return;
        }

        if(isAnimationPlaying) HOTween.Kill(this);

        if(!withAnimation)
        {
            ShowPercentage(percentage);
        }
        else
        {
            _animP = _percentage;
            
            // Duration grows with distance; e.g. going from 0 to 0.5 at barSpeed 20 takes 0.5 / 20
            // * 100 = 2.5 seconds.
            float time = (percentage - _percentage) / barSpeed * 100.0f;

            HOTween.To(this, time, new TweenParms().Prop("_animP", percentage).OnUpdate(UpdatePercentage).Ease(EaseType.EaseOutSine).OnComplete(OnPercentageAnimDidFinish));
            isAnimationPlaying = true;
        }

        // The target is stored at once, so a later call starts its tween from this target, not
        // from the value shown mid-animation.
        _percentage = percentage;
    }

    private void ShowPercentage(float percentage)
    {
        float elapsedLength = 0.0f;
        // Example with three masks: totalLength is 9.6, so 0.5 gives 4.8. Segment 0 fills fully at
        // 3.43. Segment 1 gets 1.37 / 3.14 ≈ 0.436, a rotation of about 39 degrees. Segment 2 is
        // left alone.
        float percentageLength = totalLength * percentage;
        
        for(int i = 0; i < lengths.Length; i++)
        {
            // Segments past the length are not hidden here, so a smaller value does not clear
            // them; only Reset hides masks.
            if(percentageLength > elapsedLength)
            {
                maskGos[i].SetActive(true);
                
                float maskPercentage = Mathf.Min((percentageLength - elapsedLength) / lengths[i], 1);
                
                // The middle segment fills by rotating up to 90 degrees; the others scale in x up
                // to their own length.
                if(i == 1)
                {
                    masks[i].localRotation = Quaternion.Euler(0,0,90 * maskPercentage);
                }
                else
                {
                    masks[i].localScale = new Vector3(lengths[i] * maskPercentage, 1, 1);
                }
            }
            
            elapsedLength += lengths[i];
        }

        for(int i = 0; i < numStarsToUnlock; i++)
        {
            if(!unlockedStars[i])
            {
                UnlockStar(i);
            }
        }
    }

    private void UpdatePercentage()
    {
        ShowPercentage(_animP);
    }

    private void OnPercentageAnimDidFinish()
    {
        isAnimationPlaying = false;
    }

    public void UnlockStar(int index)
    {
        unlockedStars[index] = true;
        stars[index].SetTrigger("Show");
    }

    private void ResetStars()
    {
        for(int i = 0; i < unlockedStars.Length; i++)
        {
            unlockedStars[i] = false;
            stars[i].SetTrigger("Reset");
        }
    }

    public void Reset()
    {
        if(isAnimationPlaying)
        {
            isAnimationPlaying = false;
            HOTween.Kill(this);
        }

        _percentage = 0;

        for(int i = 0; i <  maskGos.Length; i++)
        {
            maskGos[i].SetActive(false);
        }

        ResetStars();
    }
}
