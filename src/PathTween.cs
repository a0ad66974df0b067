/*
 * Moves its GameObject along a linear HOTween path each time it is enabled, then calls
 * On_AnimationComplete and, by default, destroys the object. OnEnable reads the path set by Init,
 * so Init has to run before the component is enabled. Without a gap between loops a single tweener
 * is used and reused; with a gap the tween and an interval are looped as a sequence.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class PathTween : MonoBehaviour {
	Vector3[] path;
	public bool destroyOnComplete = true;
	Holoville.HOTween.Tweener tweener;
	Holoville.HOTween.Sequence seq;
	public float duration = 0.5f;
	bool relative = true;
	EaseType easeType = EaseType.EaseInOutSine;
	int numLoops = 1;
	LoopType loopType;
	float timeBetweenLoops = 0;
	public Baklava.SimpleCallback On_AnimationComplete;
	
	// Use this for initialization
	void Start () {
	
	}
	
	public void Init(Vector3 target){
		path = new Vector3[2];
		path[0] = Vector3.zero;
		// The path is relative to the current position. For example, a position of (1,0,0) and a
		// target of (4,2,0) give the points (0,0,0) and (3,2,0). Loop type and the gap between
		// loops are left as they were.
		path[1] = target-gameObject.transform.position;
		relative = true;
		easeType = EaseType.EaseInOutSine;
		numLoops = 1;
	}
	
	public void Init(Vector3[] aPath, EaseType anEaseType = EaseType.EaseInOutSine, LoopType aLoopType = LoopType.Restart, int aNumLoops = 1, float aTimeBetweenLoops = 0){
		// This path is used as absolute world positions.
		path = aPath;
		relative = false;
		numLoops = aNumLoops;
		easeType = anEaseType;
		loopType = aLoopType;
		timeBetweenLoops = aTimeBetweenLoops;
	}
	
	void OnEnable () {
		if(timeBetweenLoops > 0){
			//make a sequence!
			PlugVector3Path plugPath = new PlugVector3Path(path, relative, PathType.Linear);
			TweenParms parms = new TweenParms().Prop("position", plugPath).Ease(easeType).OnComplete(PathAnimationDidComplete);
			
			// Any earlier sequence is killed before a new one replaces it, so re-enabling never
			// leaves two playing.
			if(seq != null){
				seq.Kill();
			}
			
			Holoville.HOTween.Tweener pathTweener = HOTween.To(transform, duration, parms);
			seq = new Holoville.HOTween.Sequence();
			
			seq.Append(pathTweener);
			seq.AppendInterval(timeBetweenLoops);
			seq.loopType = loopType;
			seq.loops = numLoops;	
			seq.Play();
		}
		else{
			PlugVector3Path plugPath = new PlugVector3Path(path, relative, PathType.Linear);
			TweenParms parms = new TweenParms().Prop("position", plugPath).Ease(easeType).OnComplete(PathAnimationDidComplete);
			
			if(numLoops != 1){
				parms.Loops(numLoops, loopType);
			}
			// The tweener is reused on re-enable. It is cleared on completion, so a finished
			// animation gets a new one.
			if(tweener != null){
				tweener.ResetAndChangeParms(TweenType.To, duration, parms);
				
			}
			else {
				tweener = HOTween.To(transform, duration, parms);
			}
		}
	}
	
	void PathAnimationDidComplete () 
	{
		// The callback runs before the optional destroy.
		tweener = null;

		if (On_AnimationComplete != null)
			On_AnimationComplete();
		
		if (destroyOnComplete)
			Destroy(gameObject);
	}
	
	/// <summary>
	/// Kills any tween still running so nothing keeps driving a destroyed transform.
	/// </summary>
	void OnDestroy(){
		if(tweener != null){
			tweener.Kill();
		}
		if(seq != null){
			seq.Kill();
		}
	}
}
