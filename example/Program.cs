using System;
using UnityEngine;

// Starts the game as the host program would: lays out the scene, runs a second of frames, prints what it shows.
public static class Program {
	public static void Main() {
		var scene = Scene.build();
		Engine.RunFrames(60, 1f / 60);
		foreach (var line in scene.log) {
			Console.WriteLine("log: " + line);
		}
		Console.WriteLine("screen: " + scene.screen());
		Console.WriteLine("user: " + scene.ui.getUI<MenuUI>().userNameLabel.text);
	}
}
