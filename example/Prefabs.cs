// The game's prefabs, built in code: popups (in pixels, seen by the UI camera), map pieces, board pieces and effects.
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// Builds every prefab the game instantiates as an inactive GameObject tree made in code: popup
/// frames and popups, map pieces, avatars, the game scene's resources and the audio manager. Build
/// drives it all. Each root goes through Asset, which queues it with its resource path, and only
/// once everything is made does Build hand that queue to Host.RegisterPrefab. Popups also go into a
/// dictionary by name, which Fill copies into the UIController's fields, so Fill needs Build to
/// have run first. Piece, Particle and EndsWith share one set of conventions for board pieces and
/// effects.
/// </summary>
public static class Prefabs
{
	/// <summary>
	/// Roots that other code reads directly; they stay null until Build runs, and the host checks
	/// audioManager to decide whether Build is still needed.
	/// </summary>
	public static GameObject mapPiece, mapPieceBackground, avatar, gameResources, audioManager;
	/// <summary>
	/// Popup roots by prefab name, filled by Common and Popup. Only these roots are moved to the UI
	/// layer at the end of Popups, and Fill reads only from here.
	/// </summary>
	static readonly Dictionary<string, GameObject> popups = new Dictionary<string, GameObject>();
	/// <summary>
	/// Every root made by Asset, in creation order, keyed by its resource path. This includes roots
	/// made deep inside helpers (particles, the standalone avatar, the pizza slices, the boss item
	/// icon).
	/// </summary>
	static readonly List<KeyValuePair<string, GameObject>> assets = new List<KeyValuePair<string, GameObject>>();

	// Builds every prefab once; they are assets from then on (kept across scene loads and Host.Reset).
	public static void Build()
	{
		// The two frames differ only in height: 800 for the big frame and 560 for the small one.
		// These match the heights Popup gives big and small backgrounds.
		Common<PopupCommon>("bigPopupCommonPrefab", 800);
		Common<SmallPopupCommon>("smallPopupCommonPrefab", 560);
		Popups();
		// Adding MapPiece while the root is still inactive means its component is present when the
		// prefab is registered, without the root being awake.
		mapPiece = Asset("mapPiece");
		mapPiece.AddComponent<MapPiece>();
		mapPieceBackground = Asset("mapPieceBackground");
		Make.Draw(mapPieceBackground, 6.4f, 10.24f);
		// Passing a null parent makes Avatar create a root of its own through Asset, so this
		// avatar is registered as the prefab "Prefabs/avatar".
		avatar = Avatar("avatar", null, 0.8f).gameObject;
		gameResources = GameResources();
		// The explicit path keeps this prefab out of the "Prefabs/" folder that every other root
		// gets.
		audioManager = Asset("AudioManager", "AudioManager");
		AudioManager audio = Make.Add<AudioManager>(audioManager);
		// Each set holds only empty clips carrying names, for example chainLink1 through
		// chainLink10.
		audio.chainLinks = Clips("chainLink", 10);
		audio.chipBreaks = Clips("chipBreak", 2);
		audio.iceBreak = Clips("iceBreak", 2);
		audio.iceWoodBreak = Clips("iceWoodBreak", 2);
		audio.itemFall = Clips("itemFall", 3);
		audio.levelStar = Clips("levelStar", 3);
		audio.starMove = Clips("starMove", 3);
		// Registration waits until this point so that roots created late, such as those made
		// inside GameResources, are included as finished trees.
		foreach (KeyValuePair<string, GameObject> a in assets)
			Host.RegisterPrefab(a.Key, a.Value);
	}

	// The prefab fields of the persistent UIController.
	public static void Fill(UIController ui)
	{
		// Each lookup throws KeyNotFoundException if Build has not filled the dictionary, so the
		// order Build then Fill must hold.
		ui.bigPopupCommonPrefab = popups["bigPopupCommonPrefab"];
		ui.smallPopupCommonPrefab = popups["smallPopupCommonPrefab"];
		ui.levelStartPopupPrefab = popups["levelStartPopupPrefab"];
		ui.bossLevelStartPopupPrefab = popups["bossLevelStartPopupPrefab"];
		ui.levelEndSuccessPopupPrefab = popups["levelEndSuccessPopupPrefab"];
		ui.levelEndMoveOfferPrefab = popups["levelEndMoveOfferPrefab"];
		ui.levelEndFailPopupPrefab = popups["levelEndFailPopupPrefab"];
		ui.allLevelsCompletePrefab = popups["allLevelsCompletePrefab"];
		ui.pauseButtonPrefab = popups["pauseButtonPrefab"];
		ui.powerUpPurchasePopup = popups["powerUpPurchasePopup"];
		ui.lifePurchasePrefab = popups["lifePurchasePrefab"];
		ui.softCoinPrefab = popups["softCoinPrefab"];
		ui.hardCoinPrefabJP = popups["hardCoinPrefabJP"];
		ui.warningPrefab = popups["warningPrefab"];
		ui.starterPackPrefab = popups["starterPackPrefab"];
		ui.powerUpUnlockPrefab = popups["powerUpUnlockPrefab"];
		ui.dailyBonusPopup = popups["dailyBonusPopup"];
		ui.settingsPrefab = popups["settingsPrefab"];
		ui.creditsPrefab = popups["creditsPrefab"];
		ui.facebookPopup = popups["facebookPopup"];
		ui.messagesPopup = popups["messagesPopup"];
		// The three friend-related fields share one prefab; the friends popup serves all three.
		ui.friendsPopup = ui.giftLivesPopup = ui.requestLivesPopup = popups["friendsPopup"];
		ui.coinInfoPopup = popups["coinInfoPopup"];
		ui.ageRegisterPopup = popups["ageRegisterPopup"];
		ui.tosPopup = popups["tosPopup"];
		ui.helpPrefabJP = popups["helpPrefabJP"];
		ui.roadBlockPopup = popups["roadBlockPopup"];
	}

	// A prefab root: inactive while it is built, so nothing in it wakes; registered as an asset at the end of Build.
	static GameObject Asset(string name, string path = null)
	{
		// Creating the root inactive makes every child added to it later inactive in the hierarchy
		// as well.
		GameObject g = new GameObject(name);
		g.SetActive(false);
		// For example, Asset("mapPiece") is queued as "Prefabs/mapPiece", while
		// Asset("AudioManager", "AudioManager") keeps the bare path "AudioManager".
		assets.Add(new KeyValuePair<string, GameObject>(path ?? "Prefabs/" + name, g));
		return g;
	}

	/// <summary>
	/// Makes n named but empty clips, numbered from 1: Clips("itemFall", 3) gives itemFall1,
	/// itemFall2 and itemFall3. An n of 0 gives an empty array.
	/// </summary>
	static AudioClip[] Clips(string name, int n)
	{
		AudioClip[] all = new AudioClip[n];
		for (int i = 0; i < n; i++)
			all[i] = new AudioClip { name = name + (i + 1) };
		return all;
	}

	// ---- popups ----

	// The frame a popup gets when its prefab holds none: title, close button, stars and the Facebook top scores.
	static void Common<T>(string name, float h) where T : PopupCommon
	{
		GameObject g = Asset(name);
		T c = Make.Add<T>(g);
		// The close button sits near the top right, at x 240 and y h/2 - 40. That is 360 for the
		// 800 frame and 240 for the 560 frame, with its press routed to DefaultCloseButtonPressed.
		Make.Btn(c.closeButton.gameObject, g, "DefaultCloseButtonPressed", 60, 60).transform.localPosition = new Vector3(240, h / 2 - 40, -1);
		// The title is centred just above half the height: y 410 for the big frame and 290 for the
		// small one.
		c.popupTitle.transform.localPosition = new Vector3(0, h / 2 + 10, -1);
		Make.Draw(c.popupTitle, 300, 70);
		// SetParent with false keeps the text's local position, so the text lands at the title's
		// origin.
		Make.Child(g.transform, "titleText").transform.SetParent(c.popupTitle.transform, false);
		c.starDisplay.transform.localPosition = new Vector3(0, h / 2 - 110, -1);
		// Three stars spread from x -90 to 90, 110 below the frame's top. They are drawn 70 square
		// and start hidden, so the popup shows only those it earns.
		c.starDisplay.stars = Make.Objs(c.starDisplay.transform, "star", 3, -90, 90, 0);
		foreach (GameObject star in c.starDisplay.stars)
		{
			Make.Draw(star, 70, 70);
			star.SetActive(false);
		}
		// The star particle is a registered root of its own, not a child of the frame.
		c.starDisplay.starParticle = Particle("starParticle");
		FacebookPanel fb = c.facebookPanel;
		// The Facebook panel hangs below the frame, at y -h/2 - 70, which is -470 for the big
		// frame.
		fb.transform.localPosition = new Vector3(0, -h / 2 - 70, -1);
		Make.Draw(fb.joinFacebook, 400, 100);
		fb.avatars = new Avatar[3];
		fb.userNameLabels = new TextMeshPro[3];
		fb.scoreLabels = new TextMeshPro[3];
		// Three top-score slots sit at x -150, 0 and 150. Each has an avatar at y 30, a name at
		// -20 and a score at -50. The whole group starts hidden.
		for (int i = 0; i < 3; i++)
		{
			fb.avatars[i] = Avatar("avatar" + (i + 1), fb.topScores.transform, 80);
			fb.avatars[i].transform.localPosition = new Vector3(-150 + 150 * i, 30, 0);
			fb.userNameLabels[i] = Make.Add<TextMeshPro>("userNameLabel" + (i + 1), fb.topScores.transform, -150 + 150 * i, -20);
			fb.scoreLabels[i] = Make.Add<TextMeshPro>("scoreLabel" + (i + 1), fb.topScores.transform, -150 + 150 * i, -50);
		}
		fb.topScores.SetActive(false);
		popups[name] = g;
	}

	// A popup: its script and popupBackground, every object the script holds placed on the background (texts in a
	// column from the top), and one button per handler ("Method", or "object:Method" for a button held in a field).
	static T Popup<T>(string name, params string[] buttons) where T : BaklavaPopup
	{
		// Every popup is 560 wide; the height is 560 only when T derives from SmallBaklavaPopup,
		// and 800 otherwise.
		float w = 560, h = typeof(SmallBaklavaPopup).IsAssignableFrom(typeof(T)) ? 560 : 800;
		GameObject g = Asset(name);
		GameObject bg = Make.Obj("popupBackground", g.transform);
		Make.Draw(bg, w, h);
		T p = g.AddComponent<T>();
		p.popupBackground = bg;
		// Whatever children the root holds after wiring are moved under the background next. This
		// way later lookups and Under can find them there.
		Make.Wire(p);
		foreach (Transform k in g.transform)
			if (k != bg.transform)
				k.SetParent(bg.transform, false);
		// The first text sits 170 below the top edge (230 in a big popup, 110 in a small one), and
		// each next text is 45 lower. Only direct children of the background carrying a
		// TextMeshPro are placed.
		float y = h / 2 - 170;
		foreach (Transform k in bg.transform)
			if (k.GetComponent<TextMeshPro>() != null)
			{
				k.localPosition = new Vector3(0, y, -1);
				y -= 45;
			}
		// More than three buttons switch to two columns. Rows are rounded up: five buttons give 2
		// columns and 3 rows, and seven give 2 and 4.
		int cols = buttons.Length > 3 ? 2 : 1, rows = (buttons.Length + cols - 1) / cols;
		for (int i = 0; i < buttons.Length; i++)
		{
			// "powerUp1:ButtonOnePressed" names the object powerUp1 and the method
			// ButtonOnePressed. A bare "PlayButtonPressed" takes its object name from ButtonName.
			string[] b = buttons[i].Split(':');
			string method = b[b.Length - 1];
			// The button object must already be under the background, where the reparenting above
			// put it.
			GameObject o = Make.Child(bg.transform, b.Length > 1 ? b[0] : ButtonName(method));
			// Rows fill from the top, and the bottom row's centre is 70 above the bottom edge. In
			// the 800-high pause popup, button 0 lands at (-135, -140) and button 4 at (-135,
			// -330). Two buttons in one column land at y -235 and -330.
			o.transform.localPosition = new Vector3(cols == 1 ? 0 : i % 2 == 0 ? -135 : 135, -h / 2 + 70 + 95 * (rows - 1 - i / cols), -1);
			// The popup root, which holds the script, is passed along with the method name for the
			// press.
			Make.Btn(o, g, method, 240, 80);
		}
		popups[name] = g;
		return p;
	}

	// "AgreeButtonPressed" -> "agreeButton", "OKButtonPressed" -> "okButton", "FBLoginButtonPressed" -> "fbLoginButton".
	static string ButtonName(string method)
	{
		// The method must end in "Pressed" and begin with a capital. Otherwise one of the
		// Substring calls throws.
		string s = method.Substring(0, method.Length - "Pressed".Length);
		int n = 0;
		while (n < s.Length && char.IsUpper(s[n]))
			n++;
		// A single capital lowers just that letter. A run of capitals lowers all but the last,
		// which starts the next word. An all-capital name is lowered whole. For example,
		// "FAQButton" has four leading capitals, so three are lowered: "faqButton".
		int lower = n == 1 || n == s.Length ? n : n - 1;
		return s.Substring(0, lower).ToLowerInvariant() + s.Substring(lower);
	}

	// Puts the named objects of a popup under the named button, so they show and hide with it.
	static void Under(BaklavaPopup p, string button, params string[] names)
	{
		// Both the button and the named objects are looked up under the background, so Under only
		// works after Popup has moved them there.
		Transform b = Make.Child(p.popupBackground.transform, button).transform;
		foreach (string n in names)
		{
			Transform t = Make.Child(p.popupBackground.transform, n).transform;
			t.SetParent(b, false);
			// Each object is centred on the button at local z -0.5.
			t.localPosition = new Vector3(0, 0, -0.5f);
		}
	}

	static void Popups()
	{
		// With five buttons this popup uses two columns. The four power-up buttons are objects
		// held in fields, hence the "object:Method" form.
		LevelStartPopup start = Popup<LevelStartPopup>("levelStartPopupPrefab", "PlayButtonPressed",
			"powerUp1:ButtonOnePressed", "powerUp2:ButtonTwoPressed", "powerUp3:ButtonThreePressed", "powerUp4:ButtonFourPressed");
		foreach (PowerUpButton b in new[] { start.powerUp1, start.powerUp2, start.powerUp3, start.powerUp4 })
			PowerUp(b);
		start.levelTypeSprite.transform.localPosition = new Vector3(0, 120, -1);

		BossStartPopup boss = Popup<BossStartPopup>("bossLevelStartPopupPrefab", "NoBonusButtonPressed", "BonusButton1Pressed", "BonusButton2Pressed");
		// Seven icon sprites are made for the boss popup to choose from.
		boss.bossItemIcons = Make.Sprites("bossItemIcon", 7);
		// The icon prefab is a root of its own and is not in the popups dictionary, so it is put
		// on the UI layer here; the loop at the end of Popups does not reach it.
		boss.bossItemIcon = Asset("bossItemIcon");
		Make.Draw(boss.bossItemIcon, 80, 80);
		Make.Add<BossStartItem>(boss.bossItemIcon);
		Make.Layer(boss.bossItemIcon, Scenes.UILayer);
		boss.goodItemPlaceholder.transform.localPosition = new Vector3(-120, 60, -1);
		boss.badItemPlaceholder.transform.localPosition = new Vector3(120, 60, -1);

		LevelEndSuccessPopup success = Popup<LevelEndSuccessPopup>("levelEndSuccessPopupPrefab", "ReplayButtonPressed", "NextButtonPressed");
		success.chefs = Make.Sprites("chef", 3);
		success.chefRenderers = new SpriteRenderer[3];
		for (int i = 0; i < 3; i++)
		{
			// The three chef renderers share the spot (0, 40) and start hidden.
			success.chefRenderers[i] = Make.Add<SpriteRenderer>("chefRenderer" + (i + 1), success.popupBackground.transform, 0, 40);
			success.chefRenderers[i].gameObject.SetActive(false);
		}

		LevelEndExtraMoveOffer offer = Popup<LevelEndExtraMoveOffer>("levelEndMoveOfferPrefab", "continueButton:ContinueButtonPressed", "GiveUpButtonPressed");
		Under(offer, "continueButton", "playOnButtonText");
		offer.itemsBg.transform.localPosition = new Vector3(0, 60, -1);
		// Three item slots spread from x -130 to 130 inside itemsBg. Each slot gets an 80-square
		// item and a count text offset to (30, -40).
		offer.itemBgs = Make.Objs(offer.itemsBg.transform, "itemBg", 3, -130, 130, 0);
		offer.items = new GameObject[3];
		offer.numTexts = new TextMeshPro[3];
		for (int i = 0; i < 3; i++)
		{
			offer.items[i] = Make.Obj("item" + (i + 1), offer.itemBgs[i].transform);
			Make.Draw(offer.items[i], 80, 80);
			offer.numTexts[i] = Make.Add<TextMeshPro>("numText" + (i + 1), offer.itemBgs[i].transform, 30, -40);
		}

		Popup<LevelEndFailPopup>("levelEndFailPopupPrefab", "RetryButtonPressed");
		Popup<LevelsCompletePopup>("allLevelsCompletePrefab", "OKButtonPressed");

		PausePopup pause = Popup<PausePopup>("pauseButtonPrefab", "SoundButtonPressed", "MusicButtonPressed", "ContinueButtonPressed", "GiveUpButtonPressed", "RestartButtonPressed");
		Under(pause, "soundButton", "soundBgRenderer", "soundImageRenderer");
		Under(pause, "musicButton", "musicBgRenderer", "musicImageRenderer");

		PowerUpPurchasePopup buy = Popup<PowerUpPurchasePopup>("powerUpPurchasePopup", "PurchaseButtonPressed");
		Under(buy, "purchaseButton", "buyButtonText", "currencyIconRenderer");
		buy.iconRenderer.transform.localPosition = new Vector3(0, 40, -1);

		LifePurchasePopup lives = Popup<LifePurchasePopup>("lifePurchasePrefab", "askFriendButton:AskFriendsButtonPressed", "PurchaseButtonPressed");
		Under(lives, "askFriendButton", "askFriendsButtonLabel");
		Under(lives, "purchaseButton", "refillAllLocalizer", "currencyIconRenderer");

		// With no buttons, cols is 1 and rows is 0, so the button loop in Popup does nothing.
		SoftCoinPopup soft = Popup<SoftCoinPopup>("softCoinPrefab");
		soft.storeItems = StoreItems(soft);
		HardCoinPopup hard = Popup<HardCoinPopup>("hardCoinPrefabJP", "FundSettlementLawButtonPressed", "CoinInfoButtonPressed");
		hard.storeItems = StoreItems(hard);

		Popup<WarningPopup>("warningPrefab", "OKButtonPressed");

		StarterPackPopup pack = Popup<StarterPackPopup>("starterPackPrefab", "PurchaseButtonPressed");
		Under(pack, "purchaseButton", "buttonLabel");
		pack.starterPackImage.transform.localPosition = new Vector3(0, 40, -1);

		Popup<PowerUpUnlockPopup>("powerUpUnlockPrefab", "CollectButtonPressed").powerUpSpriteRenderer.transform.localPosition = new Vector3(0, 40, -1);
		Popup<DailyGiftPopup>("dailyBonusPopup", "CollectButtonPressed").powerUpSpriteRenderer.transform.localPosition = new Vector3(0, 40, -1);

		// Seven buttons make two columns of four rows; the seventh sits alone on the left of the
		// bottom row.
		SettingsPopup settings = Popup<SettingsPopup>("settingsPrefab", "SoundButtonPressed", "MusicButtonPressed", "LanguageButtonPressed",
			"facebookLoginButton:FBLoginButtonPressed", "achievementsButton:AchievementsButtonsPressed", "FAQButtonPressed", "AboutButtonPressed");
		Under(settings, "soundButton", "soundBgRenderer", "soundImageRenderer");
		Under(settings, "musicButton", "musicBgRenderer", "musicImageRenderer");
		Under(settings, "languageButton", "languageFlagImage");
		Under(settings, "facebookLoginButton", "facebookButtonLocalizer");
		// One flag sprite is made for each language the I2 localization manager knows.
		settings.flagSprites = Make.Sprites("flag", LocalizationManager.GetAllLanguages().Count);

		CreditsPopup credits = Popup<CreditsPopup>("creditsPrefab");
		// The version label becomes the scroller's content; the other scrollers below take a list
		// parent instead.
		Scroller(credits.scroller, credits.versionLabel.transform);

		MessagesPopup messages = Popup<MessagesPopup>("messagesPopup", "AcceptAllButtonPressed");
		// The row prefab is a registered root of its own and is placed on the UI layer inside
		// MessageDisplay.
		messages.messageDisplayPrefab = MessageDisplay();
		Scroller(messages.scroller, messages.contentParent.transform);

		FriendsPopup friends = Popup<FriendsPopup>("friendsPopup", "ActionButtonPressed");
		friends.friendDisplayPrefab = FriendDisplay();
		Scroller(friends.scroller, friends.friendDisplaysParent.transform);

		FacebookPopup facebook = Popup<FacebookPopup>("facebookPopup", "loginButton:LogInButtonPressed", "logoutButton:LogOutButtonPressed",
			"messageButton:MessagesButtonPressed", "RequestLivesButtonPressed", "SendLivesButtonPressed");
		Under(facebook, "messageButton", "messagesButtonText");

		Popup<CoinInfoPopup>("coinInfoPopup", "OKButtonPressed");
		AgeEntryPopup age = Popup<AgeEntryPopup>("ageRegisterPopup", "RegisterButtonPressed");
		age.monthFieldBg.transform.localPosition = new Vector3(-100, 0, -1);
		age.yearFieldBg.transform.localPosition = new Vector3(100, 0, -1);

		TOSPopup tos = Popup<TOSPopup>("tosPopup", "AgreeButtonPressed", "DisagreeButtonPressed");
		// Resources.Load gives null when no text asset named TOS exists under Resources.
		tos.tosContent = Resources.Load<TextAsset>("TOS");

		Popup<HelpPopup>("helpPrefabJP", "FAQButtonPressed", "InquiryButtonPressed", "EmailButtonPressed", "TOSButtonPressed", "PrivacyPolicyButtonPressed");

		RoadBlockPopup road = Popup<RoadBlockPopup>("roadBlockPopup", "AskFriendsButtonPressed", "UnlockButtonPressed");
		Under(road, "unlockButton", "buttonLabel", "costLabel", "coinIcon");
		// The cost text is set here on the prefab itself, so every copy starts with it.
		road.costLabel.text = "7";
		road.avatars = new Avatar[3];
		for (int i = 0; i < 3; i++)
		{
			road.avatars[i] = Avatar("avatar" + (i + 1), road.popupBackground.transform, 80);
			road.avatars[i].transform.localPosition = new Vector3(-150 + 150 * i, 60, -1);
		}

		// Only roots in the popups dictionary are put on the UI layer here. Roots made elsewhere
		// set their own layer.
		foreach (GameObject g in popups.Values)
			Make.Layer(g, Scenes.UILayer);
	}

	// A power-up button: the count sits on its badge, the lock hidden until the code locks it.
	public static PowerUpButton PowerUp(PowerUpButton b)
	{
		// Reparenting without keeping the world position puts the count at the badge's origin.
		b.numItemsText.transform.SetParent(b.numItemsBg.transform, false);
		Make.Draw(b.lockObject, 1, 1);
		b.lockObject.SetActive(false);
		return b;
	}

	// Four store rows, each a button of its own that sends PurchaseButtonPressed to itself.
	static StoreItem[] StoreItems(BaklavaPopup p)
	{
		StoreItem[] items = new StoreItem[4];
		for (int i = 0; i < 4; i++)
		{
			// The four rows sit at y 220, 110, 0 and -110 on the background.
			GameObject g = Make.Obj("storeItem" + (i + 1), p.popupBackground.transform, 0, 220 - 110 * i);
			items[i] = g.AddComponent<StoreItem>();
			// Each row is its own button target, so a press reaches the row's StoreItem. Its
			// storeItemIndex of 0 to 3 tells the rows apart.
			items[i].button = Make.Btn(g, g, "PurchaseButtonPressed", 480, 100);
			items[i].storeItemIndex = i;
			Make.Wire(items[i]);
			items[i].amountLabel.transform.localPosition = new Vector3(-120, 0, -1);
			items[i].priceLabel.transform.localPosition = new Vector3(120, 0, -1);
		}
		return items;
	}

	// A scroller's mask (its renderer gives the visible area) with the content under it.
	static void Scroller(Scroller s, Transform content)
	{
		s.transform.localPosition = new Vector3(0, -40, -1);
		// The mask is drawn 500 square but fully transparent, so it sets the visible area without
		// showing anything.
		Make.Draw(s.mask.gameObject, 500, 500).color = new Color(1, 1, 1, 0);
		content.SetParent(s.content, false);
	}

	// A friend's picture with its name and check mark (size in its parent's units).
	static Avatar Avatar(string name, Transform parent, float size)
	{
		// A null parent makes the avatar a registered root; otherwise it is an ordinary child.
		GameObject g = parent == null ? Asset(name) : Make.Obj(name, parent);
		Make.Draw(g, size, size);
		Avatar a = Make.Add<Avatar>(g);
		// The picture fills 90% of the frame, and the name sits 0.7 of the size below the centre,
		// which is y -56 for an 80 avatar.
		Make.Draw(a.profileSprite, size * 0.9f, size * 0.9f);
		a.displayNameLabel.transform.localPosition = new Vector3(0, -size * 0.7f, 0);
		a.checkMark.SetActive(false);
		return a;
	}

	static GameObject MessageDisplay()
	{
		GameObject g = Asset("messageDisplay");
		Make.Draw(g, 500, 100);
		MessageDisplay d = Make.Add<MessageDisplay>(g);
		d.titleLabelLocalizer.transform.localPosition = new Vector3(-60, 20, -1);
		d.messageLabel.transform.localPosition = new Vector3(-60, -20, -1);
		Make.Btn(d.button, g, "ActionButtonPressed", 120, 60).transform.localPosition = new Vector3(170, 0, -1);
		d.buttonLabel.transform.SetParent(d.button.transform, false);
		d.avatar.transform.localPosition = new Vector3(-200, 0, -1);
		Make.Draw(d.avatar.gameObject, 80, 80);
		d.lightBg = Host.BlankSprite("lightBg", 50000, 10000);
		d.darkBg = Host.BlankSprite("darkBg", 50000, 10000);
		// The check mark and the loading ring share the action button's spot at (170, 0).
		Make.Draw(d.checkmark, 60, 60).transform.localPosition = new Vector3(170, 0, -1);
		Make.Draw(d.loadingRing, 60, 60).transform.localPosition = new Vector3(170, 0, -1);
		Make.Layer(g, Scenes.UILayer);
		return g;
	}

	static GameObject FriendDisplay()
	{
		GameObject g = Asset("friendDisplay");
		FriendDisplay d = Make.Add<FriendDisplay>(g);
		Make.Draw(d.backgroundSpriteRenderer.gameObject, 500, 100);
		// A press on the check box sends ToggleCheckBox to the row's root.
		Make.Btn(d.checkBox.gameObject, g, "ToggleCheckBox", 60, 60).transform.localPosition = new Vector3(200, 0, -1);
		d.avatar.transform.localPosition = new Vector3(-200, 0, -1);
		Make.Draw(d.avatar.gameObject, 80, 80);
		Make.Layer(g, Scenes.UILayer);
		return g;
	}

	// ---- the game scene's resources ----

	static GameObject GameResources()
	{
		GameObject g = Asset("GameResources");
		GameResources r = g.AddComponent<GameResources>();
		// This plain sprite holder is also registered as an asset of its own.
		r.spriteObjectPrefab = Asset("spriteObject");
		r.spriteObjectPrefab.AddComponent<SpriteRenderer>();
		r.itemPiecePrefab = Piece<ItemPiece>("itemPiece");
		r.icePiecePrefab = Piece<IcePiece>("icePiece", "restrictionCircle", "secondLayer", "secondLayerBreakAnimation", "breakAnimation");
		IcePiece ice = r.icePiecePrefab.GetComponent<IcePiece>();
		// The restriction item is drawn inside its circle, so hiding the circle also hides the
		// item.
		ice.restrictionItemRenderer.transform.SetParent(ice.restrictionCircle.transform, false);
		EndsWith(r.icePiecePrefab, "breakAnimation");
		// The break animation of the second layer removes only itself, since objectToDestroy is
		// null. The main break animation removes the whole ice piece.
		EndsWith(r.icePiecePrefab, "secondLayerBreakAnimation", false);
		r.jellyPiecePrefab = Piece<JellyPiece>("jellyPiece", "splashAnimation", "mother");
		// The mother jelly hides a "jelly" child where the plain jelly hides "mother", and it is
		// marked by isMotherJelly.
		r.motherJellyPiecePrefab = Piece<JellyPiece>("motherJellyPiece", "splashAnimation", "jelly");
		r.motherJellyPiecePrefab.GetComponent<JellyPiece>().isMotherJelly = true;
		EndsWith(r.jellyPiecePrefab, "splashAnimation");
		r.cookiePiecePrefab = Piece<CookiePiece>("cookiePiece");
		r.toasterPiecePrefab = Piece<ToasterPiece>("toasterPiece");
		r.cupcakePiecePrefab = Piece<CupcakePiece>("cupcakePiece", "dustParticle", "starParticle");
		r.pizzaPiecePrefab = Piece<Pizza>("pizzaPiece");
		Pizza pizza = r.pizzaPiecePrefab.GetComponent<Pizza>();
		Slices(pizza.pizzaSlices);
		// Whatever slices prefab the Pizza held is destroyed and replaced by a registered root.
		// That root gets its own eight slices, like the ones on the piece.
		Object.DestroyImmediate(pizza.pizzaSlicesPrefab);
		pizza.pizzaSlicesPrefab = Asset("pizzaSlices");
		Slices(pizza.pizzaSlicesPrefab.AddComponent<PizzaSlices>());
		r.togoPiecePrefab = Piece<ToGoPiece>("togoPiece");
		r.togoPieceDynamicPrefab = Piece<ToGoPiece>("togoPieceDynamic");
		r.tortillaTilePrefab = Piece<TortillaTile>("tortillaTile");
		// Three chips spread from x -0.25 to 0.25 on the tile and start hidden.
		GameObject[] chips = r.tortillaTilePrefab.GetComponent<TortillaTile>().chips = Make.Objs(r.tortillaTilePrefab.transform, "chip", 3, -0.25f, 0.25f, 0);
		foreach (GameObject chip in chips)
			chip.SetActive(false);
		r.smallBottlePrefab = Piece<Bottle>("smallBottle");
		r.packagePrefab = Piece<Package>("package", "unwrapParticles");
		r.coverPackagePrefab = Piece<Package>("coverPackage", "unwrapParticles");
		EndsWith(r.coverPackagePrefab, "unwrapParticles");
		r.superItemPrefab = Piece<SuperItem>("superItem", "formingAnimation", "mainSuperItem", "readyAnimation", "blastAnimation");
		r.superItemPlusPrefab = Piece<SuperItem>("superItemPlus", "formingAnimation", "mainSuperItem", "readyAnimation", "blastAnimation");
		r.superItemStarPrefab = Piece<SuperItem>("superItemStar", "formingAnimation", "mainSuperItem", "readyAnimation", "blastAnimation");
		// Each of the three super items is removed whole when its blast animation ends.
		foreach (GameObject super in new[] { r.superItemPrefab, r.superItemPlusPrefab, r.superItemStarPrefab })
			EndsWith(super, "blastAnimation");
		r.straightLinkPrefab = Piece<Link>("straightLink");
		r.crossLinkPrefab = Piece<Link>("crossLink");
		r.backMarkPrefab = Piece<ItemBack>("backMark");
		r.productGlowPrefab = Piece<ProductGlow>("productGlow");
		r.tutorialPrefab = Tutorial();
		r.productInfoPrefab = Piece<ProductInfo>("productInfo");
		r.levelStartProductInfo = Piece<ProductIntro>("levelStartProductInfo");
		// The OK button sits 1.5 below the intro, sized 1.5 by 0.6, with its press going to the
		// intro root.
		Make.Btn(Make.Obj("okButton", r.levelStartProductInfo.transform, 0, -1.5f), r.levelStartProductInfo, "OKButtonPressed", 1.5f, 0.6f);
		// Here T is PathTween itself, so Piece adds no second tween.
		r.productTappingHand = Piece<PathTween>("productTappingHand");
		r.powerUpSelectPrefab = Piece<PowerUpSelector>("powerUpSelect");
		r.powerUpSelectSmallPrefab = Piece<PowerUpSelector>("powerUpSelectSmall");
		// A selector draws only its background and icon, the parts it fades out when done.
		foreach (GameObject selector in new[] { r.powerUpSelectPrefab, r.powerUpSelectSmallPrefab })
			Object.DestroyImmediate(selector.GetComponent<SpriteRenderer>());
		r.spongeAnimationPrefab = Effect<BoosterSpongeAnimation>("spongeAnimation");
		r.knifeAnimationPrefab = Piece<AnimationDestroyOnComplete>("knifeAnimation");
		AnimationDestroyOnComplete knife = r.knifeAnimationPrefab.GetComponent<AnimationDestroyOnComplete>();
		// The knife removes its own root when it finishes, in place of whatever object it pointed
		// at before.
		Object.DestroyImmediate(knife.objectToDestroy);
		knife.objectToDestroy = r.knifeAnimationPrefab;
		// Its clip cuts for half a second, then ends in the state the script removes it in.
		Animator knifeClip = r.knifeAnimationPrefab.GetComponent<Animator>();
		knifeClip.clipLength = 0.5f;
		knifeClip.endState = "Base Layer.Destroy";
		r.collectAnimationPrefab = Effect<CollectAnimation>("collectAnimation");
		r.tacoCollectAnimationPrefab = Effect<CollectAnimation>("tacoCollectAnimation");
		r.productSpiralPrefab = Piece<ProductSpiral>("productSpiral");
		// The ready effect is a bare particle root without a script of its own.
		r.productExplosionReadyPrefab = Particle("productExplosionReady");
		r.scoreAnimationPrefab = Piece<ScoreAnimation>("scoreAnimation");
		// The score animation shows its number through a TextMeshPro on the root.
		r.scoreAnimationPrefab.AddComponent<TextMeshPro>();
		r.bonusSuperItemCreator = Piece<BonusSuperItemCreator>("bonusSuperItemCreator", "trail", "impactAnimation");
		// Each sprite set holds seven entries.
		r.pieceSprites = Make.Sprites("piece", 7);
		r.productSprites = Make.Sprites("product", 7);
		r.productGlows = Make.Sprites("productGlow", 7);
		r.bigPieceSprites = Make.Sprites("bigPiece", 7);
		r.bigProductSprites = Make.Sprites("bigProduct", 7);
		r.superPieceSprites = Make.Sprites("superPiece", 7);
		r.superProductSprites = Make.Sprites("superProduct", 7);
		Make.Wire(r);
		return g;
	}

	// The eight slices of a pizza, two to each quarter.
	static void Slices(PizzaSlices s)
	{
		s.slices = new PizzaSlice[8];
		for (int i = 0; i < 8; i++)
		{
			// x runs (i % 4 - 1.5) * 0.25, giving -0.375, -0.125, 0.125 and 0.375. Slices 0 to 3
			// sit at y 0.2 and slices 4 to 7 at y -0.2.
			GameObject g = Make.Obj("slice" + (i + 1), s.transform, (i % 4 - 1.5f) * 0.25f, i < 4 ? 0.2f : -0.2f);
			Make.Draw(g, 0.25f, 0.25f);
			g.AddComponent<PathTween>().enabled = false;
			s.slices[i] = Make.Add<PizzaSlice>(g);
			// The removal order simply equals the slice index.
			s.slices[i].removalOrder = i;
		}
	}

	// A board piece or effect: sprite, animator and idle path tween on the root, a sprite on each child; hidden ones start off.
	static GameObject Piece<T>(string name, params string[] hidden) where T : Component
	{
		GameObject g = Asset(name);
		// The root is drawn 1 unit square, so it already has a renderer when the child loop below
		// runs.
		Make.Draw(g, 1, 1);
		g.AddComponent<Animator>();
		// This check stops a PathTween piece from getting two tweens. GetComponent below then
		// finds the single one either way.
		if (typeof(T) != typeof(PathTween))
			g.AddComponent<PathTween>();
		Make.Add<T>(g);
		g.GetComponent<PathTween>().enabled = false;
		// The child loop includes inactive children and the root. Only objects with neither a
		// renderer nor an Animator get a 0.5 square sprite.
		foreach (Transform t in g.GetComponentsInChildren<Transform>(true))
			if (t.GetComponent<Renderer>() == null && t.GetComponent<Animator>() == null)
				Make.Draw(t.gameObject, 0.5f, 0.5f);
		foreach (string h in hidden)
			Make.Child(g.transform, h).SetActive(false);
		return g;
	}

	// A clip on the child, playing half a second once the child shows; then the piece (or only the child) is removed.
	static void EndsWith(GameObject piece, string child, bool wholePiece = true)
	{
		GameObject g = Make.Child(piece.transform, child);
		Animator clip = g.AddComponent<Animator>();
		// These are the same half-second length and end state the knife uses.
		clip.clipLength = 0.5f;
		clip.endState = "Base Layer.Destroy";
		g.AddComponent<AnimationDestroyOnComplete>().objectToDestroy = wholePiece ? piece : null;
	}

	// A particle effect that removes itself once its particles are gone.
	static GameObject Particle(string name)
	{
		GameObject g = Asset(name);
		ParticleSystem p = g.AddComponent<ParticleSystem>();
		DestroyOnParticlesComplete d = g.AddComponent<DestroyOnParticlesComplete>();
		// The root's own system is the only one watched, and the whole root is the object removed.
		d.particleSystems = new[] { p };
		d.destroyTarget = g;
		return g;
	}

	// A particle effect with its script (its particle list is the root's system).
	static GameObject Effect<T>(string name) where T : Component
	{
		GameObject g = Particle(name);
		// Only a CollectAnimation gets its particle list set. For spongeAnimation the cast gives
		// null, and the script is left as Make.Add made it.
		CollectAnimation c = Make.Add<T>(g) as CollectAnimation;
		if (c != null)
			c.particleSystems = new[] { g.GetComponent<ParticleSystem>() };
		return g;
	}

	// The tutorial: mask layer and its camera, guiding hands, text and the two chefs.
	static GameObject Tutorial()
	{
		GameObject g = Asset("tutorial");
		Tutorial t = g.AddComponent<Tutorial>();
		// The mask layer gets a MeshRenderer of its own to draw through.
		t.maskLayer = Make.Obj("maskLayer", g.transform).AddComponent<MaskLayer>();
		t.maskLayer.gameObject.AddComponent<MeshRenderer>();
		t.tutorialTextMeshPro = Make.Add<TextMeshPro>("tutorialText", g.transform, 0, 2);
		t.tutorialTextLocalizer = t.tutorialTextMeshPro.gameObject.AddComponent<BLocalizeTMPro>();
		Make.Wire(t);
		// The mask camera, tagged Untagged, has size 5.68 and is a child of the mask layer.
		t.maskLayer.maskCamera = Make.Camera("maskCamera", t.maskLayer.transform, "Untagged", 5.68f);
		// Both hands are drawn 0.8 square, with their tweens off, and start hidden.
		foreach (GameObject hand in new[] { t.guidingHand, t.tappingHand })
		{
			Make.Draw(hand, 0.8f, 0.8f);
			hand.AddComponent<PathTween>().enabled = false;
			hand.SetActive(false);
		}
		foreach (TutorialChef chef in new[] { t.tutorialChef, t.tutorialChefWithBubble })
		{
			Make.Draw(chef.gameObject, 2, 3);
			TutorialText text = chef.tutorialBubbleText;
			// Each chef's bubble gets an OK button one unit below the text, routed to the text
			// object.
			Make.Btn(text.okButton, text.gameObject, "OKButtonPressed", 1.2f, 0.5f).transform.localPosition = new Vector3(0, -1, -0.1f);
			chef.gameObject.SetActive(false);
		}
		return g;
	}
}
