using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Baklava;
using TMPro;
using UnityEngine;
using Xunit;

// One game at a time: the engine and the game keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game in this process as the start command does (Game.Boot, then typed commands), on its own data folder;
// and sets up data folders as a tester does between runs.
public sealed class TestGame : IDisposable
{
	public readonly string DataDir;
	readonly StringBuilder log = new StringBuilder();

	public TestGame(string dataDir = null)
	{
		Host.Reset();
		DataDir = dataDir ?? NewDir();
		Host.Logger = line => log.AppendLine(line);
		Game.Boot(DataDir);
	}

	public string Log { get { return log.ToString(); } }

	// Runs the commands as typed at the start command.
	public TestGame Do(params string[] commands)
	{
		foreach (string c in commands)
			Game.Execute(c);
		return this;
	}

	public void Dispose()
	{
		Host.Reset();
		Host.Logger = null;
	}

	public static string NewDir()
	{
		return Path.Combine(Path.GetTempPath(), "bk-test-" + Guid.NewGuid().ToString("N"));
	}

	public static readonly string[] ToMap = { "wait 6", "tap playButton", "wait 4" };

	public static long Now
	{
		get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
	}

	// A player who ran the game once and agreed to the terms; then keys of its server record set (key=JSON value).
	// The same boards on every run after it.
	public static string Player(params string[] keyValues)
	{
		string dir = NewDir();
		using (TestGame g = new TestGame(dir))
			g.Do("wait 6", "tap AgreeButton", "wait 1");
		Server(dir, keyValues);
		Host.Seed(7);
		return dir;
	}

	// Sets keys of each player's record in the server stand-in's file (key=JSON value); a key starting with / goes to the
	// top of the file, such as /offline.
	public static void Server(string dir, params string[] keyValues)
	{
		string file = Path.Combine(dir, "gamesparks.json");
		JsonObject state = JsonNode.Parse(File.ReadAllText(file)).AsObject();
		foreach (var p in state["players"].AsObject())
			foreach (string kv in keyValues)
			{
				string[] k = kv.Split(new[] { '=' }, 2);
				(k[0][0] == '/' ? state : p.Value["record"])[k[0].TrimStart('/')] = JsonNode.Parse(k[1]);
			}
		File.WriteAllText(file, state.ToJsonString());
	}

	// A data folder made by hand on device "dev1", terms agreed: the server's players (see P) and Facebook's file.
	public static string Dir(string players, string facebook = null)
	{
		string dir = NewDir();
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "device_id"), "dev1");
		File.WriteAllText(Path.Combine(dir, "PlayerPrefs.txt"), "i\tjpdacct\t1\n");
		File.WriteAllText(Path.Combine(dir, "gamesparks.json"), "{\"players\":{" + players + "}}");
		if (facebook != null)
			File.WriteAllText(Path.Combine(dir, "facebook.json"), facebook);
		return dir;
	}

	// A server player: its record (with the power-up counts every progress answer needs), friends and leaderboards.
	public static string P(string id, string record, string friends = "", string boards = "")
	{
		return "\"" + id + "\":{\"displayName\":\"" + id + "\",\"record\":{\"userId\":\"" + id + "\",\"hardCoin\":0,\"softCoin\":0,\"PUGlove\":3,\"PUSponge\":3,"
			+ "\"PUSpatula\":3,\"PUKnife\":3,\"PUMixer\":3,\"RoadBlockPass\":0,\"highestCompletedLevel\":0" + record + "},\"friends\":[" + friends + "],\"leaderboards\":{" + boards + "}}";
	}

	public static string ProfilePath(string dir)
	{
		return Directory.GetFiles(dir, "user_*.xml")[0];
	}

	// Sets nodes of the saved profile (name, value, ...); a missing one is inserted before numRoadBlocksUnlocked.
	public static void Profile(string dir, params object[] nodes)
	{
		string xml = File.ReadAllText(ProfilePath(dir));
		for (int i = 0; i < nodes.Length; i += 2)
		{
			string set = "<" + nodes[i] + ">" + nodes[i + 1] + "</" + nodes[i] + ">";
			xml = xml.Contains("<" + nodes[i] + ">") ? Regex.Replace(xml, "<" + nodes[i] + ">.*?</" + nodes[i] + ">", set) : xml.Replace("<numRoadBlocksUnlocked>", set + "<numRoadBlocksUnlocked>");
		}
		File.WriteAllText(ProfilePath(dir), xml);
	}

	public static string Read(string dir, string file)
	{
		return File.ReadAllText(Path.Combine(dir, file));
	}

	public static string Text(string name)
	{
		return Game.Find(name).GetComponent<TextMeshPro>().text;
	}

	public static bool Shown(string name)
	{
		return Game.Find(name) != null;
	}
}

// Playing inside a level as a player does: chains drawn with typed touches at the squares' screen points.
static class Play
{
	public static readonly string[] ToLevelTwo = { "wait 6", "tap playButton", "wait 4", "tap levelNode2", "wait 2", "tap playButton", "wait 4" };

	// The level at that index, started through the game's own entry point (the map's way there is not what is tested).
	public static TestGame Level(int index)
	{
		TestGame g = new TestGame(TestGame.Player()).Do("wait 6");
		UIController.shared.BeginLevel(LevelData.LevelDataForLevelIndex(index));
		g.Do("wait 4");
		// A power-up unlocked at this level is collected first.
		return Game.Find("collectButton") == null ? g : g.Do("tap collectButton", "wait 2");
	}

	public static Board Board
	{
		get { return GameController.shared.board; }
	}

	public static Piece At(int row, int column)
	{
		return Board.PieceAtIndex(new SquareIndex(row, column));
	}

	// The square's screen point, as typed after touch or move.
	public static string Point(int row, int column)
	{
		Vector3 s = Camera.main.WorldToScreenPoint(Board.GlobalPositionForCell(row, column));
		return (int)s.x + " " + (int)s.y;
	}

	// Draws a chain through the squares (row, column, row, column...) with one finger, then lets the board settle.
	public static void Draw(TestGame g, params int[] squares)
	{
		for (int i = 0; i < squares.Length; i += 2)
			g.Do((i == 0 ? "touch " : "move ") + Point(squares[i], squares[i + 1]));
		g.Do("up", "wait 4");
	}

	public static void Draw(TestGame g, params SquareIndex[] chain)
	{
		List<int> squares = new List<int>();
		foreach (SquareIndex s in chain)
			squares.AddRange(new[] { s.row, s.column });
		Draw(g, squares.ToArray());
	}

	// The longest chain (up to `most` pieces) starting on a piece `first` accepts, each touching the last; empty when none.
	public static SquareIndex[] Chain(Func<Piece, bool> first, int most = 6)
	{
		List<SquareIndex> best = new List<SquareIndex>();
		for (int r = 0; r < Board.numRows; r++)
			for (int c = 0; c < Board.numCols; c++)
				if (At(r, c) != null && At(r, c).isCollectable && At(r, c).pieceType == PieceType.ItemPiece && first(At(r, c)))
					Grow(new List<SquareIndex> { new SquareIndex(r, c) }, most, ref best);
		return best.ToArray();
	}

	// That chain when it has three pieces or more, else any chain of three.
	public static SquareIndex[] ChainOrAny(Func<Piece, bool> first, int most = 3)
	{
		SquareIndex[] chain = Chain(first, most);
		return chain.Length > 2 ? chain : Chain(p => true, 3);
	}

	static void Grow(List<SquareIndex> path, int most, ref List<SquareIndex> best)
	{
		if (path.Count > best.Count)
			best = new List<SquareIndex>(path);
		SquareIndex a = path[path.Count - 1];
		for (int r = a.row - 1; r <= a.row + 1 && path.Count < most; r++)
			for (int c = a.column - 1; c <= a.column + 1; c++)
				if (Board.AreIndicesInRange(r, c) && !path.Contains(new SquareIndex(r, c)) && At(path[0].row, path[0].column).Chainable(At(r, c)))
				{
					path.Add(new SquareIndex(r, c));
					Grow(path, most, ref best);
					path.RemoveAt(path.Count - 1);
				}
	}

	// Item types the level's orders still ask for.
	public static bool Wanted(Piece p)
	{
		foreach (CustomerOrder o in GameController.shared.currentPanel.GetOrders())
			if (o != null && o.itemType == p.itemType && o.GetNumberOfItems() > 0)
				return true;
		return false;
	}

	// Plays chains `first` accepts (else any) of up to `most` pieces until the popup that ends the moves or the level shows.
	public static void Until(TestGame g, string popupButton, Func<Piece, bool> first, int most = 6)
	{
		for (int i = 0; i < 40 && Game.Find(popupButton) == null; i++)
			Draw(g, ChainOrAny(first, most));
		g.Do("wait 10");
	}

	public static int MovesLeft
	{
		get { return int.Parse(TestGame.Text("movesLeft")); }
	}
}
