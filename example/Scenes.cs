// The game's five scenes, built in code as their scene files hold them: objects, components, inspector values.
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;

// Helpers for building objects the way a scene or prefab file holds them.
public static class Make
{
	// Component fields a saved scene leaves empty for the code to fill (Wire's blank stand-in is taken out again).
	static readonly Type[] leftEmpty = { typeof(Board), typeof(Piece), typeof(LevelMap), typeof(Camera), typeof(AudioManager), typeof(GameSparksUnity), typeof(BoardInput) };

	// An object under parent (null: a root) at a local position, on its parent's layer.
	public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0)
	{
		GameObject g = new GameObject(name);
		if (parent != null)
		{
			g.transform.SetParent(parent, false);
			g.layer = parent.gameObject.layer;
		}
		g.transform.localPosition = new Vector3(x, y, 0);
		return g;
	}

	// Adds the component and wires it.
	public static T Add<T>(GameObject g) where T : Component
	{
		T c = g.AddComponent<T>();
		Wire(c);
		return c;
	}

	public static T Add<T>(string name, Transform parent, float x = 0, float y = 0) where T : Component
	{
		return Add<T>(Obj(name, parent, x, y));
	}

	// Host.Wire, then what a saved scene holds beyond it: empty arrays, lists and strings rather than null, a text
	// beside each localizer, a sprite in each renderer, and the fields the code fills itself left empty.
	public static void Wire(Component c)
	{
		Host.Wire(c);
		foreach (MonoBehaviour b in c.GetComponentsInChildren<MonoBehaviour>(true))
		{
			for (Type t = b.GetType(); t != typeof(MonoBehaviour) && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly)
						continue;
					Type ft = f.FieldType;
					object v = f.GetValue(b);
					Component k = v as Component;
					if (v == null && ft == typeof(string))
						f.SetValue(b, "");
					else if (v == null && ft.IsArray && ft.GetArrayRank() == 1)
						f.SetValue(b, Array.CreateInstance(ft.GetElementType(), 0));
					else if (v == null && ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
						f.SetValue(b, Activator.CreateInstance(ft));
					else if (k != null && Array.Exists(leftEmpty, e => e.IsInstanceOfType(k)) && k.name == f.Name && k.transform.parent == b.transform)
					{
						UnityEngine.Object.DestroyImmediate(k.gameObject);
						f.SetValue(b, null);
					}
				}
			if (b is BLocalizeTMPro && b.GetComponent<TextMeshPro>() == null)
				b.gameObject.AddComponent<TextMeshPro>();
		}
		foreach (SpriteRenderer r in c.GetComponentsInChildren<SpriteRenderer>(true))
			if (r.sprite == null)
				r.sprite = Host.BlankSprite(r.name, 100, 100);
	}

	// A blank sprite w x h world units, drawn by the object.
	public static SpriteRenderer Draw(GameObject g, float w, float h)
	{
		SpriteRenderer r = g.GetComponent<SpriteRenderer>() ?? g.AddComponent<SpriteRenderer>();
		r.sprite = Host.BlankSprite(g.name, w * 100, h * 100);
		return r;
	}

	// A touch button: a sprite w x h, a collider the same size, and the message it sends its receiver on release.
	public static Button Btn(GameObject g, GameObject receiver, string method, float w, float h)
	{
		Draw(g, w, h);
		BoxCollider2D box = g.GetComponent<BoxCollider2D>() ?? g.AddComponent<BoxCollider2D>();
		box.size = new Vector2(w, h);
		Button b = g.GetComponent<Button>() ?? g.AddComponent<Button>();
		b.receiverGameObject = receiver;
		b.upMethodName = method;
		b.downMethodName = "";
		return b;
	}

	public static Camera Camera(string name, Transform parent, string tag, float size)
	{
		GameObject g = Obj(name, parent);
		g.transform.localPosition = new Vector3(0, 0, -10);
		g.tag = tag;
		Camera cam = g.AddComponent<Camera>();
		cam.orthographicSize = size;
		// The UI camera draws over the main one and sees only the UI layer, the main one everything else.
		bool ui = tag == "UICamera";
		cam.depth = ui ? 1 : 0;
		cam.cullingMask = ui ? 1 << Scenes.UILayer : ~(1 << Scenes.UILayer);
		return cam;
	}

	public static void Layer(GameObject g, int layer)
	{
		g.layer = layer;
		foreach (Transform k in g.transform)
			Layer(k.gameObject, layer);
	}

	// The object of that name under root, or a new one there.
	public static GameObject Child(Transform root, string name)
	{
		foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
			if (t.name == name && t != root)
				return t.gameObject;
		return Obj(name, root);
	}

	public static GameObject[] Objs(Transform parent, string name, int n, float x0, float dx, float y)
	{
		GameObject[] all = new GameObject[n];
		for (int i = 0; i < n; i++)
		{
			all[i] = Obj(name + (i + 1), parent, x0 + dx * i, y);
			Draw(all[i], 0.5f, 0.5f);
		}
		return all;
	}

	public static Sprite[] Sprites(string name, int n)
	{
		Sprite[] all = new Sprite[n];
		for (int i = 0; i < n; i++)
			all[i] = Host.BlankSprite(name + i, 100, 100);
		return all;
	}
}

public static class Scenes
{
	public const int UILayer = 5;
	// Main cameras see 11.36 units of height (a 640x1136 screen at 100 pixels a unit); the UI camera sees pixels.
	const float WorldSize = 5.68f;

	public static void Register()
	{
		Host.RegisterScene(0, "MootScene", Splash);
		Host.RegisterScene(1, "EntryScene", Entry);
		Host.RegisterScene(2, "MapScene", Map);
		Host.RegisterScene(3, "MainScene", Play);
		Host.RegisterScene(4, "IntroLevelScene", Intro);
	}

	// 0: the splash, and the persistent UI root that lives on from here.
	public static void Splash()
	{
		GameObject uiParent = Make.Obj("UIParent");
		uiParent.AddComponent<UIParent>();
		Make.Camera("Main Camera", null, "MainCamera", WorldSize);

		GameObject root = Make.Obj("UIController");
		Camera uiCamera = Make.Camera("UICamera", root.transform, "UICamera", Screen.height / 2f);
		uiCamera.gameObject.AddComponent<PixelPerfectCamera>();
		UIController ui = root.AddComponent<UIController>();
		ui.uiParent = uiParent;
		ui.frontUICamera = uiCamera;
		ui.blackLayer = Black("blackLayer", root.transform, false);
		ui.blockLayer = Black("blockLayer", root.transform, true);
		ui.dashboard = Dashboard(root);
		// The UI's own audio manager (OnLevelWasLoaded starts the music of each scene).
		ui.audioManager = ((GameObject)UnityEngine.Object.Instantiate(Prefabs.audioManager)).GetComponent<AudioManager>();
		ui.audioManager.transform.parent = root.transform;
		// The debug window, shown only in a developer build.
		root.AddComponent<BaklavaDebugger>().guiWindow = root.AddComponent<GUIWindow>();
		root.GetComponent<GUIWindow>().showGUIWindow = Game.Debugger;
		Prefabs.Fill(ui);
		Make.Wire(ui);
		Make.Layer(root, UILayer);
		root.AddComponent<SmartBeat.SmartBeatBehaviour>();

		Make.Add<MootScene>("MootScene", null);
	}

	// A full-screen dimming layer, hidden until the code shows it.
	static BlackLayer Black(string name, Transform parent, bool withRing)
	{
		GameObject g = Make.Obj(name, parent);
		Make.Draw(g, 1, 1).color = new Color(0, 0, 0, 0);
		BlackLayer b = g.AddComponent<BlackLayer>();
		if (withRing)
		{
			b.loaderRing = Make.Obj("loaderRing", g.transform);
			Make.Draw(b.loaderRing, 0.1f, 0.1f);
			b.loaderRing.SetActive(false);
		}
		g.SetActive(false);
		return b;
	}

	// The top bar (660 pixels wide): lives, refill timer, coins, and a + button for each.
	static Dashboard Dashboard(GameObject ui)
	{
		GameObject g = Make.Obj("dashboard", ui.transform);
		Make.Draw(g, 660, 70);
		Dashboard d = Make.Add<Dashboard>(g);
		d.lifeCount.transform.localPosition = new Vector3(-250, 0, 0);
		d.lifeTimer.transform.localPosition = new Vector3(-170, 0, 0);
		d.softCoinCount.transform.localPosition = new Vector3(20, 0, 0);
		d.hardCoinCount.transform.localPosition = new Vector3(200, 0, 0);
		Plus(d.livesPlus, -95, ui, "ShowLifePurchasePopup");
		Plus(d.softCoinPlus, 115, ui, "ShowSoftCoinPopup");
		Plus(d.hardCoinPlus, 290, ui, "ShowHardCoinPopup");
		g.SetActive(false);
		return d;
	}

	static void Plus(SpriteRenderer r, float x, GameObject ui, string method)
	{
		r.transform.localPosition = new Vector3(x, 0, 0);
		Make.Btn(r.gameObject, ui, method, 50, 50);
	}

	// 1: the entry screen (pixel units: its scripts place things by Screen size).
	public static void Entry()
	{
		Make.Camera("Main Camera", null, "MainCamera", Screen.height / 2f).gameObject.AddComponent<PixelPerfectCamera>();
		GameObject g = Make.Obj("SplashScreen");
		g.AddComponent<SpriteRenderer>();
		SplashScreen s = g.AddComponent<SplashScreen>();
		s.logoObject = Make.Obj("logoObject");
		s.logoObject.AddComponent<SpriteRenderer>();
		s.playButton = Make.Obj("playButton", null, 0, -150);
		Make.Btn(s.playButton, g, "PlayButtonPressed", 300, 100);
		s.facebookLoginButton = Make.Obj("facebookLoginButton", null, 0, -300);
		Make.Btn(s.facebookLoginButton, g, "FBLoginButtonPressed", 300, 100);
		s.facebookButtonLabel = Make.Add<TextMeshPro>("facebookButtonLabel", s.facebookLoginButton.transform);
		s.settingsButton = Make.Obj("settingsButton");
		Make.Btn(s.settingsButton, g, "SettingsButtonPressed", 100, 100);
		Make.Wire(s);
	}

	// 2: the level map: 185 level nodes up a road over the map pieces, the truck, road blocks and the corner buttons.
	public static void Map()
	{
		Make.Camera("Main Camera", null, "MainCamera", WorldSize);
		GameObject g = Make.Obj("LevelMap");
		LevelMap levelMap = g.AddComponent<LevelMap>();
		Map map = g.AddComponent<Map>();
		g.AddComponent<TouchInputValve>();
		map.mainContainer = Make.Obj("mainContainer", g.transform).transform;
		map.pieceContainer = Make.Obj("pieceContainer", map.mainContainer).transform;
		GameObject points = Make.Obj("pointContainer", map.mainContainer);
		points.tag = "LevelButtonsParent";
		points.AddComponent<TouchInputValve>();
		map.pointContainer = points.transform;
		map.roadBlocks = Make.Obj("roadBlocks", map.mainContainer).transform;
		map.piecePrefab = Prefabs.mapPiece;
		map.mapPieceItems = new List<MapPieceItem>();
		for (int i = 0; i < 19; i++)
			map.mapPieceItems.Add(new MapPieceItem { prefab = Prefabs.mapPieceBackground, spriteNames = "map_" + (i + 1) });

		levelMap.levelNodes = new LevelNode[LevelMap.numNodes];
		for (int i = 0; i < levelMap.levelNodes.Length; i++)
			levelMap.levelNodes[i] = Node("levelNode" + (i + 1), points.transform, NodeX(i), 1 + i, null, "LevelSelected");
		levelMap.introNode = Node("introNode", points.transform, 0, 0, g, "LevelZero");

		GameObject truck = Make.Obj("truck", points.transform);
		truck.AddComponent<Animator>();
		Truck t = truck.AddComponent<Truck>();
		t.levelMap = levelMap;
		levelMap.truck = t;
		Make.Wire(t);
		t.arrow.transform.localPosition = new Vector3(0, 0.6f, 0);
		map.truck = truck.transform;

		levelMap.roadBlocks = new MapRoadBlock[UserData.roadBlockLevels.Length];
		for (int i = 0; i < levelMap.roadBlocks.Length; i++)
		{
			int after = UserData.roadBlockLevels[i];
			GameObject b = Make.Obj("roadBlock" + (i + 1), map.roadBlocks, (NodeX(after - 1) + NodeX(after)) / 2, after + 0.5f);
			levelMap.roadBlocks[i] = b.AddComponent<MapRoadBlock>();
			Make.Btn(b, g, "RoadBlockButtonPressed", 1, 0.5f);
		}
		// Beside the second last node: at full scroll it shows just under the top bar.
		levelMap.finalRoadBlock = Make.Obj("finalRoadBlock", map.roadBlocks, 0, LevelMap.numNodes - 1);
		Make.Btn(levelMap.finalRoadBlock, g, "FinalRoadBlockButtonPressed", 1, 0.5f);
		Make.Wire(levelMap);
		Make.Wire(map);

		GameObject ui = UIController.shared.gameObject;
		GameObject bar = Make.Obj("MapSceneButtons");
		MapSceneButtons buttons = bar.AddComponent<MapSceneButtons>();
		bar.AddComponent<TouchInputValve>();
		buttons.levelMap = levelMap;
		buttons.avatarPrefab = Prefabs.avatar;
		buttons.homeButton = MapButton(bar, "homeButton", ui, "SwitchToEntryScene");
		buttons.messageButton = MapButton(bar, "messageButton", null, "MessagesButtonPressed");
		buttons.messageButton.AddComponent<MessagesButton>();
		buttons.shareButton = MapButton(bar, "shareButton", null, "ShareButtonPressed");
		buttons.shareButton.AddComponent<ShareButton>();
		buttons.facebookButton = MapButton(bar, "facebookButton", AuthenticationManager.shared.gameObject, "UserPressedFacebookLogInButton");
		buttons.bonusButton = MapButton(bar, "bonusButton", null, "ButtonPressed");
		buttons.bonusButton.AddComponent<CollectDailyBonus>();
		buttons.starterPackButton = MapButton(bar, "starterPackButton", bar, "StarterPackButtonPressed");
		buttons.cornerButton = MapButton(bar, "cornerButton", bar, "CornerPromotionButtonPressed");
		buttons.playerAvatar = Make.Obj("playerAvatar", bar.transform);
		Make.Draw(buttons.playerAvatar, 0.8f, 0.8f);
		// Its name label in world units, under the picture.
		TextMeshPro label = Make.Add<Avatar>(buttons.playerAvatar).displayNameLabel;
		label.fontSize = 0.3f;
		label.transform.localPosition = new Vector3(0, -0.55f, 0);
		Make.Wire(buttons);
	}

	// The road winds left and right as it climbs.
	static float NodeX(int i)
	{
		return new[] { -1.5f, -0.5f, 0.5f, 1.5f, 0.5f, -0.5f }[i % 6];
	}

	static LevelNode Node(string name, Transform parent, float x, float y, GameObject receiver, string method)
	{
		GameObject g = Make.Obj(name, parent, x, y);
		LevelNode node = g.AddComponent<LevelNode>();
		node.button = Make.Btn(g, receiver ?? g, method, 0.8f, 0.8f);
		node.starSprites = Make.Sprites("stars", 3);
		Make.Wire(node);
		g.GetComponent<SpriteRenderer>().enabled = false;
		node.starRenderer.transform.localPosition = new Vector3(0, -0.45f, -0.2f);
		node.starRenderer.gameObject.SetActive(false);
		return node;
	}

	// A corner button of the map (world units); a null receiver is the button itself.
	static GameObject MapButton(GameObject bar, string name, GameObject receiver, string method)
	{
		GameObject g = Make.Obj(name, bar.transform);
		Make.Btn(g, receiver ?? g, method, 0.8f, 0.8f);
		return g;
	}

	// 3: the game: controller, board, top panels, power-up panel and the animations it shows.
	public static void Play()
	{
		Make.Camera("Main Camera", null, "MainCamera", WorldSize);
		GameObject g = Make.Obj("GameController");
		GameController gc = g.AddComponent<GameController>();
		gc.GameResourcesIPhonePrefab = gc.GameResourcesIPadPrefab = gc.GameResourcesIPadRetinaPrefab = Prefabs.gameResources;

		GameObject boardObject = Make.Obj("board", null, 0, -0.6f);
		Board board = boardObject.AddComponent<Board>();
		BoardInput input = boardObject.AddComponent<BoardInput>();
		boardObject.AddComponent<AI>();
		BoardSkeleton skeleton = boardObject.AddComponent<BoardSkeleton>();
		skeleton.board = board;
		Make.Wire(board);
		Make.Wire(input);
		// The chain's product counter: shown while a chain is drawn, bounced by its animator.
		input.productCounter.gameObject.AddComponent<Animator>();
		input.productCounter.gameObject.SetActive(false);
		Make.Wire(skeleton);
		gc.board = board;

		gc.ordersBackground = Panel<GameTopPanel>("ordersBackground");
		gc.tugBackground = Panel<TugTopPanel>("tugBackground");
		gc.powerUpPanel = PowerUpPanel(input);

		gc.mixer = Make.Obj("mixer");
		gc.mixer.AddComponent<Animator>();
		Make.Draw(gc.mixer, 2, 2);
		gc.mixer.SetActive(false);
		gc.shufflingLabel = Make.Obj("shufflingLabel");
		gc.shufflingLabel.AddComponent<TextMeshPro>().text = "Shuffling...";
		gc.shufflingLabel.SetActive(false);
		gc.levelCompleteAnimation = Make.Obj("levelCompleteAnimation");
		Make.Add<LevelCompleteAnimation>(gc.levelCompleteAnimation);
		Make.Draw(gc.levelCompleteAnimation, 4, 2);
		gc.levelCompleteAnimation.SetActive(false);
		gc.levelCompleteBadgeAnimation = Make.Obj("levelCompleteBadgeAnimation");
		gc.levelCompleteBadgeSpriteRenderer = Make.Draw(gc.levelCompleteBadgeAnimation, 2, 1);
		gc.levelCompleteBadgeAnimation.SetActive(false);
		Make.Btn(Make.Obj("pauseButton", null, 2.7f, 5.2f), g, "PauseButtonPressed", 0.8f, 0.8f);
		Make.Wire(gc);
	}

	// A top panel, inactive until GameController.Start picks it: moves, star bar, order slots and the caravan.
	static GameObject Panel<T>(string name) where T : TopPanel
	{
		GameObject g = Make.Obj(name, null, 0, 4.6f);
		g.SetActive(false);
		T p = g.AddComponent<T>();
		p.moveCounter = Make.Obj("moveCounter", g.transform, -2.4f, 0);
		Make.Draw(p.moveCounter, 1.2f, 1.2f);
		p.moveCounterScript = Make.Add<MoveCounter>(p.moveCounter);
		// The last-five-moves warning shows only while it plays.
		foreach (GameObject w in new[] { p.moveCounterScript.lastMovesGlow, p.moveCounterScript.lastMovesBg })
		{
			Make.Draw(w, 1.2f, 1.2f);
			w.SetActive(false);
		}
		p.movesLeft = Make.Add<TextMeshPro>("movesLeft", p.moveCounter.transform);
		p.starBar = Make.Add<StarBar>("starBar", g.transform, 0, -0.8f);
		p.starBar.starPercentages = new float[] { 0.33f, 0.66f, 0.9f };
		p.starBar.masks = new Transform[3];
		p.starBar.stars = new Animator[3];
		for (int i = 0; i < 3; i++)
		{
			p.starBar.masks[i] = Make.Obj("mask" + (i + 1), p.starBar.transform, -1 + i, 0).transform;
			// A segment of the bar, shown once the score reaches it.
			Make.Draw(p.starBar.masks[i].gameObject, 0.3f, 0.2f);
			p.starBar.masks[i].gameObject.SetActive(false);
			p.starBar.stars[i] = Make.Add<Animator>("star" + (i + 1), p.starBar.transform, -0.5f + i, 0.3f);
		}
		p.orderPlaceholders = new GameObject[3];
		p.nextPlaceholders = new GameObject[3];
		for (int i = 0; i < 3; i++)
		{
			p.orderPlaceholders[i] = Make.Obj("order" + (i + 1), g.transform, -0.9f + 1.1f * i, 0);
			p.nextPlaceholders[i] = Make.Obj("next" + (i + 1), g.transform, 1.9f, 0.6f - 0.5f * i);
		}
		Make.Btn(p.orderPlaceholders[0], p.orderPlaceholders[0], "ButtonPressed", 1, 1);
		p.orderPlaceholders[0].AddComponent<Animator>();
		CustomerOrder order = Make.Add<CustomerOrder>(p.orderPlaceholders[0]);
		order.textBox.AddComponent<TextMeshPro>();
		// The tick shows with its animation when the order is done.
		order.yesIcon.transform.SetParent(order.yesAnimation.transform, false);
		order.yesAnimation.SetActive(false);
		Make.Draw(order.orderSpriteObject, 0.8f, 0.8f);
		Make.Draw(p.nextPlaceholders[0], 0.5f, 0.5f);
		UpcomingOrder next = Make.Add<UpcomingOrder>(p.nextPlaceholders[0]);
		next.orderImages = Make.Sprites("orderImages", 7);
		Make.Draw(next.childObject, 0.3f, 0.3f);
		p.nextPlaceholders[0].AddComponent<AlphaTween>().enabled = false;
		Make.Draw(g, 6.4f, 2);
		Make.Wire(p);
		Make.Draw(p.upcomingOrdersBoard, 1.2f, 1.6f);
		TugTopPanel tug = p as TugTopPanel;
		if (tug != null)
		{
			// Only the orders panel shows orders.
			p.orderPlaceholders[0].SetActive(false);
			p.nextPlaceholders[0].SetActive(false);
			MeshFilter bar = tug.bar.AddComponent<MeshFilter>();
			bar.mesh.vertices = new[] { new Vector3(-2, -0.2f, 0), new Vector3(-2, 0.2f, 0), new Vector3(2, 0.2f, 0), new Vector3(2, -0.2f, 0) };
			bar.mesh.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
			tug.bar.AddComponent<MeshRenderer>();
			tug.bar.AddComponent<ProgressBar>();
			tug.bar.transform.localPosition = new Vector3(0, -0.5f, 0);
			Make.Draw(tug.badPlaceholder, 0.8f, 0.8f).transform.localPosition = new Vector3(1.5f, 0, 0);
			Make.Draw(tug.goodPlaceholder, 0.8f, 0.8f).transform.localPosition = new Vector3(-1.5f, 0, 0);
			foreach (BossCharacter boss in new BossCharacter[] { tug.police, tug.queen, tug.kid, tug.sleepless })
			{
				Make.Draw(boss.gameObject, 1.5f, 1.5f);
				boss.gameObject.SetActive(false);
			}
		}
		return g;
	}

	// The five power-up buttons (Glove, Sponge, Spatula, Knife, Mixer) and the confirm panel.
	static PowerUpPanel PowerUpPanel(BoardInput input)
	{
		GameObject g = Make.Obj("powerUpPanel", null, 0, -4.9f);
		PowerUpPanel panel = g.AddComponent<PowerUpPanel>();
		panel.boardInput = input;
		string[] handlers = { "FirstButtonPressed", "SecondButtonPressed", "ThirdButtonPressed", "FourthButtonPressed", "FifthButtonPressed" };
		panel.powerUpImages = new PowerUpButton[5];
		for (int i = 0; i < 5; i++)
		{
			GameObject b = Make.Obj("powerUp" + (i + 1), g.transform, -2.4f + 1.2f * i, 0);
			Make.Btn(b, g, handlers[i], 1, 1);
			panel.powerUpImages[i] = Prefabs.PowerUp(Make.Add<PowerUpButton>(b));
		}
		panel.confirmPanel = Make.Obj("confirmPanel", null, 0, -4.9f);
		Make.Draw(panel.confirmPanel, 4, 1.5f);
		PowerUpConfirm confirm = Make.Add<PowerUpConfirm>(panel.confirmPanel);
		Make.Btn(confirm.okButton, panel.confirmPanel, "UserConfirmed", 1, 0.6f).transform.localPosition = new Vector3(1.2f, 0, 0);
		Make.Btn(Make.Obj("cancelButton", panel.confirmPanel.transform, -1.2f, 0), panel.confirmPanel, "UserCancelled", 1, 0.6f);
		// The spatula's two slots, each a piece or a question mark, show and hide together.
		Component[] slots = { confirm.subItem1, Make.Draw(confirm.questionMark1, 0.4f, 0.4f), confirm.subItem2, Make.Draw(confirm.questionMark2, 0.4f, 0.4f) };
		for (int i = 0; i < 4; i++)
		{
			slots[i].transform.SetParent(confirm.twoItems.transform, false);
			slots[i].transform.localPosition = new Vector3(i < 2 ? -0.3f : 0.3f, 0.45f, 0);
		}
		panel.confirmPanel.SetActive(false);
		Make.Wire(panel);
		return panel;
	}

	// 4: the intro story; a tap anywhere goes on to the first level.
	public static void Intro()
	{
		Make.Camera("Main Camera", null, "MainCamera", WorldSize);
		GameObject g = Make.Obj("IntroLevelScene");
		g.AddComponent<IntroLevelScene>();
		Make.Btn(g, g, "IntroTapped", 6.4f, 11.36f);
	}
}
