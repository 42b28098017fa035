using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The start: builds the stage and runs frames until the four scenes have played and the forest
/// is back, printing what a player would see change.
/// </summary>
public static class Program
{
	public static void Main()
	{
		Scene scene = Stage.Build();
		GameObject landed = null;
		int landings = 0;
		int props = 0;
		bool hit = false;
		Stage.RunUntil(() =>
		{
			GameObject newest = Stage.Landed();
			if (newest != landed)
			{
				landed = newest;
				landings++;
				Print(scene, landed.name + " lands at y " + landed.transform.position.y);
			}
			if (scene.CurrentProps != props)
			{
				props = scene.CurrentProps;
				Print(scene, "props: " + props);
			}
			Prop[] standing = Object.FindObjectsOfType<Prop>();
			if (!hit && standing.Length == 3 && Array.TrueForAll(standing, p => p.Popped))
			{
				// What the physics would do: a player runs into one prop, and another's top hits the floor.
				hit = true;
				Print(scene, "Player1 hits the prop at x " + standing[0].transform.position.x.ToString("F1"));
				Stage.Hit(standing[0], "Player1");
				Print(scene, "the top of the prop at x " + standing[1].transform.position.x.ToString("F1") + " hits the floor");
				Stage.Hit(Stage.TopOf(standing[1]), "Stage Floor");
			}
			return landings == 5;
		}, 200);
	}

	private static void Print(Scene scene, string change)
	{
		Console.WriteLine("{0,6:F2} s  {1,-46} music {2:F2} / {3:F2}", Engine.time, change, scene.source1.volume, scene.source2.volume);
	}
}
