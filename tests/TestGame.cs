using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

// One game at a time: the engine and the game keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game in this process as the start command does (Game.Boot, then typed commands), on its own data folder.
public sealed class TestGame : IDisposable
{
	public readonly string DataDir;
	readonly StringBuilder log = new StringBuilder();

	public TestGame(string dataDir = null)
	{
		Host.Reset();
		DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "bk-test-" + Guid.NewGuid().ToString("N"));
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
}
