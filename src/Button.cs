/// EasyTouch plugin doesn't supports UI with UGUI system.
/// So I made this.

using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// Requires a BoxCollider2D, but Awake falls back to a 3D BoxCollider when no 2D one is found, and
/// the press animations resize whichever collider was found.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class Button : MonoBehaviour
{
	public enum Broadcast
	{
		SendMessage = 0,
		SendMessageUpwards,
		BroadcastMessage
	}
	
	protected enum MessageName
	{
		On_ButtonDown = 0,
		On_ButtonUp
	}
	/// <summary>
	/// Changing the value subscribes to or unsubscribes from the EasyTouch events, and setting the
	/// same value again does nothing. The touch handlers also test the backing field, so touches
	/// are ignored while it is false even if OnEnable has subscribed.
	/// </summary>
	public virtual bool doesReceiveTouches {
		get { return _doesReceiveTouches; }
		set {
			if (_doesReceiveTouches != value) {
				_doesReceiveTouches = value;
				if (_doesReceiveTouches) {
					SubscribeEvent ();
				} else {
					UnsubscribeEvent ();
				}
			}
		}
	}
	
	public string buttonName = "Button"; // use for specific method
	
	// give buttonState
	public enum ButtonState {
		Down = 0,
		Up,
		None,
	}
	
	/// <summary>
	/// Down is set on touch start, and Up on release or on a long drag. Update turns Up back into
	/// None, so a caller that polls this sees Up only briefly.
	/// </summary>
	public ButtonState buttonState {
		get { return _buttonState; }
	}
	
	private bool buttonUpAnimationInProgress;
	public bool enableSquishAnimation;
	
	/// <summary>
	/// Only one of coll and coll2D is used, chosen in Awake. collSize keeps the collider's starting
	/// size so that a release can restore it.
	/// </summary>
	private BoxCollider coll;
	private BoxCollider2D coll2D;
	private Vector2 collSize;
	
	/// <summary>
	/// Never set in this class, but all three touch handlers test it, so a subclass can set it to
	/// block presses.
	/// </summary>
	protected bool isDisabled = false;
	
	public enum InteractionType
	{
		Event=0,
		Include,
	};
	
    /// <summary>
    /// A press shrinks x and y to 90%, and the collider is divided by this ratio so its hit area
    /// stays about the same in world space: a size of 1 becomes about 1.111, and 1.111 × 0.9 ≈ 1.
    /// </summary>
    private float scaleAnimationRatio = 0.9f;
	private Vector3 oScale;
	private bool buttonIsUp = true;
	
	public float squishAnimationDuration = 0.6f;
	public float squishAnimationScaleX = 0.1f;
	public float squishAnimationScaleY = 0.1f;
	/// <summary>
	/// The position in the idle squish cycle, which runs from 0 up to squishAnimationDuration and
	/// back. Awake sets it to half the duration, which is the point where the squish leaves the
	/// scale unchanged.
	/// </summary>
	private float squishAnimationTime = 1.0f;
	private float squishAnimationDirection = 1.0f;
	
	Button.ButtonState _buttonState = ButtonState.None;
	
	public delegate void ButtonUpHandler(Button  button);
	public delegate void ButtonDownHandler(Button  button);
	/// <summary>
	/// These events are static, so every subscriber hears every Button and must tell them apart by
	/// the Button passed in. They fire only when interaction is Event and useBroadcast is false.
	/// </summary>
	public static event ButtonUpHandler On_ButtonUp;
	public static event ButtonDownHandler On_ButtonDown;
	
	bool _doesReceiveTouches = true;
	public bool isActive = true;
	public bool isSwipeOut = true; // when finger leave button area release button
	
	public bool scaleAnimation = true;		// animate button
	
	public InteractionType interaction = InteractionType.Event;
	
	public GameObject receiverGameObject;   // if message broadcasting
	public Broadcast messageMode = Broadcast.SendMessage;
    public bool useBroadcast = true;      // use broadcasting or event ?
	
	public bool useSpecificalMethod = true;  // use specific method for button down & up ?
	public string downMethodName;   // name of downMethod
	public string upMethodName;   // name of upMethod
	
	/// <summary>
	/// The finger that owns the current press, or -1 when no finger does. Only that finger's move
	/// and up events are handled.
	/// </summary>
	private int buttonFingerIndex = -1;

	virtual protected void Awake()
	{
		oScale = transform.localScale;

		coll2D = this.GetComponent<BoxCollider2D> ();
		if (coll2D != null) {
			collSize = coll2D.size;
		} else {
			coll = this.GetComponent<BoxCollider> ();
			collSize = coll.size;
		}
		
		squishAnimationTime = squishAnimationDuration / 2.0f;
	}

	// Use this for initialization
	virtual protected void Start () 
	{
		_buttonState = ButtonState.None;
		buttonFingerIndex = -1;
	}
	
	// Update is called once per frame
	virtual protected void Update ()
	{
		// Up is kept for at most one Update before it becomes None.
		if (_buttonState == ButtonState.Up) {
			_buttonState = ButtonState.None;
		}

		if (enableSquishAnimation)
		{
			// The idle squish runs only while the button is up and no release tween is running.
			// Otherwise the squish time is reset.
			if (!buttonUpAnimationInProgress && buttonIsUp)
			{
				squishAnimationTime += squishAnimationDirection*Time.deltaTime;
				
				// Bounces the time off both ends. For example, with a duration of 0.6 and a time
				// of 0.65, the direction flips and the time becomes 1.2 − 0.65 = 0.55.
				if (squishAnimationTime > squishAnimationDuration)
				{
					squishAnimationDirection = -1.0f;
					squishAnimationTime = squishAnimationDuration*2.0f - squishAnimationTime;
				}
				else if (squishAnimationTime < 0)
				{
					squishAnimationDirection = 1.0f;
					squishAnimationTime = -squishAnimationTime;
				}
				// The factor ranges over ±duration/2 × the squish scale. With 0.6 and 0.1 this
				// gives 0.97 to 1.03 of the starting scale.
				float newScaleX = 1.0f + (squishAnimationTime - squishAnimationDuration*0.5f)*squishAnimationScaleX;
				float newScaleY = 1.0f + (squishAnimationTime - squishAnimationDuration*0.5f)*squishAnimationScaleY;
				
				// The z scale is set to 1 rather than taken from the starting scale.
				transform.localScale = new Vector3(oScale.x*newScaleX,
				                                   oScale.y*newScaleY, 1f);
			}else{
				squishAnimationTime = 1.0f;
			}
		}
	}
	
	/// <summary>
	/// The button sends nothing when interaction is Include. Otherwise it either fires the static
	/// events, or sends a Unity message to receiverGameObject in the mode set by messageMode.
	/// </summary>
	private void RaiseEvent(MessageName msg){
		if(interaction == InteractionType.Event){
			
			if(!this.useBroadcast){
				switch(msg){
					case MessageName.On_ButtonDown:
						if(On_ButtonDown != null){
							On_ButtonDown(this);
						}
						break;
					case MessageName.On_ButtonUp:
						if(On_ButtonUp != null){
							On_ButtonUp(this);
						}
						break;
				}                    
			}	
			else{
				// The default message name is the enum name, "On_ButtonDown" or "On_ButtonUp". It
				// is replaced by downMethodName or upMethodName when useSpecificalMethod is on and
				// that name is not empty.
				string methodSent = msg.ToString();
				if(msg == MessageName.On_ButtonDown && downMethodName != string.Empty && useSpecificalMethod){
					methodSent = downMethodName;
				}
				if(msg == MessageName.On_ButtonUp && upMethodName != string.Empty && useSpecificalMethod){
					methodSent = upMethodName;
				}
				
				if(receiverGameObject != null){				
					switch(messageMode){
						case Broadcast.BroadcastMessage:
							// DontRequireReceiver means no error is raised if no component on the
							// receiver has a method by that name.
							receiverGameObject.BroadcastMessage(methodSent,this,SendMessageOptions.DontRequireReceiver);
							break;
						case Broadcast.SendMessage:
							receiverGameObject.SendMessage(methodSent,this,SendMessageOptions.DontRequireReceiver);
							break;
						case Broadcast.SendMessageUpwards:
							receiverGameObject.SendMessageUpwards(methodSent,this,SendMessageOptions.DontRequireReceiver);
							break;
					}  
				}
				else{
					// Without a receiver the message is dropped and only this error is logged.
					Debug.LogError("Button : "+buttonName+" : you must setup receiver gameobject");
				}
			}
		}
	}
	
	/// <summary>
	/// Subscribes whatever doesReceiveTouches holds. The handlers check that flag themselves.
	/// </summary>
	void OnEnable(){
		this.SubscribeEvent();
	}
	
	void OnDisable(){
		this.UnsubscribeEvent();
	}
	
	void OnDestroy(){
		this.UnsubscribeEvent();	
	}
	
	protected virtual void SubscribeEvent(){
		// Removed first, so subscribing from both OnEnable and the setter adds each handler once.
		UnsubscribeEvent();
		EasyTouch.On_TouchStart += On_TouchStart;
		EasyTouch.On_TouchDown += On_TouchDown;
		EasyTouch.On_TouchUp += On_TouchUp;
		
	}
	
	protected virtual void UnsubscribeEvent(){
		EasyTouch.On_TouchStart -= On_TouchStart;
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_TouchUp -= On_TouchUp;
	}

	/// <summary>
	/// A touch claims the button only if EasyTouch picked this GameObject. The button records the
	/// finger, sets Down, raises the down event and then starts the press animation.
	/// </summary>
	private void On_TouchStart (Gesture gesture)
	{
		if(this._doesReceiveTouches && this.isActive && !this.isDisabled
		   && gesture.GetCurrentPickedObject() == this.gameObject)
		{
			buttonFingerIndex = gesture.fingerIndex;
			
			this._buttonState = ButtonState.Down;
			
			//perform static action
			RaiseEvent(MessageName.On_ButtonDown);	
			
			//perform animation
			this.OnButtonDown();
		}
	}
	
	/// <summary>
	/// Handles only the owning finger while it moves. If isSwipeOut is on and the finger leaves the
	/// button, the finger is released and the state goes to None without any up event.
	/// </summary>
	private void On_TouchDown (Gesture gesture)
	{
		if(this._doesReceiveTouches && this.isActive && !this.isDisabled && gesture.fingerIndex == buttonFingerIndex)
		{	
			if(this.isSwipeOut){
				GameObject pickObj = EasyTouch.GetCurrentPickedObject(gesture.fingerIndex);
				if(this.isSwipeOut && pickObj != gameObject ){		
					buttonFingerIndex = -1;
					
					this._buttonState = ButtonState.None;
				
					//perform animation
					this.OnButtonSwipeOut();
				}
			}
			// A press that is still Down ends when the finger moves more than √2000 ≈ 44.7 units
			// from where it started. The button is released visually and set to Up, but no up
			// event is raised.
			if(_buttonState == ButtonState.Down){					

				if((gesture.position - gesture.startPosition).sqrMagnitude > 2000){
					buttonFingerIndex = -1;
					this._buttonState = ButtonState.Up;
					
					//perform animation
					this.OnButtonUp();
				}
			}
		}

	}

	private void On_TouchUp (Gesture gesture)
	{
		// For the owning finger, the up event is raised only if the finger lifts over this button
		// and touches are still accepted. The state is set to Up and the finger released in every
		// case.
		if (gesture.fingerIndex == buttonFingerIndex) {
			if(this._doesReceiveTouches && this.isActive && !this.isDisabled
			   && gesture.GetCurrentPickedObject() == this.gameObject)
			{	
				//perform static action
				RaiseEvent(MessageName.On_ButtonUp);	
				
				//perform animation
				this.OnButtonUp();
			}

			this._buttonState = ButtonState.Up;
			buttonFingerIndex = -1;
		}
	}
	
	/// <summary>
	/// Called by the release tween when it ends, which lets the idle squish resume.
	/// </summary>
	void ButtonUpAnimationComplete()
	{
		buttonUpAnimationInProgress = false;
	}
	
	/// <summary>
	/// Setting buttonIsUp to false stops the idle squish. A 0.1 s tween shrinks x and y while
	/// keeping z, and the collider is enlarged at once so the hit area does not shrink.
	/// </summary>
	virtual protected void OnButtonDown(){
		buttonIsUp = false;
		if(scaleAnimation){
			// Animation
			TweenParms parms = new TweenParms();
			parms.Prop("localScale",new Vector3(oScale.x*scaleAnimationRatio,oScale.y*scaleAnimationRatio, oScale.z));
            parms.Ease(EaseType.EaseInSine);
			
			HOTween.To(gameObject.transform, 0.1f, parms);
			
			//resize collider
			if(coll2D != null){
				coll2D.size = collSize/scaleAnimationRatio;		
			}
			else if(coll != null){
				coll.size = collSize/scaleAnimationRatio;
			}
		}
	}
	
	/// <summary>
	/// Starts a 0.35 s bouncing tween back to the starting scale, and blocks the squish until
	/// ButtonUpAnimationComplete runs. The collider is restored at once, not when the tween ends.
	/// </summary>
	virtual protected void OnButtonUp(){
		buttonIsUp = true;
		if(scaleAnimation){
			buttonUpAnimationInProgress = true;
			// Animation
			TweenParms parms = new TweenParms();
			parms.Prop("localScale",oScale);
			parms.OnComplete(ButtonUpAnimationComplete);
			parms.Ease(EaseType.EaseOutBounce);
			HOTween.To(gameObject.transform, 0.35f, parms);
			
			//resize collider			
			if(coll2D != null){
				coll2D.size = collSize;		
			}
			else if(coll != null){
				coll.size = collSize;
			}
		}
	}
	
	/// <summary>
	/// Works like OnButtonUp but uses a shorter 0.1 s sine ease, and is used when the finger slides
	/// off the button.
	/// </summary>
	virtual protected void OnButtonSwipeOut(){
		buttonIsUp = true;
		if(scaleAnimation){
			buttonUpAnimationInProgress = true;
			// Animation
			TweenParms parms = new TweenParms();
			parms.Prop("localScale",oScale);
			parms.OnComplete(ButtonUpAnimationComplete);
            parms.Ease(EaseType.EaseOutSine);
			
			HOTween.To(gameObject.transform, 0.1f, parms);
			
			//resize collider
			if(coll2D != null){
				coll2D.size = collSize;				
			}
			else if(coll != null){
				coll.size = collSize;
			}
		}
	}

}
