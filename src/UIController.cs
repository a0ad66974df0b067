/*
 * Acts as the UI hub that lasts across scene loads: one MonoBehaviour, reached through the shared
 * getter and kept by DontDestroyOnLoad, that creates child managers and owns the popup stack, the
 * dim and block layers and the dashboard. Popups are made from inspector-assigned prefabs and
 * initialised with this controller. They then go through ShowBaklavaPopup, which stacks them, sets
 * their sorting order and turns off touch on the scene underneath. DismissBaklavaPopup and the
 * OnPopupDidExit event undo this once the stack is empty. Scene switches go through
 * Application.LoadLevel, and OnLevelWasLoaded then rebuilds per-scene state such as the level map
 * and dashboard visibility. A roughly once-a-second tick event and a one-time screen
 * classification are also kept here.
 */
using UnityEngine;
using System.Collections.Generic;
using GameSparks.Core;

public class UIController : MonoBehaviour
{

    public delegate void TimeChange(float timeChange);
    /// <summary>
    /// Raised from Update with the unscaled seconds gathered since the previous raise, so handlers
    /// get at least 1.0 each time.
    /// </summary>
    public event TimeChange OnTimeChange;

    public static int BuildVersion()
    {
        return 56;
    }

    public static string VersionString()
    {
        return "1.2.5";
    }

    public static string VersionDisplayString()
    {
        // Joins the version, the build number and a fixed tag, giving "1.2.5 (56) (JP)" with the
        // current values.
        string res = VersionString() + " (" + BuildVersion() + ") (" + "JP" + ")";
        return res;
    }

    public GameObject uiParent;
    public DownloadManager downloadManager;
    public UIResources resources;
    public static float defaultPadding = 0.15f;
    
    //////////////
    // Time modding

    private float deltaTime;
    
    //////////////
    // Level Data init

    LevelData _levelData;
    /// <summary>
    /// Level being started, replayed or opened on the map. BeginLevel, SwitchToGameScene and the
    /// map switches set it. It is read back after a life purchase and when the map scene loads.
    /// </summary>
    public LevelData currentLevelData
    {
        get { return _levelData; }
        set { _levelData = value; }
    }

    //////////////
    // Singleton
    
    static private UIController _shared;
    /// <summary>
    /// The first read searches the loaded scenes for a UIController and also sets its uiParent to
    /// UIParent.shared's object; later reads return the cached instance. Awake goes through this
    /// getter as well, so uiParent is replaced when the instance is first cached.
    /// </summary>
    static public UIController shared
    {
        get
        {
            if (_shared == null)
            {
                _shared = (UIController)FindObjectOfType(typeof(UIController));
                _shared.uiParent = UIParent.shared.gameObject;
            }
            return _shared;
        }
    }

    public enum ImageSetType
    {
        IPhoneFour,
        IPhoneFive,
        IPad,
        IPadRetina
    };
    /// <summary>
    /// Holds the enum's first member, IPhoneFour, until InitDeviceData runs.
    /// </summary>
    private static ImageSetType _imageSetType;
    public static ImageSetType imageSetType
    {
        get { return _imageSetType; }
    }
    private static bool didInitDeviceData = false;
    /// <summary>
    /// Runs once per app run; a repeat call returns at once. It compares the screen's
    /// height-to-width ratio with three reference ratios and keeps the closest. Example: 640×1136
    /// gives 1136/640 = 1.775, and the distances are 0.275, 0 and about 0.44. Index 1 wins, so the
    /// result is IPhoneFive with an empty suffix.
    /// </summary>
    public static void InitDeviceData()
    {
        if (didInitDeviceData)
        {
            return;
        }
        didInitDeviceData = true;

        float width = Screen.width;
        float height = Screen.height;


        float iPhoneFour = 480.0f/320.0f;
        float iPhoneFive = 568.0f/320.0f;
        float iPad = 4.0f/3.0f;

        float retinaIPadResolution = 2048.0f*1536.0f;

        float actualResolution = width*height;
        // Example: 1536×2048 gives a ratio of exactly 1, so it counts as retina; 768×1024 gives 4,
        // so it does not. Any screen above about 2.52 million pixels counts as retina.
        bool isRetinaIpad = (retinaIPadResolution/actualResolution) < 1.25f;

        List<float> ratios = new List<float>(2);
        ratios.Add(iPhoneFour);
        ratios.Add(iPhoneFive);
        ratios.Add (iPad);

        // Starts far above any real difference, so the first ratio compared is taken unless a
        // later one is closer.
        float chosenDif = 100.0f;
        float chosenIdx = -1.0f;
        for (int i=0;i<ratios.Count;i++)
        {
            float dif = Mathf.Abs(ratios[i] - height / width);
            if (dif < chosenDif)
            {
                chosenIdx = i;
                chosenDif = dif;
            }
        }
        // ratios.Count - 1 is iPad
        // ratios.Count - 2 is iPhone

        if (chosenIdx == 0.0f)
        {
            _imageSuffix = "";
            _imageSetType = ImageSetType.IPhoneFour;
        }
        else if (chosenIdx == 1.0f)
        {
            _imageSuffix = "";
            _imageSetType = ImageSetType.IPhoneFive;
        }
        else if (chosenIdx == 2.0f)
        {
            // The pixel-count test only matters for the iPad aspect; both phone sets ignore it.
            if (isRetinaIpad)
            {
                _imageSuffix = "-ipadhd";
                _imageSetType = ImageSetType.IPadRetina;
            }
            else
            {
                _imageSuffix = "-ipad";
                _imageSetType = ImageSetType.IPad;
            }
        }

        Debug.Log ("screen resolution setup: " + _imageSuffix + ", " + _imageSetType);
    }
    
    /// <summary>
    /// Empty for both phone sets, "-ipad" or "-ipadhd" for the iPad sets, and empty until
    /// InitDeviceData runs.
    /// </summary>
    static private string _imageSuffix = "";
    static public string imageSuffix 
    {
        get { return _imageSuffix; }
    }
    
    public AudioManager audioManager;

    //////////////
    // Popup Prefabs
    
    public GameObject bigPopupCommonPrefab;
    public GameObject smallPopupCommonPrefab;

    //////////////
    // Common Font Materials

    public TMPro.TextMeshProFont whiteFontBlackOutlineMaterial;
    public TMPro.TextMeshProFont whiteFontGreenOutlineMaterial;
    public TMPro.TextMeshProFont darkFontMaterial;

    //////////////
    // Common UI Elements
    public Sprite bigGreenButton;
    public Sprite bigShortGreenButton;
    public Sprite regularGreenButton;

    public Sprite longGreenButton;
    public Sprite longBlueButton;
    public Sprite regularRedButton;

    public Sprite softCoinIconSprite;
    public Sprite hardCoinIconSprite;

    public Sprite roadBlockOnSprite;
    public Sprite roadBlockOffSprite;

    public Sprite smallTitleBg;
    public Sprite bigTitleBg;

    //////////////
    // Level Popups

    public GameObject levelStartPopupPrefab;
    public GameObject bossLevelStartPopupPrefab;
    public GameObject levelEndSuccessPopupPrefab;
    public GameObject levelEndMoveOfferPrefab;
    public GameObject levelEndFailPopupPrefab;

    public GameObject allLevelsCompletePrefab;
    public GameObject pauseButtonPrefab;
    
    //////////////
    // Monetization Prefabs
    
    public GameObject powerUpPurchasePopup;
    public GameObject lifePurchasePrefab;
    public GameObject softCoinPrefab;
    public GameObject hardCoinPrefabJP;
    public GameObject warningPrefab;
    public GameObject starterPackPrefab;
    public GameObject powerUpUnlockPrefab;
    
    //////////////
    // Random Prefabs
    
    public GameObject dailyBonusPopup;
    
    //////////////
    // Menu Prefabs
    
    public GameObject settingsPrefab;
    public GameObject creditsPrefab;
    public GameObject facebookPopup;
    public GameObject messagesPopup;
    public GameObject friendsPopup;
    public GameObject giftLivesPopup;
    public GameObject requestLivesPopup;
    public GameObject coinInfoPopup;
    public GameObject ageRegisterPopup;
    public GameObject tosPopup;
    public GameObject helpPrefabJP;
    
    //////////////
    // External References
    
    public GameSparksUnity gameSparks;
    
    //////////////
    // Misc Prefabs

    public GameObject roadBlockPopup;
    
    //////////////
    // Major Objects

    public BlackLayer blackLayer;
    public BlackLayer blockLayer;
    public Dashboard dashboard;
    bool _dashboardOnScreen = false;
    /// <summary>
    /// Set by ShowDashboard and HideDashboard. Nothing in this class clears it, so once set,
    /// LateUpdate re-applies _dashboardOnScreen every frame.
    /// </summary>
    bool dirty;
    
    // Popup stack looks like
    // 0 - bottom
    // * - any additional
    // -! - in queue to be added
    // x.length - 1 - top

    private List<BaklavaPopup> popupStack = new List<BaklavaPopup>(3);
    /// <summary>
    /// Popups already dismissed but not yet reported by OnPopupDidExit. They still count when a new
    /// popup's sorting order is picked, so the new popup draws above them.
    /// </summary>
    private List<BaklavaPopup> visiblePopupsNotOnStack = new List<BaklavaPopup>(1);

    public Camera frontUICamera;
    
    /// <summary>
    /// Replaced with the real unscaled time in Start, before the first Update uses it.
    /// </summary>
    private float lastTime = -1;
    private int lastLoadedScene = -1;
    /// <summary>
    /// Read by OnLevelWasLoaded to decide whether levelMap.Init gets currentLevelData or null.
    /// </summary>
    private bool openCurrentLevelWhenMapSceneLoads = false;
    private bool didShowFriendLifeSendPopup = false;
    
    /// <summary>
    /// Keeps GameInittedToSplashScreen to at most one call per run.
    /// </summary>
    private bool didInitIntoEntryScene = false;

    public bool dashboardOnScreen
    {
        get
        {
            return _dashboardOnScreen;
        }
    }
    
    /// <summary>
    /// Looks up the tagged camera on every call. If no object has the UICamera tag, GetComponent is
    /// called on null and throws; MainCamera behaves the same.
    /// </summary>
    public Camera UICamera()
    {
        return GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
    }
    
    public Camera MainCamera()
    {
        return GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
    }
    
    void Update()
    {
        // Unscaled time keeps the tick running while Time.timeScale is zero. Example: frame gaps
        // of 0.4, 0.4 and 0.3 s add up to 1.1. The event fires with 1.1 and the total restarts at
        // 0, so no elapsed time is reported twice.
        float curTime = Time.unscaledTime;
        deltaTime += curTime - lastTime;
        lastTime = curTime;

        if (deltaTime >= 1.0)
        {
            if (OnTimeChange != null)
            {
                OnTimeChange(deltaTime);
            }

            deltaTime = 0;
        }
    }
    
    void LateUpdate()
    {
        // until maybe i come up with a better way to deal with this,
        // make the dashboard exist in every state
        // from and including the map scene.
        if (dirty)
        {
            dashboard.SetVisible(_dashboardOnScreen, true);
        }

        UserData.current.LateUpdate();
    }
    
    //////////////////////
    // Common Popup Methods
    
    public void ShowBaklavaPopup(BaklavaPopup popup)
    {
        // Pushes a popup on top of the stack. Base-scene touch is turned off first, and the popup
        // is reparented under uiParent at unit scale. The previous top goes off screen for now,
        // and the new popup is placed above both that top and anything still leaving. Example: an
        // old top at order 3 and a dismissed popup at 5 give the new popup order 6.
        DisableBaseLayerInput();
        
        popup.transform.parent = uiParent.transform;
        popup.transform.localScale = Vector3.one;
        
        int sortingOrder = 0;
        
        if (popupStack.Count > 0)
        {
            BaklavaPopup topPopup = popupStack[popupStack.Count-1];
            // A top already dismissed for good is left alone; any other top is hidden until it is
            // on top again.
            if (topPopup.popupState != PopupState.OffScreenPermanent)
            {
                topPopup.SwitchToState(PopupState.OffScreenTemporary);
            }
            sortingOrder = topPopup.sortingOrder + 1;
        }
        
        foreach (BaklavaPopup p in visiblePopupsNotOnStack)
        {
            sortingOrder = Mathf.Max(p.sortingOrder + 1, sortingOrder);
        }
        
        popup.SetSortingOrder(sortingOrder);
        
        // Added before PopupStackUpdated so the count it checks includes this popup and the black
        // layer comes on.
        popupStack.Add(popup);
        PopupStackUpdated();
        
        if (popup.wantsDashboard)
        {
            ShowDashboard();
        }
        
        popup.SwitchToState(PopupState.OnScreenOnTop);
    }
    
    /// <summary>
    /// Marks the popup as leaving and drops it from the stack. If the stack is now empty, the
    /// dashboard is hidden, except in the map scene, where it stays. Otherwise the new top comes
    /// back on screen if it was only hidden for now. Base input is not restored here;
    /// OnPopupDidExit does that when the exit event arrives and the stack is empty.
    /// </summary>
    public void DismissBaklavaPopup(BaklavaPopup popup)
    {
        // Kept here until OnPopupDidExit, so any popup shown in the meantime still sorts above it.
        visiblePopupsNotOnStack.Add (popup);
        popup.SwitchToState(PopupState.OffScreenPermanent);
        popupStack.Remove(popup);
        
        if (popupStack.Count == 0)
        {
            if (Application.loadedLevel != Baklava.Scenes.Map)
            {
                HideDashboard();
            }
        }
        else
        {
            int loc = popupStack.Count-1;
            if (popupStack[loc].popupState == PopupState.OffScreenTemporary)
            {
                popupStack[loc].SwitchToState(PopupState.OnScreenOnTop);
            }
        }
        
        PopupStackUpdated();
    }
    
    /// <summary>
    /// Dims the scene and turns off dashboard controls while any popup is stacked, and restores
    /// both once none remain.
    /// </summary>
    private void PopupStackUpdated()
    {
        if (popupStack.Count > 0)
        {
            ShowBlackLayer();
            dashboard.SetDashboardEnabled(false);
        }
        else
        {
            HideBlackLayer();
            dashboard.SetDashboardEnabled(true);
        }
    }
    
    /// <summary>
    /// Turns touch back on for whichever of the map, game or entry scene is loaded. Each branch
    /// looks up its scene objects anew with FindObjectOfType, so those objects must exist in that
    /// scene.
    /// </summary>
    private void EnableBaseLayerInput()
    {
        if (Application.loadedLevel == Baklava.Scenes.Map)
        {
            LevelMap levelMap = FindObjectOfType<LevelMap>();
            levelMap.ExternalSetInputEnabled(true);
            
            Map map = FindObjectOfType<Map>();
            map.inputEnabled = true;
            
            MapSceneButtons mapButtons = FindObjectOfType<MapSceneButtons>();
            mapButtons.GetComponent<TouchInputValve>().SetTouchInputEnabled(true);
        }
        
        if (Application.loadedLevel == Baklava.Scenes.Game)
        {
            GameController.shared.SetGameInputEnabled(true);
        }
        
        if (Application.loadedLevel == Baklava.Scenes.Entry)
        {
            SplashScreen entryScene = FindObjectOfType<SplashScreen>();
            entryScene.EnableInput();
            
            TouchInputValve v = entryScene.GetComponent<TouchInputValve>();
            // The splash screen may lack a valve, so one is added on demand before it is switched.
            if (v == null)
            {
                v = FindObjectOfType<SplashScreen>().gameObject.AddComponent<TouchInputValve>();
            }
            
            v.SetTouchInputEnabled(true);
        }
    }
    
    /// <summary>
    /// Turns off touch on the loaded scene's base layer. The level-buttons object is optional and
    /// is skipped when no object has its tag.
    /// </summary>
    private void DisableBaseLayerInput()
    {
        GameObject levelButtonsParentInput = GameObject.FindGameObjectWithTag("LevelButtonsParent");
        if (levelButtonsParentInput != null)
        {
            levelButtonsParentInput.GetComponent<TouchInputValve>().SetTouchInputEnabled(false);
        }
        
        if (Application.loadedLevel == Baklava.Scenes.Map)
        {
            LevelMap levelMap = FindObjectOfType<LevelMap>();
            levelMap.ExternalSetInputEnabled(false);
            
            MapSceneButtons mapButtons = FindObjectOfType<MapSceneButtons>();
            mapButtons.GetComponent<TouchInputValve>().SetTouchInputEnabled(false);
        }
        
        if (Application.loadedLevel == Baklava.Scenes.Game)
        {
            GameController.shared.SetGameInputEnabled(false);
        }
        
        if (Application.loadedLevel == Baklava.Scenes.Entry)
        {
            SplashScreen entryScene = FindObjectOfType<SplashScreen>();
            entryScene.DisableInput();
            
            TouchInputValve v = entryScene.GetComponent<TouchInputValve>();
            if (v == null)
            {
                v = FindObjectOfType<SplashScreen>().gameObject.AddComponent<TouchInputValve>();
            }
            
            v.SetTouchInputEnabled(false);
        }
    }
    
    private void ShowBlackLayer()
    {
        blackLayer.SetIsBlack(true, shouldAnimate:true);
    }
    
    private void HideBlackLayer()
    {
        blackLayer.SetIsBlack(false, shouldAnimate:true);
    }
    
    public void StartWait(bool showBlockLayer=true)
    {
        // Blocks all EasyTouch input app-wide. It can also darken the screen with blockLayer,
        // which is a separate layer from the popup blackLayer, so hiding one leaves the other as
        // it is.
        if (EasyTouch.instance != null)
        {
            EasyTouch.SetEnabled(false);
        }
        
        if (showBlockLayer)
        {
            blockLayer.SetIsBlack(true, shouldAnimate:true);
        }
    }
    
    public void EndWait()
    {
        // Hides blockLayer whether or not StartWait showed it, then turns EasyTouch back on. Calls
        // are not counted, so one EndWait ends any number of StartWaits.
        blockLayer.SetIsBlack(false, shouldAnimate:true);
        
        if (EasyTouch.instance != null)
        {
            EasyTouch.SetEnabled(true);
       
        }
    }

    private void ShowDashboard()
    {
        // Only records the wanted state; LateUpdate applies it to the dashboard.
        dirty = true;
        _dashboardOnScreen = true;
    }

    private void HideDashboard()
    {
        dirty = true;
        _dashboardOnScreen = false;
    }

    //////////////////////
    // Common Popup Methods

    public void ShowBaklavaPopupPrefab(GameObject prefab)
    {
        // The prefab's root must carry a BaklavaPopup component, which is initialised with this
        // controller before being stacked.
        GameObject popup = UnityEngine.Object.Instantiate(prefab) as GameObject;
        BaklavaPopup bp = popup.GetComponent<BaklavaPopup>();
        bp.Init(this);
        ShowBaklavaPopup(bp.GetComponent<BaklavaPopup>());
    }
    
    public BaklavaPopup BaklavaPopupFromPrefab(GameObject prefab)
    {
        // Creates and initialises a popup but does not stack it. Callers can configure it first
        // and then pass it to ShowBaklavaPopup, as ShowBossStartPopup does.
        BaklavaPopup popup = (UnityEngine.Object.Instantiate(prefab) as GameObject).GetComponent<BaklavaPopup>();
        popup.Init(this);
        return popup.GetComponent<BaklavaPopup>();
    }
    
    //////////////////////
    // Scene-Level Navigation
    
    public void SwitchToLevelSelectScene()
    {
        // Tells AuthenticationManager whether the map is entered from the entry scene or from any
        // other scene. Reloading from the map itself reports neither.
        if (Application.loadedLevel == Baklava.Scenes.Entry)
        {
            AuthenticationManager.shared.WillLoadMapSceneFromEntry();
        }
        else if (Application.loadedLevel != Baklava.Scenes.Map)
        {
            AuthenticationManager.shared.WillLoadMapSceneFromGame();
        }
        Application.LoadLevel("MapScene");
        
        // Cleared so OnLevelWasLoaded opens the map with no level selected.
        openCurrentLevelWhenMapSceneLoads = false;
    }
    
    public void SwitchToLevelSelectScene(LevelData levelToOpen)
    {
        currentLevelData = levelToOpen;
        // A null level behaves like the parameterless overload, including its
        // AuthenticationManager notice.
        if (levelToOpen != null)
        {
            openCurrentLevelWhenMapSceneLoads = true;
        }
        else
        {
            openCurrentLevelWhenMapSceneLoads = false;
        }
        
        if (Application.loadedLevel == Baklava.Scenes.Entry)
        {
            AuthenticationManager.shared.WillLoadMapSceneFromEntry();
        }
        else if (Application.loadedLevel != Baklava.Scenes.Map)
        {
            AuthenticationManager.shared.WillLoadMapSceneFromGame();
        }
        Application.LoadLevel("MapScene");
    }
    
    public void SwitchToEntryScene()
    {
        // Both managers are told before the load starts.
        AuthenticationManager.shared.WillLoadEntryScene();
        EventManager.WillSwitchToEntryScene();
        Application.LoadLevel("EntryScene");
    }

    public void SwitchToIntroScene()
    {
        Application.LoadLevel("IntroLevelScene");
    }

    void onDidRegisterForRemoteNotificationsWithDeviceToken(string devToken ) {
        // Stored in PlayerPrefs and written to disk at once, not left until the normal save on
        // exit.
        PlayerPrefs.SetString("stfDevToken", devToken);
        PlayerPrefs.Save();
    }

    void onOpenURL(string url) {
    }

    //////////////////////
    // Init
    
    void Awake()
    {

        // Only the first instance survives. A later UIController destroys its whole GameObject
        // before doing any setup.
        if (_shared != null && _shared != this)
        {
            Destroy(this.gameObject);
            return;
        } else {
            Debug.Log ("-- Awaking UIController");
            // Goes through the getter, so uiParent is also set from UIParent.shared.
            _shared = UIController.shared;

            HandShakeManager handShakeManager = HandShakeManager.shared;

            string lc = I2.Loc.LocalizationManager.CurrentLanguage;

            // Children share this object's DontDestroyOnLoad, so AuthenticationManager, UserData
            // and GameSparks last across scene loads with it.
            GameObject authManObject = new GameObject();
            authManObject.transform.parent = transform;
            authManObject.AddComponent<AuthenticationManager>();
            authManObject.name = "AuthenticationManager";

            GameObject userDataObject = new GameObject();
            userDataObject.transform.parent = transform;
            userDataObject.AddComponent<UserData>();
            userDataObject.name = "UserData";

            BaklavaFoxAdManager.StartSession();

            GameObject gameSparksObject = new GameObject();
            // Set inactive before AddComponent, so GameSparksUnity's Awake and OnEnable do not run
            // until the object is activated. Start passes this component to
            // AuthenticationManager.Init.
            gameSparksObject.SetActive(false);
            gameSparksObject.transform.parent = transform;
            gameSparks = gameSparksObject.AddComponent<GameSparksUnity>();
            gameSparksObject.name = "GameSparks";
            
            Application.targetFrameRate = 60;
            
            DontDestroyOnLoad(this.gameObject);
            
            InitDeviceData();
            
            // Removed again in OnDestroy. In a duplicate destroyed above, that removal does
            // nothing, because it never subscribed.
            EventManager.OnPopupDidExit += OnPopupDidExit;
            
            blackLayer.transform.position = Vector3.zero;
            blockLayer.transform.position = Vector3.zero;
            
            // Only one touch is reported at a time, app-wide.
            Input.multiTouchEnabled = false;
            
             // The Moot scene gets no audio manager; OnLevelWasLoaded creates one on the first
             // later scene that is not Moot.
             if (audioManager == null && Application.loadedLevel != Baklava.Scenes.Moot)
            {
                SetupAudioManager();
            }
            
            NotificationManager.AppLaunched();
        }
    }

    /// <summary>
    /// Picks ReplayCurrentLevel over BeginLevel when LifePurchasePopupDidExit retries.
    /// </summary>
    private bool replayAfterLivesGained = false;
    // When you go to buy lives, but it's from a replay.
    
    void Start()
    {
        Debug.Log ("-- Starting UIController");

        // Forces the "ja" language code on every launch.
        I2.Loc.LocalizationManager.CurrentLanguageCode = "ja";

        lastTime = Time.unscaledTime;
        // The block layer shows in every scene except 0. Scene 0 still has touch disabled, but
        // without the dark block layer.
        bool showBlockLayer = Application.loadedLevel != Baklava.Scenes.Moot;
        // Startup input stays blocked until EndInitialWait runs 1.5 seconds later.
        StartWait(showBlockLayer);
        
        BaklavaAchievementManager.shared.Init();
        AuthenticationManager.shared.Init(gameSparks);
        AuthenticationManager.shared.DidLoadEntryScene();
        
        Invoke("EndInitialWait", 1.5f);
        
        dashboard.Init();

        // The dashboard starts visible only when the app launches straight into the map scene.
        if (Application.loadedLevel == Baklava.Scenes.Map)
        {
            ShowDashboard();
        }
        else
        {
            HideDashboard();
        }
    }
        
    // for small, annoying, presentational things
    void EndInitialWait()
    {
        EndWait();
    }
    
    private bool waitingForLives = false;
    public void LifePurchasePopupDidExit()
    {
        // If a level start or replay was waiting for lives, it is retried with tryLifePurchase
        // false, so a life count that is still empty does not reopen the purchase popup. Both
        // flags are cleared either way.
        if (waitingForLives)
        {
            if (replayAfterLivesGained)
            {
                ReplayCurrentLevel(currentLevelData, tryLifePurchase:false);
            }
            else
            {
                BeginLevel(currentLevelData, tryLifePurchase:false);
            }
        }

        waitingForLives = false;
        replayAfterLivesGained = false;
    }
    
    /////////////////////////
    // Very common popups

    public void ShowWarningPopup(string title=null, string firstLine="_", string secondLine="_")
    {
        // "_" means "use the default translated line", while an explicit null gives an empty line.
        // ShowLimitExceededWarningPopup relies on this to show a single line. A null title is
        // passed to SetTexts unchanged.
        if (firstLine == "_")
            firstLine = I2.Loc.LocalizationManager.GetTermTranslation("MISC/UNEXPECTED_HAPPENED");
        
        if (secondLine == "_")
            secondLine = I2.Loc.LocalizationManager.GetTermTranslation("MISC/TRY_AGAIN_LATER");
        
        if (firstLine == null) 
            firstLine = "";
        
        if (secondLine == null)
            secondLine = "";

        WarningPopup popup = (UnityEngine.Object.Instantiate(warningPrefab) as GameObject).GetComponent<WarningPopup>();
        popup.Init(this);
        popup.SetTexts(title, firstLine, secondLine);
        ShowBaklavaPopup(popup);
    }

    public void ShowUnRecoverableErrorPopup(string title, string firstLine, string secondLine)
    {                
        // Texts are passed as given, with no defaults, and shouldLockScreen is set.
        WarningPopup popup = (UnityEngine.Object.Instantiate(warningPrefab) as GameObject).GetComponent<WarningPopup>();
        popup.Init(this);
        popup.SetTexts(title, firstLine, secondLine, shouldLockScreen:true);
        ShowBaklavaPopup(popup);
    }

    public void ShowFacebookCantLoginWarningPopup()
    {
        ShowWarningPopup(null, I2.Loc.LocalizationManager.GetTermTranslation("MISC/CANT_LOGIN"), I2.Loc.LocalizationManager.GetTermTranslation("MISC/TRY_AGAIN_LATER"));
    }
    
    public void ShowPausePopup(LevelData levelData)
    {
        // Shown before LoadLevelData, so the popup is already stacked and sorted when its data
        // loads. The level-end popups below use the same order.
        PausePopup popup = (UnityEngine.Object.Instantiate(pauseButtonPrefab) as GameObject).GetComponent<PausePopup>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
        popup.LoadLevelData(levelData);
    }
    
    //////////////////////
    // Game movement

    public void __DebugStartLevel(LevelData levelData)
    {
        // Same as SwitchToGameScene but public, and it takes no life.
        currentLevelData = levelData;
        Application.LoadLevel("MainScene");
        
        HideDashboard();
    }
    
    private void SwitchToGameScene(LevelData levelData)
    {
        currentLevelData = levelData;
        
        Application.LoadLevel("MainScene");
        
        HideDashboard();
    }
    
    public void ReplayCurrentLevel(LevelData levelData, bool tryLifePurchase=true)
    {
        // HasLives only checks; no life is taken here. With lives, the level is reset and the
        // start popup opens in replay mode. Without lives, the purchase popup opens, and
        // LifePurchasePopupDidExit later calls back with tryLifePurchase false. That call, still
        // without lives, returns to the map.
        if (UserData.current.HasLives())
        {
            levelData.Reset();
            ShowLevelStartPopup(levelData, true);
        }
        else if (tryLifePurchase)
        {
            waitingForLives = true;
            replayAfterLivesGained = true;
            ShowLifePurchasePopup();
        }
        else        // no lives, try not to do this
        {
            SwitchToLevelSelectScene();
        }
    }
    
    private void ShowBossStartPopup(LevelData levelData)
    {
        // The "as" cast yields null if the prefab's popup is not a BossStartPopup. Level data is
        // loaded before the popup is stacked.
        BossStartPopup popup = BaklavaPopupFromPrefab(bossLevelStartPopupPrefab) as BossStartPopup;
        popup.LoadLevelData(levelData);
        ShowBaklavaPopup(popup.GetComponent<BossStartPopup>());
    }
    
    public void ContinueFromBossPopup(LevelData levelData)
    {
        // Goes straight to the game; the life was already spent in BeginLevel.
        SwitchToGameScene(levelData);
    }
    
    public void BeginLevel(LevelData levelData, bool tryLifePurchase=true)
    {
        currentLevelData = levelData;
        
        // A level is entered only when TryUseLife succeeds. Tug-of-war levels go through the boss
        // popup first, and other levels load MainScene directly. On failure with tryLifePurchase,
        // the purchase popup opens and the start is retried from LifePurchasePopupDidExit. On
        // failure without it, nothing happens.
        if (UserData.current.TryUseLife())
        {
            if (levelData.levelType == LevelData.LevelType.TugOfWar) {
                ShowBossStartPopup(levelData);
            }
            else
            {
                SwitchToGameScene(levelData);
            }
        }
        else if (tryLifePurchase)
        {
            waitingForLives = true;
            replayAfterLivesGained = false;
            ShowLifePurchasePopup();
        }
    }
    
    public void ShowLevelStartPopup(LevelData levelData, bool forReplay=false)
    {
        // Checks the following index: levelIndex 4 asks about 5. A needed road block replaces the
        // start popup entirely.
        if (UserData.current.DoesNeedRoadBlockForLevel(levelData.levelIndex+1))
        {
            shared.ShowRoadBlockPopup();
        }
        else
        {
            
            LevelStartPopup popup = (UnityEngine.Object.Instantiate(levelStartPopupPrefab) as GameObject).GetComponent<LevelStartPopup>();
            if (forReplay)
            {
                popup.InitForReplay(this);
            }
            else
            {
                popup.Init (this);
            }
            ShowBaklavaPopup(popup);
            popup.LoadLevelData(levelData);
        }
    }

    public void StartFirstLevelFromIntro()
    {
        // Index 0 goes straight to the game scene, skipping the map, the start popup and the life
        // check.
        LevelData ld = LevelData.LevelDataForLevelIndex(0);
        SwitchToGameScene(ld);

    }
    
    public void PlayNextLevel(LevelData levelData)
    {        
        // Example: levelIndex 7 loads LevelDataForLevelIndex(8) and returns to the map with that
        // level set to open.
        int idx = levelData.levelIndex;
        currentLevelData = LevelData.LevelDataForLevelIndex(idx+1);
        SwitchToLevelSelectScene(currentLevelData);
    }
    
    public void ShowLevelEndMoveOfferPopup(LevelData levelData)
    {
        LevelEndExtraMoveOffer popup = (UnityEngine.Object.Instantiate(levelEndMoveOfferPrefab) as GameObject).GetComponent<LevelEndExtraMoveOffer>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
        popup.LoadLevelData(levelData);
    }
    
    public void ShowLevelEndFailedPopup(LevelData levelData)
    {
        LevelEndFailPopup popup = (UnityEngine.Object.Instantiate(levelEndFailPopupPrefab) as GameObject).GetComponent<LevelEndFailPopup>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
        popup.LoadLevelData(levelData);
    }
    
    public void ShowLevelEndSuccessPopup(LevelData levelData)
    {
        LevelEndSuccessPopup popup = (UnityEngine.Object.Instantiate(levelEndSuccessPopupPrefab) as GameObject).GetComponent<LevelEndSuccessPopup>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
        popup.LoadLevelData(levelData);
    }
    
    public void ShowAllLevelsCompletePopup() 
    {
        LevelsCompletePopup popup = (UnityEngine.Object.Instantiate(allLevelsCompletePrefab) as GameObject).GetComponent<LevelsCompletePopup>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
    }
    
    //////////////////////
    // Monetization Popups
    
    public void ShowCoinInfoPopup(CoinInfoPopup.CoinInfo coinInfo) 
    {
        // Invalid info falls back to the generic warning with both default lines.
        if (coinInfo.valid)
        {
            CoinInfoPopup popup = (UnityEngine.Object.Instantiate(coinInfoPopup) as GameObject).GetComponent<CoinInfoPopup>();
            popup.Init(this);
            popup.LoadCoinInfo(coinInfo);
            ShowBaklavaPopup(popup);
        }
        else
        {
            ShowWarningPopup();
        }
    }

    public void ShowAgeRegisterPopup(long under16Limit, long under20Limit, string productIdToBuyLater=null)
    {
        AgeEntryPopup popup = (UnityEngine.Object.Instantiate(ageRegisterPopup) as GameObject).GetComponent<AgeEntryPopup>();
        popup.Init(this);
        popup.LoadData(under16Limit, under20Limit, productIdToBuyLater);
        ShowBaklavaPopup(popup);

    }

    public void ShowTOSPopup()
    {
        TOSPopup popup = (UnityEngine.Object.Instantiate(tosPopup) as GameObject).GetComponent<TOSPopup>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
    }
    
    public void ShowLimitExceededWarningPopup()
    {
        ShowWarningPopup(I2.Loc.LocalizationManager.GetTermTranslation("JP/LIMIT_EXCEEDED_TITLE"), I2.Loc.LocalizationManager.GetTermTranslation("JP/LIMIT_EXCEEDED_1"), null);
    }

    public void ShowPowerUpPurchasePopup(Baklava.PowerUpType powerUpType, bool isPreGame)
    {
        PowerUpPurchasePopup popup = (UnityEngine.Object.Instantiate(powerUpPurchasePopup) as GameObject).GetComponent<PowerUpPurchasePopup>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
        popup.LoadPowerUp(powerUpType, isPreGame);
    }
    
    public void ShowHardCoinPopup()
    {
        GameObject coinObject = hardCoinPrefabJP;
        HardCoinPopup popup = (UnityEngine.Object.Instantiate(coinObject) as GameObject).GetComponent<HardCoinPopup>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
    }
    
    public void ShowSoftCoinPopup()
    {
        SoftCoinPopup popup = (UnityEngine.Object.Instantiate(softCoinPrefab) as GameObject).GetComponent<SoftCoinPopup>();
        popup.Init(this); 
        ShowBaklavaPopup(popup);
    }
    
    public void ShowLifePurchasePopup()
    {
        // Nothing opens when lives are already at maxLives.
        if (UserData.current.lives < UserData.current.maxLives)
        {
            LifePurchasePopup popup = (UnityEngine.Object.Instantiate(lifePurchasePrefab) as GameObject).GetComponent<LifePurchasePopup>();
            popup.Init(this);
            ShowBaklavaPopup(popup);
        }
    }
    
    // Shows the currency popup that is needed,
    // used when you failed to buy a turn for example.
    public bool ShowNeededPurchasePopup(BaklavaTransactions.TransactionPossibility possibility)
    {
        // Returns true only when a currency popup was opened; any other possibility returns false
        // and is left to the caller.
        if (possibility == BaklavaTransactions.TransactionPossibility.ShowHardCurrencyPopup)
        {
            ShowHardCoinPopup();
            return true;
        }
        else if (possibility == BaklavaTransactions.TransactionPossibility.ShowSoftCurrencyPopup)
        {
            ShowSoftCoinPopup();
            return true;
        }
        return false;
    }
    
    public void ShowStarterPackPopup(int spVersion)
    {
        StarterPackPopup popup = (UnityEngine.Object.Instantiate(starterPackPrefab) as GameObject).GetComponent<StarterPackPopup>();
        popup.Init(this);
        popup.ConfigureForStarterPackVersion(spVersion);
        ShowBaklavaPopup(popup);
    }
    
    public void ShowPowerUpUnlockPopup(Baklava.PowerUpType puType)
    {
        PowerUpUnlockPopup popup = (UnityEngine.Object.Instantiate(powerUpUnlockPrefab) as GameObject).GetComponent<PowerUpUnlockPopup>();
        popup.Init(this);
        popup.ConfigureForPowerUpType(puType);
        ShowBaklavaPopup(popup);
    }
    
    public void ShowDailyBonusPopup(int bonusCode)
    {
        DailyGiftPopup popup = (UnityEngine.Object.Instantiate(dailyBonusPopup) as GameObject).GetComponent<DailyGiftPopup>();
        popup.Init(this);

        popup.ConfigureForBonusCode(bonusCode);
        ShowBaklavaPopup(popup);
    }
    
    //////////////////////
    // Settings Popups
    
    public void ShowSettingsPopup()
    {
        SettingsPopup popup = (UnityEngine.Object.Instantiate(settingsPrefab) as GameObject).GetComponent<SettingsPopup>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
    }
    
    public void ShowHelpPopup()
    {
        HelpPopup popup = (UnityEngine.Object.Instantiate(helpPrefabJP) as GameObject).GetComponent<HelpPopup>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
    }
    
    public void ShowAboutPopup()
    {
        CreditsPopup popup = (UnityEngine.Object.Instantiate(creditsPrefab) as GameObject).GetComponent<CreditsPopup>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
    }
    
    //////////////////////
    // Social Popups
    
    public void ShowFacebookPopup()
    {
        FacebookPopup popup = (UnityEngine.Object.Instantiate(facebookPopup) as GameObject).GetComponent<FacebookPopup>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
    }
    
    public void ShowMessagesPopup()
    {
        MessagesPopup popup = (UnityEngine.Object.Instantiate(messagesPopup) as GameObject).GetComponent<MessagesPopup>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
    }

    public void ShowFriendsDialog(BaklavaData.BaklavaMessageType messageType, bool fbLoginIfNecessary)
    {
        // Without a Facebook login, this can start the login and then returns. The dialog is not
        // opened from here once login completes.
        if (!AuthenticationManager.shared.IsFacebookLoggedIn())
        {
            if (fbLoginIfNecessary)
            {
                AuthenticationManager.shared.UserPressedFacebookLogInButton();
            }
            return;
        }

        UserData.current.BringUpFacebookDialogForMessageSend(messageType);
    }
    
    //////////////////////
    // Other Popups
    
    public void ShowRoadBlockPopup()
    {
        RoadBlockPopup popup = (UnityEngine.Object.Instantiate(roadBlockPopup) as GameObject).GetComponent<RoadBlockPopup>();
        popup.Init(this);
        ShowBaklavaPopup(popup);
    }
    
    // MARK: - Misc Unity
    
    private void OnDestroy()
    {
        Unsubscribe();
    }
    
    private void Unsubscribe()
    {
        EventManager.OnPopupDidExit -= OnPopupDidExit;
    }
    
    private void OnApplicationPause(bool pauseStatus)
    {
        AuthenticationManager.shared.ApplicationPauseStatus(pauseStatus);

        // For notifications, pausing is treated like quitting and resuming like a launch.
        if (pauseStatus)
        {
            NotificationManager.AppWillQuit();
        }
        else
        {
            NotificationManager.AppLaunched();
        }

        try
        {
            // Facebook app activation happens only on resume, and only once the SDK has
            // initialised.
            if (!pauseStatus && FB.IsInitialized)
            {
                FB.ActivateApp();
            }
        }
        finally
        {

        }

        // Achievements are saved on every pause, not only on quit.
        if (pauseStatus)
        {
            BaklavaAchievementManager.shared.Save();
        }
    }
    
    private void OnApplicationQuit()
    {
        AuthenticationManager.shared.ApplicationQuit();
        
        NotificationManager.AppWillQuit();
    }
    
    void OnLevelWasLoaded(int sceneID)
    {
        // Only the cached singleton reacts, so any other instance does nothing here. A popup stack
        // that survived the load turns touch off again in the new scene.
        if (_shared == this)
        {
            if (popupStack.Count > 0)
            {
                DisableBaseLayerInput();
            }

            if (sceneID == Baklava.Scenes.Map)
            {
                BaklavaFoxAdManager.AskForReview();

                // 9 or more unlocked levels register for push; 8 does not.
                if (UserData.current.lastUnlockedLevel > 8)
                {
                    BaklavaFoxAdManager.RegisterForPush();
                }
                
                AuthenticationManager.shared.DidLoadMapScene();
                LevelMap levelMap = FindObjectOfType<LevelMap>();
                
                // Uses the flag set by the SwitchToLevelSelectScene overloads.
                if (openCurrentLevelWhenMapSceneLoads)
                {
                    levelMap.Init(currentLevelData);
                }
                else
                {
                    levelMap.Init(null);
                }

                ShowDashboard();
            }
            else
            {
                HideDashboard();
            }

            if (sceneID == Baklava.Scenes.Entry && !didInitIntoEntryScene)
            {
                didInitIntoEntryScene = true;
                BaklavaAchievementManager.shared.GameInittedToSplashScreen();
            }
            
            if (audioManager == null && sceneID != Baklava.Scenes.Moot)
            {
                SetupAudioManager();
            }
            
            lastLoadedScene = sceneID;
        }
    }
    
    private void SetupAudioManager()
    {
        // Repeats the singleton, existing-manager and scene checks, so calls from Awake and
        // OnLevelWasLoaded create at most one manager. Parenting it under this object keeps it
        // alive across scene loads.
        if (_shared == this && audioManager == null && Application.loadedLevel != Baklava.Scenes.Moot)
        {
            GameObject audioManagerPrefab = Resources.Load<GameObject>("AudioManager");
            
            GameObject audioManagerObject = UnityEngine.Object.Instantiate(audioManagerPrefab) as GameObject;
            audioManager = audioManagerObject.GetComponent<AudioManager>();
            audioManager.transform.parent = transform;
        }
    }
    
    private void OnPopupDidExit(BaklavaPopup popup)
    {
        // Handles EventManager's exit notice for any popup. When no popups remain stacked, touch
        // returns to the level buttons and the base scene. Either way, the popup stops affecting
        // sorting order.
        if (popupStack.Count == 0)
        {
            GameObject levelButtonsParentInput = GameObject.FindGameObjectWithTag("LevelButtonsParent");
            if (levelButtonsParentInput != null)
            {
                levelButtonsParentInput.GetComponent<TouchInputValve>().SetTouchInputEnabled(true);
            }
            
            EnableBaseLayerInput();
        }
        
        visiblePopupsNotOnStack.Remove(popup);
    }
}
