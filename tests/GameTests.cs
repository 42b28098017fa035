using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

// The engine's state is static, as Unity's is: one test at a time, each on a fresh stage.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
	private Scene scene = Stage.Build();

	private Prop[] Props()
	{
		return Object.FindObjectsOfType<Prop>();
	}

	/// <summary>
	/// Fails the test unless exactly three live props have all popped within 10 s of game time.
	/// </summary>
	private void RunUntilPropsStand()
	{
		Assert.True(Stage.RunUntil(() => Props().Length == 3 && Array.TrueForAll(Props(), p => p.Popped), 10));
	}

	[Fact]
	public void SceneCycleLowersBackdropsSpawnsPropsAndKnocksThemDown()
	{
		// FindObjectsOfType searches only live objects, and prefabs are taken off that list, so
		// this counts clones of backdrops alone.
		Assert.True(Stage.RunUntil(() => Object.FindObjectsOfType<ClothRenderer>().Length == 1, 1));
		GameObject lowering = Object.FindObjectsOfType<ClothRenderer>()[0].gameObject;
		Assert.True(lowering.GetComponent<ClothRenderer>().enabled);
		Stage.RunUntil(() => false, 1);
		// 61 frames of 1/60 s at 4 units a second take the backdrop down from y 32 to 32 − 4.067 ≈
		// 27.933.
		Assert.Equal(32 - 4 * 61 / 60f, lowering.transform.position.y, 0.001);
		Assert.Equal(8, lowering.transform.position.z);
		Assert.True(Stage.RunUntil(() => Stage.Landed() != null, 5));
		Assert.Same(lowering, Stage.Landed());
		Assert.Equal(10, lowering.transform.position.y);

		Assert.True(Stage.RunUntil(() => scene.CurrentProps == 3, 4));
		// Marks the moment the third prop appears; the knock-down timing below is measured from
		// it.
		double lastSpawn = Engine.time;
		List<float> xs = new List<float>();
		foreach (Prop prop in Props())
		{
			Assert.StartsWith("forestProp", prop.gameObject.name);
			Assert.InRange(prop.transform.position.z, -.5f, 2);
			xs.Add(prop.transform.position.x);
		}
		xs.Sort();
		Assert.InRange(xs[0], -16, -10);
		Assert.InRange(xs[1] - xs[0], 8, 14);
		Assert.InRange(xs[2] - xs[1], 8, 14);

		// Knocked down 20 s after the last spawn, then about 2 s of fading.
		Assert.True(Stage.RunUntil(() => scene.CurrentProps == 0, 30));
		// 20 s of standing plus roughly 2 s of fading puts the gap between 21.9 and 22.2 s.
		Assert.InRange(Engine.time - lastSpawn, 21.9, 22.2);
		foreach (string set in new[] { "cliff", "volcano", "space", "forest" })
		{
			Assert.True(Stage.RunUntil(() => Stage.Landed().name == set + "BG(Clone)", 35));
		}
		// Disabled movers are found too, so this asserts that only one backdrop object is left
		// live.
		Assert.Single(Object.FindObjectsOfType<BackdropMover>());
	}

	[Fact]
	public void MusicFadesToSource1InTheForestAndToSource2InSpace()
	{
		Stage.RunUntil(() => false, 1);
		// Build starts source1 at 0 and source2 at 1, so a second of fading has moved them to
		// about .6 and .4.
		Assert.Equal(.6, scene.source1.volume, 0.01);
		Assert.Equal(.4, scene.source2.volume, 0.01);
		foreach (string set in new[] { "cliff", "volcano" })
		{
			Assert.True(Stage.RunUntil(() => Stage.Landed()?.name == set + "BG(Clone)", 40));
			// Volumes set by hand in the cliff and volcano sets hold for a second, so no fade runs
			// there.
			scene.source1.volume = .3f;
			scene.source2.volume = .7f;
			Stage.RunUntil(() => false, 1);
			Assert.Equal(.3f, scene.source1.volume);
			Assert.Equal(.7f, scene.source2.volume);
		}
		Assert.True(Stage.RunUntil(() => Stage.Landed()?.name == "spaceBG(Clone)", 40));
		Assert.Equal(0, scene.source1.volume);
		Assert.Equal(1, scene.source2.volume);
	}

	[Fact]
	public void PropBuildsItsMeshRisesAndTurnsUpright()
	{
		Assert.True(Stage.RunUntil(() => scene.CurrentProps == 1, 8));
		Prop prop = Props()[0];
		Assert.Equal(.3f, prop.transform.position.y);
		// One frame lifts the prop from y .3 to .8 and tilts it 5 degrees, with gravity still off
		// until it pops.
		Stage.RunUntil(() => false, Stage.frameTime);
		Mesh mesh = prop.GetComponent<MeshFilter>().mesh;
		Assert.Equal(4, mesh.vertices.Length);
		Assert.Equal(new[] { 0, 1, 3, 3, 2, 0 }, mesh.triangles);
		Assert.All(mesh.normals, n => Assert.Equal(Vector3.back, n));
		Assert.Equal(mesh.vertices[3].z, mesh.uv[3].y);
		Assert.Equal(.8f, prop.transform.position.y);
		Assert.Equal(5, prop.transform.localEulerAngles.x, 0.01);
		Assert.False(prop.rigidbody.useGravity);
		Assert.False(prop.Popped);
		Assert.True(Stage.RunUntil(() => prop.Popped, 1));
		Assert.Equal(90, prop.transform.localEulerAngles.x, 0.01);
		Assert.True(prop.rigidbody.useGravity);
	}

	[Fact]
	public void KnockedDownPropsFadeAndGoAndTheNextBackdropComes()
	{
		RunUntilPropsStand();
		Material material = Props()[0].renderer.material;
		// At 20.5 s the three props remain, but their alpha is partway through the fade.
		Stage.RunUntil(() => false, 20.5f);
		Assert.Equal(3, scene.CurrentProps);
		Assert.InRange(material.color.a, .25, .95);
		Assert.True(Stage.RunUntil(() => scene.CurrentProps == 0, 2));
		Assert.Empty(Props());
		Assert.True(Stage.RunUntil(() => Object.FindObjectsOfType<ClothRenderer>().Length == 2, 1));
	}

	[Fact]
	public void PlayerHitStartsTheFallAndOtherLayersDoNothing()
	{
		RunUntilPropsStand();
		Prop hit = Props()[0];
		Prop other = Props()[1];
		// A hit from the Default layer must leave the other prop untouched, with alpha still 1.
		Stage.Hit(other, "Default");
		Stage.Hit(hit, "Player2");
		Assert.True(Stage.RunUntil(() => hit == null, 4));
		Assert.Equal(2, scene.CurrentProps);
		Assert.Equal(1, other.renderer.material.color.a);
		// Passed over by the knock-down, and counted once though its 4 s timer runs out too.
		Assert.True(Stage.RunUntil(() => scene.CurrentProps < 2, 30));
		Assert.Equal(0, scene.CurrentProps);
	}

	[Fact]
	public void FloorHitOnTheTopDestroysThePropOnceItHasPopped()
	{
		// Debug.Log writes to Console, so redirecting it captures the script's messages in order.
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		Assert.True(Stage.RunUntil(() => scene.CurrentProps == 1, 8));
		Stage.RunUntil(() => false, 2 * Stage.frameTime);
		Prop prop = Props()[0];
		// Before the prop has popped, a floor hit on its top logs but leaves the prop alive.
		Stage.Hit(Stage.TopOf(prop), "Stage Floor");
		Stage.RunUntil(() => false, Stage.frameTime);
		Assert.True(prop != null);
		Assert.Equal("collision\ncollision with floor\n", log.ToString());
		Assert.True(Stage.RunUntil(() => prop.Popped, 1));
		Stage.Hit(Stage.TopOf(prop), "Stage Floor");
		Stage.RunUntil(() => false, Stage.frameTime);
		Assert.True(prop == null);
		Assert.EndsWith("collision\ncollision with floor\npopped\n", log.ToString());
	}

	[Fact]
	public void BackdropMoverTakesTheLandedBackdropTwoUnitsBack()
	{
		Assert.True(Stage.RunUntil(() => Stage.Landed() != null, 6));
		Transform backdrop = Stage.Landed().transform;
		Stage.RunUntil(() => false, 1);
		// At speed 1 the backdrop moves from z 8 to 9 in a second, and Mathf.Min stops it at 10, 2
		// units back.
		Assert.Equal(9, backdrop.position.z, 0.05);
		Stage.RunUntil(() => false, 2);
		Assert.Equal(10, backdrop.position.z, 0.001);
		Assert.Equal(10, backdrop.position.y);
	}
}
