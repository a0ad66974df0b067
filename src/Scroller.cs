/*
 * Scrolls a content transform vertically inside a mask using drag and swipe gestures. Scrolling
 * has momentum after release, a stretchy zone past each end, and an ease back to the nearer end.
 * Drag handlers move the content and record recent velocities. On release, Update turns their
 * average into a speed that friction reduces every frame, and if the content has overshot when the
 * speed dies out, the ease back begins. Every move goes through SetScroll, which clamps the
 * position to the limits plus offScreenMargin.
 */
using UnityEngine;

public class Scroller : MonoBehaviour
{
	
	[Header("Mask & Content")]
	public Transform mask;
	public Transform content;

	[Header("Scroll Settings")]
	public float startPosition;

	[Header("Linked Objects")]
	public Camera scrollCamera;
	
	[System.NonSerialized]
	public bool inputEnabled = true;
	
	/// <summary>
	/// The camera's full visible height in world units, used to turn a pixel delta into a
	/// world-space delta.
	/// </summary>
	private float orthoSize2;
	/// <summary>
	/// Once set through contentHeight, this is never smaller than the mask height.
	/// </summary>
	private float _contentHeight = 10;
	
	private bool isScrollAnimPlaying;
	private bool isScrollBack;			
	private bool isEnterOffsetZone;
	
	private bool isDragging;

	private float scrollBackY;
	private float scrollPos;
	/// <summary>
	/// scrollMax is the lower content y (half the mask height) and scrollMin the higher one
	/// (content height minus half the mask height); in-range positions lie between them, so a mask
	/// of 4 and content of 10 give 2 to 8.
	/// </summary>
	private float scrollMax;
	private float scrollMin;

	private float scrollSpeed;

	private Vector3 contentPos;
	
	private Vector2 maskSize;


	private float[] dragDeltaPos;
	private float dragTime;
	private int dragDeltaPosIndex;
	/// <summary>
	/// Size of the buffer of recent drag velocities that is averaged on release.
	/// </summary>
	private int dragDeltaPosCount = 5;

	public float friction = 0.1f;
	public float maxSpeed = 50;

	public float offScreenMargin = 1;
	public float offScreenFriction = 0.8f;
	public float offScreenMaxSpeed = 2;

	public float goBackSpeed = 10;

	public float contentHeight{
		get{
			return _contentHeight;
		}
		
		set{
			SetContentHeight(value);
		}
	}
	
	void Awake()
	{
		if (scrollCamera == null)
			scrollCamera = UIController.shared.UICamera();
		
		maskSize = ((Vector2)mask.renderer.bounds.size);
		
		orthoSize2 = scrollCamera.orthographicSize * 2;
		
		scrollMax = maskSize.y * 0.5f;
		scrollMin = _contentHeight - maskSize.y * 0.5f;
		// startPosition 0 places the content at scrollMax and 1 at scrollMin; 0.5 with a range of
		// 2 to 8 gives 5.
		scrollPos = scrollMax + (scrollMin - scrollMax)*startPosition;
		contentPos = content.localPosition;
		contentPos.y = scrollPos;
		content.localPosition = contentPos;			
			
		CreateDeltaPos();
	}

	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	    if(isScrollAnimPlaying)
	    {
			float abs = Mathf.Abs (scrollSpeed);
			if(abs > 0.01f)
			{
				// Speed is in world units per second, while friction is applied once per frame.
				float newScrollPos = scrollPos + scrollSpeed * Time.deltaTime;		
				
				if(!isEnterOffsetZone)
				{
					// The first time the move crosses an end, speed is capped at offScreenMaxSpeed
					// and the stretchy zone begins; SetScroll below still moves to newScrollPos,
					// clamped to the margin.
					if(newScrollPos < scrollMax || newScrollPos > scrollMin)
					{
						scrollPos = (newScrollPos < scrollMax) ? scrollMax : scrollMin;
						scrollSpeed = Mathf.Clamp(scrollSpeed, -offScreenMaxSpeed, offScreenMaxSpeed);
						isEnterOffsetZone = true;			
					}
					else
					{
						// With friction 0.1, a speed of 50 drops to 45 on the next frame.
						scrollSpeed *= 1.0f - friction;
					}
				}
				else
				{
					if(newScrollPos == offScreenMargin || newScrollPos == scrollMin + offScreenMargin)
					{
						scrollSpeed = 0;								
					}
					else if(newScrollPos < scrollMax || newScrollPos > scrollMin)
					{
						// Past an end, offScreenFriction 0.8 cuts the speed to a fifth each frame.
						scrollSpeed *= 1.0f - offScreenFriction;
					}				
				}
				
				SetScroll(newScrollPos);
			}
			else
			{
				// Once the speed is below 0.01, an overshoot switches to the ease back toward the
				// nearer end.
				if(scrollPos < scrollMax || scrollPos > scrollMin)
				{
					if(scrollPos < scrollMax)
						scrollBackY = scrollMax;
					else
						scrollBackY = scrollMin;
					
					isScrollBack = true;
					scrollSpeed = 0;				
				}
				isScrollAnimPlaying = false;
			}
	    }
		else if(isScrollBack)
		{
			// Each frame covers 1/goBackSpeed of the remaining distance: with goBackSpeed 10 and 1
			// unit left, it moves 0.1, then 0.09, and snaps once under 0.01.
			scrollPos += (scrollBackY - scrollPos)/goBackSpeed;
			
			if(Mathf.Abs(scrollPos - scrollBackY) < 0.01f)
			{
				scrollPos = scrollBackY;
				isScrollBack = false;
			}
			
			SetScroll(scrollPos);
		}	    
	
	}

	void SetContentHeight(float height)
	{
		// Content shorter than the mask is treated as exactly mask-high, so scrollMin never falls
		// below scrollMax.
		if(height < maskSize.y)
			height = maskSize.y;
		
		if(_contentHeight == height)
			return;
		
		_contentHeight = height;
		
		scrollMin = height - maskSize.y * 0.5f;
		// Shrinking the content pulls the position back to the new end and stops all motion; the
		// transform itself moves on the next SetScroll.
		if(scrollPos > scrollMin)
		{
			scrollPos = scrollMin;
			isScrollBack = false;
			isScrollAnimPlaying = false;
		}
	}
	
	public void SetScroll(float y, bool asyncLoad = true)
	{ 
		// Allows up to offScreenMargin past each end, which is the room for the stretchy
		// overshoot.
		if(y < scrollMax - offScreenMargin)
		{
			y = scrollMax - offScreenMargin;
		}		
		else if(y > scrollMin + offScreenMargin)
		{			
			y = scrollMin + offScreenMargin;
		}
		
		scrollPos = contentPos.y = y;
		content.localPosition = contentPos;		
	}
	
	private void OnDragStart(Gesture gesture)
	{
		if(!inputEnabled)
			return;
		
		Vector3 touchPos = gesture.position;
		// A z of 10 gives ScreenToWorldPoint a depth in front of the camera.
		touchPos.z = 10;
		Vector3 touchWorldPoint = scrollCamera.ScreenToWorldPoint(touchPos);
		
		Vector3 maskPos = transform.position;
		float maskHalfWidth = maskSize.x * 0.5f;		
		float maskHalfHeight = maskSize.y * 0.5f;
		// Gestures that start outside the mask rectangle, centred on this object, are ignored;
		// isDragging stays false, so the later drag events do nothing.
		if(touchWorldPoint.x < maskPos.x - maskHalfWidth ||
			touchWorldPoint.x > maskPos.x + maskHalfWidth ||
			touchWorldPoint.y < maskPos.y - maskHalfHeight ||
			touchWorldPoint.y > maskPos.y + maskHalfHeight)
			return;
		
		// Starting a drag clears old velocities and halts any momentum or ease back.
		ClearDeltaPos();
		isDragging = true;		
		isScrollBack = false;
		isScrollAnimPlaying = false;
		isEnterOffsetZone = false;


	}
	
	private void OnDragEnd(Gesture gesture)
	{
		if(!inputEnabled || !isDragging)
			return;
		
		float deltaPos = gesture.deltaPosition.y;
		// Velocity is pixels per second since the last drag event; a zero delta records 0, which
		// the average skips.
		float deltaPosVel = (deltaPos != 0) ? deltaPos/(Time.time - dragTime) : 0;
		AddDeltaPos(deltaPosVel);
		
		
		// The averaged pixel speed is converted to world units: a camera height of 10, a 960-pixel
		// screen and 960 px/s give 10, which is then capped at plus or minus maxSpeed.
		scrollSpeed = orthoSize2 * (GetAverageDeltaPos()/(float)Screen.height);
		if(scrollSpeed> maxSpeed)
			scrollSpeed = maxSpeed;
		else if(scrollSpeed < -maxSpeed)
			scrollSpeed = -maxSpeed;

		isScrollAnimPlaying = true;			
		isDragging = false;


	}
	
	private void OnDrag(Gesture gesture)
	{		
		if(!inputEnabled || !isDragging)
			return;
		
		float deltaPos = gesture.deltaPosition.y;
		float time = Time.time;
		float deltaPosVel = (deltaPos != 0) ? deltaPos/(time - dragTime) : 0;		
		
		AddDeltaPos(deltaPosVel);		
		dragTime = time;		    
		
		// Dragging across the full screen height moves the content by the camera's full visible
		// height.
		float newScrollPos = scrollPos + orthoSize2 * (deltaPos/(float)Screen.height);
		if(newScrollPos < scrollMax ||  scrollPos > scrollMin)
		{
			float offScreenRate = 0;
			if(newScrollPos < scrollMax)
				offScreenRate = scrollMax - newScrollPos;
			else
				offScreenRate = scrollPos - scrollMin;
				
			// Past an end, the move is damped in proportion to how far past it is: halfway into
			// the margin gives (1 - 0.5) × 0.75, so 0.375 of the drag.
			float rate  = Mathf.Clamp(offScreenRate/offScreenMargin, 0f, 1f);
			newScrollPos = scrollPos + orthoSize2 * (deltaPos/(float)Screen.height) * (1f - rate) * 0.75f;
		}
		SetScroll(newScrollPos);
	}
	
	void CreateDeltaPos()
	{
		dragDeltaPos = new float[dragDeltaPosCount];
	}
	
	/// <summary>
	/// Writes into a ring of recent velocities that wraps back to index 0.
	/// </summary>
	void AddDeltaPos(float pos)
	{
		dragDeltaPos[dragDeltaPosIndex] = pos;
		if(++dragDeltaPosIndex == dragDeltaPosCount - 1)
			dragDeltaPosIndex = 0;		
	}
	
	void ClearDeltaPos()
	{
		dragDeltaPosIndex = 0;
		for(int i = 0; i < dragDeltaPosCount; i++)
		{
			dragDeltaPos[i] = 0;
		}
	}
	
	float GetAverageDeltaPos()
	{
		float sum = 0;
		int count = 0;		
		for(int i = 0; i < dragDeltaPosCount; i++)
		{
			if(dragDeltaPos[i] != 0)
			{
				sum += dragDeltaPos[i];
				count++;
			}	
		}
		// Zero entries are skipped, so an empty buffer gives a speed of 0 instead of dividing by
		// zero.
		return (count == 0) ? 0 : sum/(float)count;
	}

	#region EVENTS
	
	void OnEnable()
	{
		// Subscribe to all Events, take care of unsubscribing
		EasyTouch.On_Drag += OnDrag;
		EasyTouch.On_DragStart += OnDragStart;
		EasyTouch.On_DragEnd += OnDragEnd;
		
		// Swipes are sent to the same handlers as drags.
		EasyTouch.On_Swipe += OnDrag;
		EasyTouch.On_SwipeStart += OnDragStart;
		EasyTouch.On_SwipeEnd += OnDragEnd;		
	}
	
	void OnDisable()
	{
		// Unsubscribing in both places is harmless, because removing a handler that is not
		// attached does nothing.
		UnsubscribeEvent();
	}
	
	void OnDestroy()
	{
		UnsubscribeEvent();
	}
	
	void UnsubscribeEvent()
	{
		EasyTouch.On_Drag -= OnDrag;
		EasyTouch.On_DragStart -= OnDragStart;
		EasyTouch.On_DragEnd -= OnDragEnd;
		
		EasyTouch.On_Swipe -= OnDrag;
		EasyTouch.On_SwipeStart -= OnDragStart;
		EasyTouch.On_SwipeEnd -= OnDragEnd;
	}
	#endregion
}
