using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Delayed and repeating calls behind invoke(action, delay[, repeat]); the owner calls update() every frame.
/// </summary>
public class Invoker {
	class Call {
		public Action action;
		public float time;
		public float repeat;
	}
	List<Call> calls = new List<Call>();

	public void add(Action action, float delay, float repeat = 0) {
		calls.Add(new Call { action = action, time = delay, repeat = repeat });
	}

	public void update() {
		foreach (Call c in calls.ToArray()) {
			c.time -= Time.deltaTime;
			// A small margin keeps float steps such as ten times 0.1 from missing a delay of 1.
			if (c.time > 0.0001f) {
				continue;
			}
			if (c.repeat > 0) {
				c.time += c.repeat;
			} else {
				calls.Remove(c);
			}
			c.action();
		}
	}
}
