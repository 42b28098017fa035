using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The host's part, as the editor's scene would hold it: the main camera with Scene and its two
/// music sources, and a backdrop prefab and four prop prefabs for each set. No art.
/// </summary>
public static class Stage
{
	public static float frameTime = 1f / 60;
	private static string[] sets = { "forest", "cliff", "volcano", "space" };

	public static Scene Build()
	{
		Engine.Reset();
		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>();
		Scene scene = camera.AddComponent<Scene>();
		scene.source1 = camera.AddComponent<AudioSource>();
		scene.source1.volume = 0;
		scene.source2 = camera.AddComponent<AudioSource>();
		foreach (string set in sets)
		{
			GameObject backdrop = new GameObject(set + "BG");
			backdrop.AddComponent<ClothRenderer>().enabled = false;
			backdrop.AddComponent<BackdropMover>().enabled = false;
			Engine.MakePrefab(backdrop);
			typeof(Scene).GetField(set + "BG").SetValue(scene, backdrop);
			for (int i = 0; i < 4; i++)
			{
				GameObject prop = new GameObject(set + "Prop" + i);
				prop.AddComponent<MeshFilter>();
				prop.AddComponent<Renderer>();
				prop.AddComponent<Rigidbody>();
				prop.AddComponent<Prop>();
				GameObject top = new GameObject("Top");
				top.AddComponent<PropTop>();
				top.transform.parent = prop.transform;
				Engine.MakePrefab(prop);
				typeof(Scene).GetField(set + "Prop" + i).SetValue(scene, prop);
			}
		}
		return scene;
	}

	/// <summary>Runs frames until done is true or the game time runs out; tells whether done came.</summary>
	public static bool RunUntil(Func<bool> done, float seconds)
	{
		for (int frame = 0; frame < Math.Round(seconds / frameTime); frame++)
		{
			if (done())
			{
				return true;
			}
			Engine.Frame(frameTime);
		}
		return done();
	}

	/// <summary>The newest backdrop that has landed: the last one whose BackdropMover is on.</summary>
	public static GameObject Landed()
	{
		GameObject landed = null;
		foreach (BackdropMover mover in Object.FindObjectsOfType<BackdropMover>())
		{
			if (mover.enabled)
			{
				landed = mover.gameObject;
			}
		}
		return landed;
	}

	/// <summary>The PropTop on the prop's child.</summary>
	public static PropTop TopOf(Prop prop)
	{
		return Array.Find(Object.FindObjectsOfType<PropTop>(), t => t.transform.parent == prop.transform);
	}

	/// <summary>Hands the target a collision from an object on the layer, and its push, where the physics would.</summary>
	public static void Hit(Component target, string layer)
	{
		GameObject other = new GameObject(layer);
		other.layer = LayerMask.NameToLayer(layer);
		target.rigidbody?.AddForce(Vector3.forward);
		target.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = other });
	}
}
