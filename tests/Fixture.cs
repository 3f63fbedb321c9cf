using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Each test keeps its saved values in a folder of its own.
public class GameTest {
	public GameTest() {
		PlayerPrefs.folder = Path.Combine(Path.GetTempPath(), "game-prefs-" + Guid.NewGuid());
	}
}
