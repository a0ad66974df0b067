using System;
using System.Collections.Generic;

using UnityEngine;

using Random = UnityEngine.Random;

using Baklava;

using Holoville.HOTween;
using Holoville.HOTween.Core;

using TMPro;



/// <summary>
/// A class to handle tutorial logic based on a list of steps
/// </summary>
public class Tutorial : MonoBehaviour
{
    //mask layer variables
	public MaskLayer					maskLayer  = null;
	
    //item selection hand
    public GameObject                   guidingHand = null;
    public GameObject                   tappingHand = null;

    //text reference
    public TextMeshPro                  tutorialTextMeshPro = null;
	public BLocalizeTMPro               tutorialTextLocalizer = null;

    //chef prefab reference
    public TutorialChef                 tutorialChef = null;
    public TutorialChef                 tutorialChefWithBubble = null;

    public enum TutorialStepType
    {
        Chef,           //show Chef of certain type
        SimpleText,     //show text at the bottom of the screen
        SpecificMove,   //force a specific move
        FreeMove,       //let user move whereever he wants
        SelectPowerUp,  //force him to select specific power-up so he can move on
        FinalizePowerUpUse, //force him to confirm power-up
        SelectItem,     //force to select item
    }

    /// <summary>
    /// A struct, so reading a step out of the list gives a copy. Calling SetHighlightedOrders on
    /// tutorialSteps[i] changes only that copy, so set orders before adding the step.
    /// </summary>
    public struct TutorialStep
    {
        //defines the type of step
        public TutorialStepType stepType;
        //what text to show
        public string           text;
        //waypoints to position the hand - not used when stepType is FreeMove
        public SquareIndex[]    wayPoints;

        //extra squares to highlight.
        public SquareIndex[] extraHighlights;

        //the type of mask to use
        public ScreenMaskType   maskType;

        //indicates which goals from the goal panel to highlight
        public int[] orders;

        //the power-up buttons of this step
        public int[] powerupButtons;
        
        //allow user to pick any powerups?
        public bool powerupButtonsEnabled;

        //index of the chef sequence (if chef speaking step)
        //// 0 is the chef without a bubble
        //// any other value is the chef with a text bubble
        public int chefSequenceID;

        //how long to delay between this step and the next
        public float delayAfterStep;

        //the power-up to use
        public PowerUpType puType;

        //the item the user has to select
        public SquareIndex itemToSelect;

        //constructor, by default it grays out the game and only allows the needed moves
        public TutorialStep(TutorialStepType aStepType, string aText, SquareIndex[] aWayPoints, ScreenMaskType aMaskType = ScreenMaskType.Default)
        {
            stepType = aStepType;
            text = aText;
            wayPoints = aWayPoints;

            extraHighlights = null;

            maskType = aMaskType;

            orders = null;

            powerupButtons = null;
            powerupButtonsEnabled = false;

            // -1 hides both chefs, 0 shows the plain chef, and any other value shows the chef with
            // the text bubble.
            chefSequenceID = -1;

            // The default 0.5 s delay is longer than the 0.4 s text fade-out, so the old text
            // finishes fading before the next step fades in.
            delayAfterStep = 0.5f;

            puType = PowerUpType.None;

            // (-1, -1) marks that no item has to be selected.
            itemToSelect = new SquareIndex(-1, -1);
        }

        //set highlighted orders for this step (when the "mask" is on)
        public void SetHighlightedOrders(int[] highlightedOrders)
        {
            orders = highlightedOrders;
        }
    }

    public enum ScreenMaskType
    {
        Default = 0,
        BoardUnmasked = 1,
        FullUnmasked = 2,
    }

	private Board					                board = null;
	private GameController			                gameController = null;

    //how far up the links should the guiding be
    private const float                             guidingHandYOffsetMultiplier = 0.9f;

    //the line anims
    private List<GameObject>						links = new List<GameObject>(5);
    private Sequence								linkSequence;
    /// <summary>
    /// The HOTween tween writes to this field through the currentAnimatedLinkIndex property, which
    /// it finds by name. Renaming the property breaks the link animation.
    /// </summary>
    private int										_currentAnimatedLinkIndex = -1;
	
    //current animated link just for the update function
    private int										_displayedAnimatedLinkIndex = -1;

    //helper to get the animated link index
	public int currentAnimatedLinkIndex
    {
        get
        {
            return _currentAnimatedLinkIndex;
        }
        set
        {
            _currentAnimatedLinkIndex = value;
        }
    }

    //the duration of the text fade
    private const float                             tutorialTextFadeDuration = 0.4f;

    //init from outside
    public void Init(Board aBoard, List<TutorialStep> someTutorialSteps)
    {
		didInit = true;
        
		board = aBoard;

        tutorialSteps = someTutorialSteps;
		
		if (didInit)
        {
            // With no board there is no setup event to wait for, so the step starts now, as it does
            // when the board was set up before Init. Otherwise OnBoardDidGetSetup starts it.
            if (boardDidSetup || board == null || board.didGetSetup)
            {
                StartCurrentStep();
            }
        }

		if (board != null)
		{
			gameController = GameController.shared;
		}

		//events
		EventManager.OnBoardDidGetSetup                         += OnBoardDidGetSetup;
		EventManager.OnBoardForcedSequenceDidComplete           += OnBoardForcedSequenceDidComplete;
		
        EventManager.OnBoardForcedPowerUpTypeSelected           += OnBoardForcedPowerUpTypeSelected;
        EventManager.OnBoardForcedPowerUpFinalized              += OnBoardForcedPowerUpFinalized;
		EventManager.OnBoardForcedItemDidSelect                 += OnBoardForcedItemDidSelect;

		EventManager.OnMoveInputStarted                         += OnMoveInputStarted;
		EventManager.OnMoveInputEnded                           += OnMoveInputEnded;

		EventManager.OnTutorialChefSequenceEnded                += OnTutorialChefSequenceEnded;
    }
	
	//chef sequence end event
	private void OnTutorialChefSequenceEnded(int i)
	{
		// Completes the current step whatever its type.
		CurrentStepComplete();
	}
	
	//board end event
	private void OnBoardDidGetSetup(Board board)
	{
        boardDidSetup = true;

		// Init and board setup can happen in either order; the step starts once both have
		// happened.
		if(didInit && boardDidSetup)
		{
			StartCurrentStep();
		}
	}
	
    //even if boardDidSetup didnt get called
    bool didInit = false;

    //board finished its forced moves
    private void OnBoardForcedSequenceDidComplete(Board board)
	{
		// Completes the current step whatever its type.
		CurrentStepComplete();
	}

    ///move input started
    private void OnMoveInputStarted()
    {
		HideGuidingHand();
    }
    
    //move input ended
    private void OnMoveInputEnded(int chainLength)
    {
        //show the hint again if there is a path to follow
        if (validIndices != null && validIndices.Length > 0)
        {
            //reshow the hand
            Vector3 delta = new Vector3(0, guidingHandYOffsetMultiplier * guidingHand.renderer.bounds.size.y / 2, 0);

            Vector3 pos = board.GlobalPositionForCell(validIndices[0].row, validIndices[0].column);
            pos -= delta;

            guidingHand.transform.position = pos;

            ShowGuidingHand();
        }

        //in FreeMove mode any made move finishes the step
        if (tutorialSteps[currentStep].stepType == TutorialStepType.FreeMove && chainLength > 0)
        {
            CurrentStepComplete();
        }
    }
    
    //board selected a power up type - can be just a selection we are interested to after the selection only
    private void OnBoardForcedPowerUpTypeSelected(Board board)
    {
        //do we want after selection or after use?
        TutorialStepType stepType = tutorialSteps[currentStep].stepType;

        // Only SelectPowerUp steps finish on selection; other step types wait for their own event.
        if (stepType == TutorialStepType.SelectPowerUp)
        {
            CurrentStepComplete();
        }
    }

    //board finalized the power up use (popup conf button was pressed)
    private void OnBoardForcedPowerUpFinalized(Board board)
    {
        TutorialStepType stepType = tutorialSteps[currentStep].stepType;

        if (stepType == TutorialStepType.FinalizePowerUpUse)
        {
            CurrentStepComplete();
        }
    }
    
    //board selected a forced item - completed whatever their power up should do
    private void OnBoardForcedItemDidSelect(Board board)
    {
        TutorialStepType stepType = tutorialSteps[currentStep].stepType;

        if (stepType == TutorialStepType.SelectItem)
        {
            CurrentStepComplete();
        }
    }

	#region Animations
	
    //show the tapping hand
    private void ShowTappingHand()
    {
        _currentAnimatedLinkIndex = 0;
        _displayedAnimatedLinkIndex = -1;
        
        tappingHand.SetActive(true);
        guidingHand.SetActive(false);
    }

    private void ShowGuidingHand()
    {
        // Setting the displayed index to -1 makes it differ from 0, so the next UpdateChainLink
        // reapplies link visibility from scratch.
        _currentAnimatedLinkIndex = 0;
        _displayedAnimatedLinkIndex = -1;

		// validIndices must not be null here. A single waypoint shows a tap instead of a drag.
		if (validIndices.Length == 1)
        {
			tappingHand.SetActive(true);
			guidingHand.SetActive(false);
		}
        else
        {
			tappingHand.SetActive(false);
			guidingHand.SetActive(true);
		}
        
        if (linkSequence != null)
        {
            linkSequence.Play();
        }
    }
    
    //hide all animations
    private void HideGuidingHand()
    {
        foreach (GameObject go in links) {
            go.SetActive(false);
        }

        guidingHand.SetActive(false);
		tappingHand.SetActive(false);

        if (linkSequence != null)
        {
            // Rewinding makes the next Play start again from the first link.
            linkSequence.Rewind();
        }
    }
    
    //update function for the link activations
    private void UpdateChainLink()
    {
        // Links are toggled only when the index changes, not on every tween update.
        if(_displayedAnimatedLinkIndex != _currentAnimatedLinkIndex)
        {
            _displayedAnimatedLinkIndex = _currentAnimatedLinkIndex;
            int c = links.Count;
            for(int i=0;i<c;++i)
            {
                // Link i appears once the index passes i. At 0 no links show; at count-1 all
                // count-1 links show.
                links[i].SetActive(i < _currentAnimatedLinkIndex);
            }
        }
    }

    //clear chain
    private void ClearChain()
    {
        //destroy all links
        foreach (GameObject go in links) {
            Destroy(go);
        }
        
        links.Clear();
    }
	#endregion
	
	//first time start step
    //// 0.4 s Fade in the text
    private void StartCurrentStep()
    {
        // Turns input back on after CurrentStepComplete turned it off for the delay between steps.
        if (gameController != null)
        {
            gameController.SetGameInputEnabled(true);
        }
        
		TutorialStep currentStepObj = tutorialSteps[currentStep];
		
		BoardInput boardInput = null;
		if (board != null)
        {
			boardInput = board.GetComponent<BoardInput>();
		}
				
		validIndices = currentStepObj.wayPoints;
		// Every step needs a non-null wayPoints array, even an empty one, because its Length is
		// read here.
		int count = validIndices.Length;

		bool isChefBubble = false;
		if (currentStepObj.chefSequenceID >= 0)
        {
			if (currentStepObj.chefSequenceID == 0)
            {
				tutorialChef.gameObject.SetActive(true);
				tutorialChefWithBubble.gameObject.SetActive(false);
			}
            else
            {
				tutorialChef.gameObject.SetActive(false);
				tutorialChefWithBubble.gameObject.SetActive(true);
		
				// The bubble shows text as given, while the bottom text below treats it as a
				// localization key.
				tutorialChefWithBubble.tutorialBubbleText.SetText(currentStepObj.text);
				
				isChefBubble = true;
			}
		}
        else
        {
			tutorialChef.gameObject.SetActive(false);
			tutorialChefWithBubble.gameObject.SetActive(false);
		}
		
        ScreenMaskType screenMask = currentStepObj.maskType;

        //mask the main layer
        if (board != null)
        {
            if (screenMask == ScreenMaskType.Default)
            {
                //masked
                if (currentStepObj.extraHighlights == null)
                {
                    maskLayer.HighlightIndices(validIndices, board);
                }
                else
                {
                    //combing the current step highlight and the extras
                    SquareIndex[] concat = new SquareIndex[validIndices.Length + currentStepObj.extraHighlights.Length];
                    validIndices.CopyTo(concat, 0);
                    currentStepObj.extraHighlights.CopyTo(concat, validIndices.Length);

                    maskLayer.HighlightIndices(concat, board);
                }
                
                //show/hide goals bubbles mask
                maskLayer.HighlightOrders(currentStepObj.orders);
            }
            else if (screenMask == ScreenMaskType.BoardUnmasked)
            {
                //for powerup use/selection no need for the mask
                maskLayer.UnmaskBoard(board);
            }
            else if (screenMask == ScreenMaskType.FullUnmasked)
            {
                maskLayer.UnmaskFull();
            }
            
            //if the popup function
			if (currentStepObj.stepType == TutorialStepType.FinalizePowerUpUse)
			{
				maskLayer.HighlightOKButton(true);
			}
			else
			{
				maskLayer.HighlightOKButton(false);
			}
			
            //highlight power ups
            maskLayer.HighlightPowerUpButton(currentStepObj.puType);
        }

        //set the powerup panel
        if (board != null)
        {
            if (currentStepObj.powerupButtonsEnabled)
            {
                boardInput.EnablePowerUpPanel();
            }
            else
            {
                boardInput.DisablePowerUpPanel();
            }
        }
        
		//clear whatever chain existed before
        ClearChain();

		//hide whatever hands we may have
        HideGuidingHand();

        //stop whatever animation is playin in the background
        if (linkSequence != null)
        {
            // The old sequence is killed before a new one replaces it, so it stops driving the
            // link index.
            linkSequence.Kill();
        }

        //from point to point tutorial
        float loopPause = 0.75f;
        float singleLineAnimDuration = 0.33f;
        // For example, 4 waypoints give a 1.32 s path, then a 0.75 s pause before each repeat.
        float totalLineDuration = singleLineAnimDuration * count;
        
		// A SpecificMove step with no waypoints sets no forced sequence and shows no hand.
		if (tutorialSteps[currentStep].stepType == TutorialStepType.SpecificMove && validIndices.Length > 0)
        {          
            board.GetComponent<BoardInput>().SetForcedSequence(validIndices);
			
            //compute positions
            Vector3 delta = new Vector3(0, guidingHandYOffsetMultiplier * guidingHand.renderer.bounds.size.y / 2, 0);

            Vector3 pos = board.GlobalPositionForCell(validIndices[0].row, validIndices[0].column);
            
            //the hand that taps on first element
            tappingHand.transform.position = pos;
            
            pos -= delta;
            
            //the hand that indicated the path to follow
            guidingHand.transform.position = pos;
            
            PathTween pt = guidingHand.GetComponent<PathTween>();
            Vector3[] wps = new Vector3[count];

            for (int i=0;i<count;++i) {
                wps[i] = board.GlobalPositionForCell(validIndices[i].row, validIndices[i].column) - delta;
            }

            pt.duration = totalLineDuration;
            // Uses the same duration and pause as the link sequence below, so the hand and the
            // links repeat together.
            pt.Init(wps, EaseType.Linear, LoopType.Restart, -1, loopPause);
			
			//show the guiding hand
            ShowGuidingHand();
			
			//animate border connections at links between the waypoints
			//// instantiate link sprites
            
			GameResources gr = GameResources.shared;
			GameObject link = null;
			
            for (int i=0;i<count-1;++i)
            {
                SquareIndex a = validIndices[i];
                SquareIndex b = validIndices[i + 1];
				
                Direction dir = a.DirectionTowards(b);
                // The diagonal link sprite gets an extra -45° on top of the computed angle.
                float angleOffset = 0;
                if(Functions.IsDiagonal(dir))
                {
                    link = gr.SpriteObject(gr.tutorialCrossLink);
                    angleOffset = -45;
                }
                else
                {
                    link = gr.SpriteObject(gr.tutorialHorizontalLink);
                }

                link.name = "Link";

                link.transform.parent = board.transform;

                //position between the 2 items
				//local
                Vector3 av = board.PositionForCell(a.row, a.column);
                Vector3 bv = board.PositionForCell(b.row, b.column);
                Vector3 cv = (av + bv) / 2;

                link.transform.localPosition = cv;
				link.renderer.sortingLayerName = "TutorialLayer";
				link.renderer.sortingOrder = 10;

                link.transform.localScale = Vector3.one;

                //the link angle
                float angle = Vector3.Angle(Vector3.right, bv - av);
                float sign = 1;
                if (bv.y < av.y)
                {
                    sign = -1;
                }

                //set the angle so it can look like it goes through both items
                link.transform.localEulerAngles = new Vector3(0, 0, angle * sign + angleOffset);

                links.Add(link);
                
                // Links start hidden; UpdateChainLink reveals them as the index grows.
                link.SetActive(false);
            }
            
            _displayedAnimatedLinkIndex = -1;
            // The tween is relative, adding count-1 to the current value, so the index must be 0
            // first. For example, 4 waypoints move it 0→3 and reveal 3 links.
            _currentAnimatedLinkIndex = 0;

            TweenParms p = new TweenParms().Prop("currentAnimatedLinkIndex", count - 1, true).
                                                OnUpdate(UpdateChainLink);
                                               
            Tweener st = HOTween.To(this, totalLineDuration, p);

            // -1 loops forever, restarting after each pause.
            linkSequence = new Sequence(new SequenceParms().Loops(-1, LoopType.Restart));
            linkSequence.Append(st);
            linkSequence.AppendInterval(loopPause);

            //play animation
            linkSequence.Play();
        }
        else if (tutorialSteps[currentStep].stepType == TutorialStepType.FreeMove)
        {
			// Clears any forced sequence so any move is allowed.
			board.GetComponent<BoardInput>().SetForcedSequence(null);
		}
        else if (tutorialSteps[currentStep].stepType == TutorialStepType.SelectPowerUp)
		{
			board.GetComponent<BoardInput>().SetForcedPowerUpType(tutorialSteps[currentStep].puType);
		}
        else if (tutorialSteps[currentStep].stepType == TutorialStepType.FinalizePowerUpUse)
		{
			board.GetComponent<BoardInput>().ForcePowerUpConfirm();
		}
	    else if (tutorialSteps[currentStep].stepType == TutorialStepType.SelectItem)
	    {
	        board.GetComponent<BoardInput>().SetForcedItemSelect(currentStepObj.itemToSelect);
	        
            ShowTappingHand();
            
            Vector3 pos = board.GlobalPositionForCell(currentStepObj.itemToSelect.row, currentStepObj.itemToSelect.column);
            tappingHand.transform.position = pos;
	    }
	    
        //show the instructions text
        TweenUtils.Fade32(tutorialTextMeshPro, 255, tutorialTextFadeDuration);
        
        // The bottom text is hidden when there is no text or when the chef bubble already shows
        // it.
        if (currentStepObj.text == null || isChefBubble)
        {
            tutorialTextLocalizer.gameObject.SetActive(false);
        }
        else
        {
            tutorialTextLocalizer.gameObject.SetActive(true);
            tutorialTextLocalizer.UpdateStringKey(currentStepObj.text);
        }

        EventManager.TutorialStepStarted(this);
    }

    //current step finished
    //// 0.4 s fade out step text
    //// delayAfterStep s delay
    //// 0.4 s fade in step text
    private void CurrentStepComplete()
    {
		// The last step leads to TutorialComplete; currentStep then stays on the last index.
		if (currentStep < tutorialSteps.Count - 1)
        {
            // The delay comes from the step just finished, so it is read before the increment.
            float delayAfterStep = tutorialSteps[currentStep].delayAfterStep;
            
            ++currentStep;
			
			//disable all input
			if (gameController != null) 
			{
				gameController.SetGameInputEnabled(false);
			}
			
            HideGuidingHand();
            
            // Invoked by name, so renaming StartCurrentStep breaks this without a compile error.
            Invoke("StartCurrentStep", delayAfterStep);
            
            //hide the text
            TweenUtils.Fade32(tutorialTextMeshPro, 0, tutorialTextFadeDuration);
        }
        else
        {
			TutorialComplete();
        }
    }

    //all steps completed
    private void TutorialComplete()
    {
        // Runs once: later moves and events no longer reach the tutorial.
        Unsubscribe();

        if (board != null)
        {
            maskLayer.HighlightIndices(null, board);

            // Clearing validIndices stops OnMoveInputEnded from showing the hand again after the
            // tutorial ends.
            HideGuidingHand();
            //clear the wayPoints array
            validIndices = null;
        }

        EventManager.TutorialComplete(this);
    }
	
    //tutorial steps
    private List<TutorialStep>	tutorialSteps;
    private int					currentStep = 0;
	private SquareIndex[]		validIndices;
    private bool				boardDidSetup = false;

	#region Event hooks
	/// <summary>
	/// Must remove every handler that Init adds.
	/// </summary>
	private void Unsubscribe()
	{
		EventManager.OnBoardDidGetSetup                         -= OnBoardDidGetSetup;
		EventManager.OnBoardForcedSequenceDidComplete           -= OnBoardForcedSequenceDidComplete;
		
		EventManager.OnMoveInputStarted                         -= OnMoveInputStarted;
		EventManager.OnMoveInputEnded                           -= OnMoveInputEnded;
		
        EventManager.OnTutorialChefSequenceEnded                -= OnTutorialChefSequenceEnded;

        EventManager.OnBoardForcedPowerUpTypeSelected           -= OnBoardForcedPowerUpTypeSelected;
        EventManager.OnBoardForcedPowerUpFinalized              -= OnBoardForcedPowerUpFinalized;
		EventManager.OnBoardForcedItemDidSelect                 -= OnBoardForcedItemDidSelect;
	}

    //unsubscribe on destroy
    void OnDestroy()
    {
        Unsubscribe();
        
        if (linkSequence != null)
        {
            linkSequence.Kill();
        }

        // Links are parented to the board, so they are destroyed here rather than with this
        // object.
        ClearChain();
    }
	#endregion	
}
