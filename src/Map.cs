/*
 * Runs the vertically scrolling map. Awake stacks one MapPiece per configured item and scrolls to
 * 0. EasyTouch drag and swipe callbacks move mainContainer directly and record drag velocities.
 * Update carries the release velocity on as inertia, with friction, a speed cap past the limits
 * and an eased return into range. Every scroll change goes through SetScroll, which clamps the
 * position and keeps only the piece nearest the view and its neighbours loaded. The first
 * synchronous piece load sets the scale so a sprite fills the screen width, which also recomputes
 * scrollMin.
 */
using UnityEngine;
using System.Collections.Generic;


public class Map : MonoBehaviour 
{
	public Transform mainContainer;
	public Transform pieceContainer;
	public Transform pointContainer;
	public Transform roadBlocks;
	public Transform truck;
	public GameObject piecePrefab;

	/// <summary>
	/// Each entry becomes one piece: entry i is placed at pieceHeight * i and loads that entry's
	/// sprite names into its prefab.
	/// </summary>
	public List<MapPieceItem> mapPieceItems;

	private int currentPieceIndex = -1;
	private List<MapPiece> pieces = new List<MapPiece>();

	private float orthoSize2;
	private bool isScrollAnimPlaying = false;
	private bool isScrollBack;
	private bool isEnterOffsetZone;
	private float scrollBackY;
	private float scrollPos;
	private float scrollMin;
	private float scrollMax;
	private float scrollSpeed;

	// Values to store deltaPosition over last few frames
	private float[] dragDeltaPos;
	/// <summary>
	/// Time of the previous OnDrag call; both drag handlers divide the pixel delta by the time
	/// since then to get pixels per second.
	/// </summary>
	private float dragTime;
	private int dragDeltaPosIndex = 0;
	private int dragDeltaPosCount = 5;

	private Vector3 mainContainerPos;

	//
	//	Variables for inspector
	//
	public bool inputEnabled = true;
	public bool scrollEnabled = true;
	public float pieceHeight = 10.24f;
	public float contentTopPadding = 4f;
	public float scrollFriction = 0.1f;
	public float scrollMaxSpeed = 50;
	public float scrollOffScreenPadding = 0.25f;
	public float scrollOffScreenFriction = 0.8f;
	public float scrollOffScreenMaxSpeed = 2;
	public float scrollBackSpeed = 10f;
	public float itemOffset = 0.1f;

	//
	//	Variables for dynamic scale ( cloud game )
	//
	private float realPieceHeight;
	private float realScrollOffScreenPadding;
	private float realContentTopPadding;
	private float scrollScale;
	private bool didSetScale = false;


	/// <summary>Returns the current scroll position on the Map (controlled by the player).</summary>
	public float GetScrollPos()
	{
		return scrollPos;
	}

	void Awake()
	{
		// Visible world height; multiplying a pixel delta by orthoSize2 / Screen.height turns it
		// into world units.
		orthoSize2 = Camera.main.orthographicSize * 2;
		mainContainerPos = mainContainer.localPosition;
		CreateDeltaPos();

		int count = mapPieceItems.Count;
		for(int i = 0; i < count; i++)
		{
			GameObject go = (GameObject)Instantiate( piecePrefab );
			go.name = "Piece " + ( i + 1 );
			Transform tr = go.transform;
			tr.parent = pieceContainer;
			tr.localPosition = new Vector3(0, pieceHeight * i, 0);
			MapPiece mapPiece = go.GetComponent<MapPiece>();
			MapPieceItem spritesForPiece = mapPieceItems[i];
			mapPiece.Init(spritesForPiece.spriteNames, spritesForPiece.prefab );

			pieces.Add(mapPiece);
		}

		// scrollScale starts at 0, so this call does run. The synchronous scroll that follows
		// loads the nearby pieces at once and then rescales from the first sprite width.
		SetScale(1);

		// NOTE: The first time we update this it needs to bring in the first piece and then scale the whole page based on the size of it's sprite(s)
		SetScroll(0, false);
	}

	/// <summary>
	/// Returns early if the scale is unchanged. Otherwise it recomputes the scaled sizes, the
	/// container offsets and scrollMin.
	/// </summary>
	void SetScale(float scale)
	{
		if(scrollScale == scale)
		{
			return;
		}

		scrollScale = scale;

		realPieceHeight = pieceHeight * scale;
		realScrollOffScreenPadding = scrollOffScreenPadding * scale ;
		realContentTopPadding = contentTopPadding * scale;

		for(int i = 0; i < pieces.Count; i ++ )
		{
			// Pieces keep unscaled spacing because mainContainer's scale is applied on top of
			// them.
			pieces[i].transform.localPosition = new Vector3(0, pieceHeight * i, 0);
		}
		// Scale the container
		mainContainer.localScale = new Vector3(scale, scale, 1);

		// Move the point container
		float top = ((pieceHeight * 0.5f) - ((Camera.main.orthographicSize) / scale));

		Vector3 pointPos = pointContainer.localPosition;
		Vector3 piecePos = pieceContainer.localPosition;
		Vector3 rbPos = roadBlocks.localPosition;

		// With pieceHeight 10.24, orthographic size 5 and scale 1, top is 5.12 - 5 = 0.12. All
		// three containers go to 0.12 - 0.25 = -0.13, and the point and road-block containers then
		// move up by itemOffset.
		pointPos.y = piecePos.y = rbPos.y = top - realScrollOffScreenPadding;

		// Just because it now looks incorrect
		pointPos.y += itemOffset;
		rbPos.y += itemOffset;


		pointContainer.localPosition = pointPos;
		pieceContainer.localPosition = piecePos;
		roadBlocks.localPosition = rbPos;

		// Lowest scroll value, reached at the last piece. With 3 pieces and the numbers above:
		// -20.48 - 0.24 + 0.5 + 4 = -16.22.
		scrollMin = 
			-(realPieceHeight * (pieces.Count - 1)) 
			- (top * 2) 
			+ (realScrollOffScreenPadding * 2);

		scrollMin += realContentTopPadding;
	}

	void Update()
	{
		if(scrollEnabled == false)
		{
			return;
		}

		if(isScrollAnimPlaying)
		{
			float realScrollSpeed = Mathf.Abs(scrollSpeed);
			if(realScrollSpeed > 0.01f) // Give consideration on floating point precisison
			{
				// scrollSpeed is in world units per second, so it is scaled by frame time here.
				// The friction below is applied per frame.
				float toScrollY = scrollPos + scrollSpeed * Time.deltaTime;
				
				if(isEnterOffsetZone == false)
				{
					if(toScrollY > scrollMax || toScrollY < scrollMin)
					{
						scrollPos = (toScrollY > scrollMax) ? scrollMax : scrollMin;
						
						// On first leaving the range, the speed is capped to
						// ±scrollOffScreenMaxSpeed and the stronger off-screen friction takes
						// over.
						scrollSpeed = Mathf.Clamp(scrollSpeed, -scrollOffScreenMaxSpeed, scrollOffScreenMaxSpeed);
						isEnterOffsetZone = true;
					}
					else
					{
						// Example: speed 10 with friction 0.1 becomes 9 on the next frame, then
						// 8.1.
						scrollSpeed = scrollSpeed * ( 1.0f - scrollFriction );
					}
				}
				else
				{
					if(toScrollY == scrollMax + realScrollOffScreenPadding || toScrollY == scrollMin - realScrollOffScreenPadding)
					{
						scrollSpeed = 0;
					}
					else if(toScrollY > scrollMax || toScrollY < scrollMin)
					{
						scrollSpeed = scrollSpeed * ( 1.0f - scrollOffScreenFriction );
					}
				}
				
				SetScroll(toScrollY, true);
			}
			else
			{
				// Once the speed falls below 0.01 while out of range, the eased scroll-back to the
				// nearest limit starts.
				if(scrollPos > scrollMax || scrollPos < scrollMin)
				{
					if(scrollPos > scrollMax)
					{
						scrollBackY = scrollMax;
					}
					else
					{
						scrollBackY = scrollMin;
					}
					
					isScrollBack = true;
					scrollSpeed = 0;
				}

				isScrollAnimPlaying = false;
			}
		}
		else
		{
			if(isScrollBack)
			{
				// Each frame closes 1/scrollBackSpeed of the gap. With 10, a 0.25 gap shrinks by
				// 0.025, then 0.0225, and snaps once under 0.01.
				scrollPos += (scrollBackY - scrollPos) / scrollBackSpeed;
				
				if(Mathf.Abs(scrollPos - scrollBackY) < 0.01f)
				{
					scrollPos = scrollBackY;
					isScrollBack = false;
				}
				
				SetScroll(scrollPos, true);
			}
		}
	}

	public void SetScroll(float y, bool asyncLoad = true)
	{
		// Positions may go past either limit by at most the scaled padding.
		if(y > scrollMax + realScrollOffScreenPadding)
		{
			y = scrollMax + realScrollOffScreenPadding;
		}
		else if(y < scrollMin - realScrollOffScreenPadding)
		{
			y = scrollMin - realScrollOffScreenPadding;
		}
		
		scrollPos = mainContainerPos.y = y;
		mainContainer.localPosition = mainContainerPos;

		
		// Nearest piece from the scroll position, rounded by adding 0.5 before the cast. Example:
		// scrollPos -15 and piece height 10.24 give 1.46 + 0.5, so index 1.
		int closestPieceIndex = (int)(-scrollPos / realPieceHeight + 0.5f);
		ClosestIndex(closestPieceIndex, asyncLoad);
	}

	private void ClosestIndex(int index, bool asyncLoad)
	{
		if(currentPieceIndex != index)
		{
			currentPieceIndex = index;
			
			for(int i = 0; i < pieces.Count; i++)
			{
				// Pieces index-1, index and index+1 are loaded; every other piece is unloaded.
				// Nothing changes until the nearest index changes.
				if(index == i - 1 || index == i || index == i + 1)
				{
					if(pieces[i].isReady == false)
					{
						pieces[i].Load(asyncLoad);

						// Only a synchronous load sets the scale, and only once, because
						// asynchronous loads may not be ready yet.
						if(asyncLoad == false)
						{
							if(didSetScale == false)
							{
								SetScaleForSpriteWidth(pieces[i].SpriteWidth());
							}
						}
					}
				}
				else
				{
					if(pieces[i].isReady)
					{
						pieces[i].Unload();
					}
				}
			}
		}
	}

	private void SetScaleForSpriteWidth(float spriteWidth)
	{
		float screenWidth = Baklava.Functions.GetWorldSize().x;
		// Example: a world width of 7.2 and a sprite width of 6.4 give a scale of 1.125.
		float scale = screenWidth / spriteWidth;
		SetScale(scale);
		didSetScale = true;
	}
	
	private void OnDragStart(Gesture gesture)
	{
		if(inputEnabled == false)
		{
			return;
		}
		
		// A new drag stops inertia and scroll-back and clears old velocity samples.
		isScrollBack = false;
		isScrollAnimPlaying = false;
		isEnterOffsetZone = false;
		ClearDeltaPos();
	}
	private void OnDragEnd(Gesture gesture)
	{
		if(inputEnabled == false)
		{
			return;
		}
		
		float deltaPos = gesture.deltaPosition.y;
		float deltaPosVel = (deltaPos != 0) ? deltaPos / (Time.time - dragTime) : 0; 
		AddDeltaPos(deltaPosVel);
		
		// The average pixel velocity becomes world units per second. With orthographic size 5 and
		// a 1920-pixel-high screen, 960 px/s gives 5 units/s, clamped to ±scrollMaxSpeed.
		scrollSpeed = orthoSize2 * (GetAverageDeltaPos() / Screen.height);
		if(scrollSpeed > scrollMaxSpeed)
		{
			scrollSpeed = scrollMaxSpeed;
		}
		else if(scrollSpeed < -scrollMaxSpeed)
		{
			scrollSpeed = -scrollMaxSpeed;
		}
		
		isScrollAnimPlaying = true;
	}
	private void OnDrag(Gesture gesture)
	{
		if(inputEnabled == false)
		{
			return;
		}
		
		float deltaPos = gesture.deltaPosition.y;
		float time = Time.time;
		float deltaPosVel = (deltaPos != 0) ? deltaPos / (time - dragTime) : 0; 
		AddDeltaPos(deltaPosVel);
		dragTime = time;
		
		float toScrollY = scrollPos + orthoSize2 * (deltaPos / Screen.height);
		
		// Friction
		if(toScrollY > scrollMax || scrollPos < scrollMin)
		{
			float off = 0;
			if(toScrollY > scrollMax)
			{
				off = toScrollY - scrollMax;
			}
			else
			{
				off = scrollMin - scrollPos;
			}
			
			// Past a limit, movement is scaled down by how far past it is. Example: 0.125 past
			// with padding 0.25 gives 0.5, so a drag moves 0.5 × 0.75 = 0.375 of its normal
			// distance.
			float offOpPercent = Mathf.Clamp(off / realScrollOffScreenPadding, 0.0f, 1.0f);
			toScrollY = scrollPos + orthoSize2 * (deltaPos / Screen.height) * (1.0f - offOpPercent) * 0.75f;
		}
		
		SetScroll( toScrollY, true );
	}
	
	private void CreateDeltaPos()
	{
		dragDeltaPos = new float[dragDeltaPosCount];
	}
	private void AddDeltaPos(float pos)
	{
		dragDeltaPos[dragDeltaPosIndex] = pos;
		if(++dragDeltaPosIndex == dragDeltaPosCount - 1)
		{
			dragDeltaPosIndex = 0;
		}
	}
	private void ClearDeltaPos()
	{
		dragDeltaPosIndex = 0;
		for(int i = 0; i < dragDeltaPosCount; i++)
		{
			dragDeltaPos[i] = 0;
		}
	}
	private float GetAverageDeltaPos()
	{
		float sum = 0;
		int amount = 0;
		for(int i = 0; i < dragDeltaPosCount; i++)
		{
			// Zero samples are skipped, so an empty buffer averages to 0 and the release adds no
			// inertia.
			if(dragDeltaPos[i] != 0)
			{
				sum += dragDeltaPos[i];
				amount ++;
			}
		}
		
		return (amount == 0) ? 0 : (sum / amount);
	}

	/// <summary>
	/// This only gates the drag handlers; inertia and scroll-back in Update keep running.
	/// </summary>
	private void SetInputEnabled(bool enabled)
	{
		inputEnabled = enabled;
	}

	void OnPopupLayerVisible()
	{
		SetInputEnabled(false);
	}
	
	void OnPopupLayerInvisible()
	{
		SetInputEnabled(true);
	}

	void OnEnable()
	{
		// Subscribe drag events
		EasyTouch.On_Drag += OnDrag;
		EasyTouch.On_DragStart += OnDragStart;
		EasyTouch.On_DragEnd += OnDragEnd;

		// Swipes go to the same handlers, so they scroll exactly like drags.
		EasyTouch.On_Swipe += OnDrag;
		EasyTouch.On_SwipeStart += OnDragStart;
		EasyTouch.On_SwipeEnd += OnDragEnd;
	}
	
	void OnDisable()
	{
		// Removing a handler that is not subscribed does nothing, so running this on both disable
		// and destroy is harmless.
		UnsubscribeEvent();
	}
	
	void OnDestroy()
	{
		UnsubscribeEvent();
	}
	
	private void UnsubscribeEvent()
	{
		EasyTouch.On_Drag -= OnDrag;
		EasyTouch.On_DragStart -= OnDragStart;
		EasyTouch.On_DragEnd -= OnDragEnd;

		EasyTouch.On_Swipe -= OnDrag;
		EasyTouch.On_SwipeStart -= OnDragStart;
		EasyTouch.On_SwipeEnd -= OnDragEnd;
	}
}
