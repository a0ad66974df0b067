using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Baklava;

// Instance of TopPanel implemented for all game modes and now also for Junior Baklava. 
public class GameTopPanel : TopPanel {

	const int MaxOrders = 3;  // Orders served at once
	const int MaxNextOrders = 3;  // Upcoming orders shown, one per next placeholder

	protected override void Init() {
		// Goals are cloned so collecting decrements copies, leaving the level data's goals
		// untouched for replays.
		goals = new List<BaklavaGoal>(levelData.goals);
		for (int i = 0; i < goals.Count; i++) {
			goals[i] = goals[i].Clone();
		}

		orders = new CustomerOrder[MaxOrders];  // For current orders
		nextOrders = new UpcomingOrder[MaxNextOrders];  // for upcoming orders

		foreach (GameObject item in orderPlaceholders) {  // What's the point of this? all the createdOrders below are active.
			item.SetActive(false);
		}

		foreach (GameObject item in nextPlaceholders) {  // All upcoming orders are inactive to start?
			item.SetActive(false);
		}

		int goalCount = goals.Count;

		int numOrders = Mathf.Min (goalCount, MaxOrders);

		// Set up the order images for the first three if necessary
		for (int i = 0; i < numOrders; i++) {  // Add the current orders
			// Every current order is cloned from placeholder 0, then moved and scaled to
			// placeholder i.
			orders[i] = (Instantiate(orderPlaceholders[0]) as GameObject).GetComponent<CustomerOrder>();
			PrepareOrder(orders[i], orderPlaceholders[i], goals[i]);
		}

		// Special positioning so each order icon is visible and not in the way of the score.
		if (numOrders < MaxOrders) {
			if (numOrders == 2) {
				orders[0].transform.position = SpecialPositionForOrder(numOrders, 0);
				orders[1].transform.position = SpecialPositionForOrder(numOrders, 1);
			} else {  // It's 1.
				orders[0].transform.position = SpecialPositionForOrder(numOrders, 0);
			}
		}

		// Upcoming goals start at index MaxOrders; with MaxOrders or fewer goals this is zero or
		// negative and the loop does not run.
		int numNextOrders = Mathf.Min(goalCount - MaxOrders, MaxNextOrders);
		for (int i = 0; i < numNextOrders; i++) {  // Add the upcoming orders
			nextOrders[i] = (Instantiate(nextPlaceholders[0]) as GameObject).GetComponent<UpcomingOrder>();
			// The cast requires every upcoming goal to be a CollectionGoal.
			PrepareOrder(nextOrders[i], nextPlaceholders[i], (CollectionGoal)goals[i + MaxOrders]);
		}

		// Hide the next upcoming orders box if there are none to display in it.
		if (numNextOrders <= 0) {
			upcomingOrdersBoard.SetActive(false);
		} else {
			upcomingOrdersBoard.SetActive(true);
		}
	}

	#region Goal filling based on tiles and pieces and such.

	public override bool ShouldAddCookie() {
		// Only goals shown as current orders are asked; upcoming goals never add cookies.
		for (int i = 0, count = Mathf.Min(goals.Count, MaxOrders); i < count; i++) {
			if (goals[i].ShouldAddCookie()) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Update the game goals when cleared a tile (base tile is underneath a normal tile).
	/// </summary>
	/// <param name="aTile">Tile that was cleared.</param>
	/// <returns>The data internal to the game will need to display animations for this event.</returns>
	public override CollectionResponse NoteClearedTile(GameItem aTile) {
		// check to see if it corresponds to any of the goals, may only need to check first 3 nums
		Tile tile = (Tile) aTile;  // Temporary for debugging purposes.
		CollectionResponse response = new CollectionResponse();
		response.collected = false;
		for (int i = 0, count = Mathf.Min(MaxOrders, goals.Count); i < count; i++) {
			BaklavaGoal goal = goals[i];
			// Added numItemsToCollect check Oct 26 2015.
			if (goal.itemsToCollect > 0 && goal.AcceptsTile(tile)) {
				response.collected = true;
				response.collectionTarget = orders[i].transform.position; 
				// The order's count drops only when the callback runs, while the goal count drops
				// now, so the label lags until the item arrives.
				response.CollectedCallback += orders[i].HandlePieceCollected;
				goal.DidCollect();
				break;  // Added for efficiency Oct 26, 2015.
			}
		}

		levelStats.RecordTileCollected(tile);

		return response;
	}

	/// <summary>
	/// Update the game goals when a piece has been collected somehow.
	/// </summary>
	/// <param name="aPiece">Piece that was collected.</param>
	/// <returns>The data internal to the game will need to display animations for this event.</returns>
	public override CollectionResponse NoteCollectedPiece(GameItem aPiece, Baklava.CollectionType collectionType) {
		// check to see if it corresponds to any of the goals, may only need to check first 3 nums
		Piece aBigPiece = (Piece) aPiece;  // Temporary for debugging purposes.
		CollectionResponse response = new CollectionResponse();
		response.collected = false;
		for (int i = 0, count = Mathf.Min(MaxOrders, goals.Count); i < count; i++) {
			BaklavaGoal goal = goals[i];
			// Added numItemsToCollect check Oct 26 2015.
			if (goal.itemsToCollect > 0 && goal.AcceptsPiece(aBigPiece)) {
				response.collected = true;
				response.collectionTarget = orders[i].transform.position; 
				response.CollectedCallback += orders[i].HandlePieceCollected;
				goal.DidCollect();
				break;  // Added for efficiency Oct 26, 2015.
			}
		}

		levelStats.RecordPieceCollected(aBigPiece);
		
		return response;
	}

	/// <summary>
	/// Update the game goals when a toast has been collected.
	/// </summary>
	/// <param name="aToast">Used for reference.</param>
	/// <returns>The data internal to the game will need to display animations for this event.</returns>
	/// Doesn't need to record anything in level stats since we can count up the number of toast items we have at the end.
	public override CollectionResponse NoteCollectedToast(GameObject toast) {
		// check to see if it corresponds to any of the goals, may only need to check first 3 nums
		CollectionResponse response = new CollectionResponse();
		response.collected = false;
		for (int i = 0, count = Mathf.Min(MaxOrders, goals.Count); i < count; i++) {
			BaklavaGoal goal = goals[i];
			// Added numItemsToCollect check Oct 26 2015.
			if (goal.itemsToCollect > 0 && goal.AcceptsToast(toast)) {
				response.collected = true;
				response.collectionTarget = orders[i].transform.position; 
				response.CollectedCallback += orders[i].HandlePieceCollected;
				goal.DidCollect();
				break;  // Added for efficiency Oct 26, 2015.
			}
		}
		
		return response;
	}

	/// <summary>
	/// Update the game goals when a bottle has been collected.
	/// </summary>
	/// <param name="aBottle">Used for reference.</param>
	/// <returns>The data internal to the game will need to display animations for this event.</returns>
	/// Doesn't need to record anything in level stats since we can count up the number of bottle items we have at the end.
	public override CollectionResponse NoteCollectedBottle(Bottle bottle) {
		// check to see if it corresponds to any of the goals, may only need to check first 3 nums
		CollectionResponse response = new CollectionResponse();
		response.collected = false;
		for (int i = 0, count = Mathf.Min(MaxOrders, goals.Count); i < count; i++) {
			BaklavaGoal goal = goals[i];
			// Added numItemsToCollect check Oct 26 2015.
			if (goal.itemsToCollect > 0 && goal.AcceptsBottle(bottle)) {
				response.collected = true;
				response.collectionTarget = orders[i].TargetPosition(); 
				response.CollectedCallback += orders[i].HandlePieceCollected;
				goal.DidCollect();
				break;  // Added for efficiency Oct 26, 2015.
			}
		}
		
		return response;
	}

	/// <summary>
	/// Update the game goals when a pizza slice has been collected.
	/// </summary>
	/// <param name="aSlice">Slice.</param>
	/// <returns>The internal to the game will need to display animations for this event.</returns>
	public override CollectionResponse NoteCollectedPizzaSlice(PizzaSlice aSlice) {  // Slices use baked in colors instead of ids
		CollectionResponse response = new CollectionResponse();
		response.collected = false;
		for (int i = 0, count = Mathf.Min(MaxOrders, goals.Count); i < count; i++) {
			BaklavaGoal goal = goals[i];
			if (goal.itemsToCollect > 0 && goal.AcceptsSlice(aSlice)) {
				response.collected = true;
				response.collectionTarget = orders[i].TargetPosition();
				response.CollectedCallback += orders[i].HandlePieceCollected;
				goal.DidCollect();
				break;
			}
		}
		
		return response;
	}

	// Duplicate from GameController, which originally defines it.
	public override List<BaklavaGoal> GetGoalsWithType(GoalType goalType) {
		List<BaklavaGoal> results = new List<BaklavaGoal>();
		foreach (BaklavaGoal goal in goals) {
			if (goal.goalType == goalType) {
				results.Add(goal);
			}
		}
		return results;
	}

	#endregion  // Goal filling based on tiles and pieces and such.

	#region Keeping track of goals and new goal completions

	// Main handler for level goal completions, delegating to removal and new goal creation based on complete goals.
	// Clean up just about everything from the first 3, and the upcoming orders.
	protected override void HandleGoalCompletions() {
		// Handle the current orders first.
		List<BaklavaGoal> doneOrders = new List<BaklavaGoal>(MaxOrders);
		// Each slot holds the goal index that will occupy it after this pass; -1 marks a slot left
		// empty.
		int[] orderMap = new int[MaxOrders + MaxNextOrders];  // Maps the current orders and the upcoming ones.

		for (int i = 0; i < MaxOrders + MaxNextOrders; i++) {
			orderMap[i] = 0;
		}

		int numOrders = Mathf.Min(MaxOrders, goals.Count);  // Set to the number of orders in play.
		int numOld = numOrders;  // Save the initial number to remove old orders, total orders reduced in size later, but these are still there for now.
		for (int i = 0; i < numOrders; i++) {  // Check the number of orders that are complete among the current three.
			BaklavaGoal goal = goals[i];
			if (goal.IsComplete()) {
				doneOrders.Add(goal);
				orderMap[i] = -1;  // Signal that this order is disappearing.
				levelStats.RecordOrderCompleted(goal);
			}
		}

		int totalOrders = goals.Count - doneOrders.Count;
		// Goal indexes past the visible slots, handed out in order to slots no remaining order can
		// fill.
		int nextAvailableIndex = MaxOrders + MaxNextOrders;
		for (int i = 0; i < MaxOrders + MaxNextOrders; i++) {  // Fill the order map properly
			// A freed slot takes the nearest later unfinished order, which is then marked -1 so it
			// is claimed once. Example: current order 1 done, goals 0..5: slot 1 takes 2, slot 2
			// takes 3, and so on.
			if (orderMap[i] == -1) {  // The current order is going to be gone...
				for (int j = i + 1; j < MaxOrders + MaxNextOrders; j++) {
					if (orderMap[j] != -1) {  // Found a valid order further down the ladder.
						orderMap[i] = j;
						orderMap[j] = -1;  // Clear it to later signal it's been used
						break;
					}
				}
				// Didn't find an upcoming order to take its place...
				if (orderMap[i] == -1) {
					orderMap[i] = nextAvailableIndex;
					nextAvailableIndex++;
				}
			} else {
				orderMap[i] = i;
			}
			// Indexes beyond the goal list become -1, so slots with no goal left fade out empty.
			if (orderMap[i] >= goals.Count) {  // Don't look for goals that aren't there.
				orderMap[i] = -1;
			}
		}

		float maxOutTime = 0;
		for (int i = 0; i < numOld; i++) {  // The first three.
			maxOutTime = Mathf.Max (maxOutTime, orders[i].TimeLeftForCompleteAnimation());
		}

		// Remove the no longer valid orders and prepare the upcoming orders that become visible.
		for (int i = 0; i < numOrders; i++) {  // The first three
			if (orderMap[i] != i) {  // Do this if order is changing
				if (orderMap[i] == -1) {  // Order fades out with no replacement
					if (orders[i] != null) {
						orders[i].FadeOut(maxOutTime);
						orders[i] = null;
					}
				} else if (orderMap[i] < numOrders) {  // Things out of the upcoming three slide up and fade out.
					if (orders[i] != null) {
						orders[i].FadeOut(maxOutTime);
						orders[i] = null;
					}
					int currentIndex = orderMap[i];
					orders[i] = orders[currentIndex];  // Move it into place...
					// With fewer than MaxOrders left, the special splayed positions below place
					// the orders instead.
					if (totalOrders >= MaxOrders) {
						orders[i].SlideIntoSpot(orderPlaceholders[i].transform.position, maxOutTime);
					}
					orders[orderMap[i]] = null;  // Remove the upcoming one.
				} else if (orderMap[i] < goals.Count) {  // new ones slide up and fade in.
					if (orders[i] != null) {
						orders[i].FadeOut(maxOutTime);
						orders[i] = null;
					}
					// A goal coming from the upcoming list gets a fresh order, started one slot
					// spacing to the right and faded in.
					orders[i] = (Instantiate(orderPlaceholders[0]) as GameObject).GetComponent<CustomerOrder>();
					PrepareOrder(orders[i], orderPlaceholders[i], goals[orderMap[i]]);
					Vector3 startPosition = orders[i].transform.position;
					float packetDistance = orderPlaceholders[2].transform.position.x - orderPlaceholders[1].transform.position.x;
					orders[i].transform.position = new Vector3(startPosition.x + packetDistance, startPosition.y, startPosition.z);
					float totalTime = maxOutTime;
					orders[i].FadeIntoSpot(orderPlaceholders[i].transform.position, totalTime);
				}
			}
		}

		// Prepare the first three if needed
		if (totalOrders == 2) {
			orders[0].SlideIntoSpot(SpecialPositionForOrder(totalOrders, 0), maxOutTime);
			orders[1].SlideIntoSpot(SpecialPositionForOrder(totalOrders, 1), maxOutTime);
		} else if (totalOrders == 1) {
			orders[0].SlideIntoSpot(SpecialPositionForOrder(totalOrders, 0), maxOutTime);
		}

		// Update the upcoming orders with info if they are still alive.
		for (int count = Mathf.Min(MaxOrders + MaxNextOrders, goals.Count), i = MaxOrders; i < count; i++) {
			int indexTarget = orderMap[i];
			int mapIndex = i - MaxOrders;
			if (indexTarget != i) {  // Do this if order is changing
				if (indexTarget == -1) {  // Order fades
					if (nextOrders[mapIndex] != null) {
						nextOrders[mapIndex].FadeOut(maxOutTime);
						nextOrders[mapIndex] = null;
					}
				} else if (indexTarget < count) {  // copy the old one
					if (nextOrders[mapIndex] != null) {
						nextOrders[mapIndex].FadeOut(maxOutTime);
						nextOrders[mapIndex] = null;
					}
					nextOrders[mapIndex] = nextOrders[indexTarget - MaxOrders];
					nextOrders[mapIndex].SlideIntoSpot(nextPlaceholders[i - MaxOrders].transform.position, maxOutTime);
					nextOrders[indexTarget - MaxOrders] = null;  // Remove the upcoming one so the next two fall into place
				} else if (orderMap[i] < goals.Count) {
					if (nextOrders[mapIndex] != null) {
						nextOrders[mapIndex].FadeOut(maxOutTime);
						nextOrders[mapIndex] = null;
					}
					// The upcoming-order slide uses the vertical spacing of placeholders 1 and 2
					// as its start offset.
					nextOrders[mapIndex] = (Instantiate(nextPlaceholders[i - MaxOrders]) as GameObject).GetComponent<UpcomingOrder>();
					PrepareOrder(nextOrders[mapIndex], nextPlaceholders[mapIndex], (CollectionGoal)goals[indexTarget]);
					Vector3 startPosition = nextOrders[i - MaxOrders].transform.position;
					float packetDistance = nextPlaceholders[2].transform.position.y - nextPlaceholders[1].transform.position.y;
					nextOrders[i - MaxOrders].transform.position = new Vector3(startPosition.x, startPosition.y + packetDistance, startPosition.z);
					float totalTime = maxOutTime;
					nextOrders[i - MaxOrders].FadeIntoSpot(nextPlaceholders[i - MaxOrders].transform.position, totalTime);
				}
			}
		}

		// Remove goals that complete last to get the order right for the future three orders.
		foreach (BaklavaGoal bGoal in doneOrders) {
			// Goals are removed only after the remapping, because the map's indexes refer to the
			// list before removal.
			goals.Remove(bGoal);
		}

		if (goals.Count == 0) {
			LevelWon();
		}

		// Battle any tail issues from the above algorithm, fingers crossed.
		if (goals.Count <= MaxOrders) {
			// With no upcoming goals left, the upcoming board slides off and is hidden when done.
			SlideOutUpcomingOrdersBoard(0.5f);
		}
		LevelDataUpdated();
	}

	public override Vector3 GetGlobalPositionForOrder(int orderIndex) {
		return orders[orderIndex].TargetPosition();
	}

	// One or two orders need to be splayed out.
	private Vector3 SpecialPositionForOrder(int numOrders, int orderIndex) {
		if (numOrders == 2) {
			if (orderIndex == 0) {
				float first = 0.4f;
				float second = 1 - first;
				// Two orders: the first sits 40% of the way from placeholder 0 to 1, the second
				// 70% from 1 to 2.
				Vector3 position = second * orderPlaceholders[0].transform.position + first * orderPlaceholders[1].transform.position;
				return position;
			} else {
				float first = 0.3f;
				float second = 1 - first;
				Vector3 position = first * orderPlaceholders[1].transform.position + second * orderPlaceholders[2].transform.position;
				return position;
			}
		} else {
			// A single order takes the middle placeholder.
			return orderPlaceholders[1].transform.position;
		}
	}

	// Setup slide out for the upcoming panel
	private void SlideOutUpcomingOrdersBoard(float delay) {
		// Don't move them down if they were already dropped off the screen.
		if (upcomingOrdersBoard.activeSelf) {
			// The true flag makes the move relative, shifting the board 2 units right from where
			// it stands.
			TweenParms outParms = new TweenParms().Prop("localPosition", new Vector3(2, 0, 0), true)
				.Ease(EaseType.Linear).Delay(delay).OnComplete(DidSlideOutUpcomingOrdersBoard);
			HOTween.To(upcomingOrdersBoard.transform, 0.5f, outParms);
		}
	}

	// Completion callback, cannot use args.
	private void DidSlideOutUpcomingOrdersBoard() {
		upcomingOrdersBoard.SetActive(false);
	}

	// Initial setup for an order.
	private void PrepareOrder(CustomerOrder order, GameObject placeholder, BaklavaGoal goal) {
		int numItemsToCollect = goal.itemsToCollect;

		// Takes the placeholder's parent and local transform, so the order lands exactly where the
		// placeholder sits.
		order.transform.parent = placeholder.transform.parent;
		order.transform.localPosition = placeholder.transform.localPosition;
		order.transform.localScale = placeholder.transform.localScale;
		order.gameObject.SetActive(true);
		order.LoadGoal(goal);
		order.UpdateNumItems(numItemsToCollect);
		order.orderID = goal.orderID;
	}
	
	private void PrepareOrder(UpcomingOrder order, GameObject placeholder, CollectionGoal goal) {
		order.transform.parent = placeholder.transform.parent;
		order.transform.localPosition = placeholder.transform.localPosition;
		order.transform.localScale = placeholder.transform.localScale;
		order.gameObject.SetActive(true);
		order.LoadType(goal.descriptor);
		order.orderID = goal.orderID;
	}

	#endregion  // Keeping track of goals and new goal completions


}
