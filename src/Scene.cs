/*
 * Cycles a stage through four themed scenes. Whenever no scene change is running and CurrentProps
 * is zero, Update drops the next backdrop from above, lowers it to finalHeight, removes the old
 * one, then picks prefabs and positions and starts ChangeSceneProcedural to spawn them at random
 * intervals. Twenty seconds after the last spawn that coroutine sets knockingDown and advances
 * currentScene. Each Prop decrements CurrentProps when destroyed, so the next change starts once
 * every prop is gone. Music crossfades every frame according to currentScene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Scene : MonoBehaviour 
{
	#region Variables
	#region Backgrounds
	public GameObject cliffProp0;
	public GameObject cliffProp1;
	public GameObject cliffProp2;
	public GameObject cliffProp3;

	public GameObject forestProp0;
	public GameObject forestProp1;
	public GameObject forestProp2;
	public GameObject forestProp3;

	public GameObject spaceProp0;
	public GameObject spaceProp1;
	public GameObject spaceProp2;
	public GameObject spaceProp3;

	public GameObject volcanoProp0;
	public GameObject volcanoProp1;
	public GameObject volcanoProp2;
	public GameObject volcanoProp3;

	public GameObject cliffBG;
	public GameObject forestBG;
	public GameObject spaceBG;
	public GameObject volcanoBG;
	private GameObject[] backgrounds = new GameObject[4];
	private GameObject[][] props = new GameObject[4][];
	private GameObject[] propsToSpawn;

	private static int numberOfProps = 4;

	private Vector3[] positions;
	private ArrayList instantiatedProps = new ArrayList();
	private bool changingScene = false;
	private bool knockingDown = false;
	#endregion

	#region Props
	private int[] indices;
	public int CurrentProps{ get; set;}
	private int propsThisScene;
	#endregion

	#region Position
	private float minX = -24;
	private float maxX = 30;
	private float minDeltaX = 8;
	private float maxDeltaX = 14;
	private float minZ = -.5f;
	private float maxZ = 2;
	private float propY = .3f;
	#endregion

	#region Backdrop Mover
	private float finalHeight = 10;
	private bool lowered = false;
	private bool lowering = false;
	private bool bgCreated = false;
	private float speed = 4;
	private int currentScene;
	private GameObject background;
	private GameObject prevBG;
	#endregion

	#region Sound
	public AudioSource source1;
	public AudioSource source2;
	#endregion
	#endregion

	private void Start()
	{
		// Index order is forest, cliff, volcano, space, unlike the field order; the props rows
		// follow the same order, so one currentScene picks a matching backdrop and prop set.
		backgrounds[0] = forestBG;
		backgrounds[1] = cliffBG;
		backgrounds[2] = volcanoBG;
		backgrounds[3] = spaceBG;

		props[0] = new GameObject[numberOfProps];
		props[1] = new GameObject[numberOfProps];
		props[2] = new GameObject[numberOfProps];
		props[3] = new GameObject[numberOfProps];

		props[0][0] = forestProp0;
		props[0][1] = forestProp1;
		props[0][2] = forestProp2;
		props[0][3] = forestProp3;

		props[1][0] = cliffProp0;
		props[1][1] = cliffProp1;
		props[1][2] = cliffProp2;
		props[1][3] = cliffProp3;

		props[2][0] = volcanoProp0;
		props[2][1] = volcanoProp1;
		props[2][2] = volcanoProp2;
		props[2][3] = volcanoProp3;

		props[3][0] = spaceProp0;
		props[3][1] = spaceProp1;
		props[3][2] = spaceProp2;
		props[3][3] = spaceProp3;
	}

	private void Update()
	{
		ChangeBGM ();
		#region Cloth movement
		// CurrentProps starts at 0, so the first scene begins lowering on the first frame.
		if (!changingScene && CurrentProps == 0) {
			lowering = true;
		}
		
		if (lowering) {
			if (!bgCreated) {
				// With this rotation the backdrop's local +z points straight down, which is why
				// LowerCloth moves it along z.
				Vector3 pos = new Vector3 (0, 32f, 8);
				Quaternion rot = Quaternion.Euler (90, 180, 0);
				background = (GameObject)Instantiate (backgrounds [currentScene], pos, rot);
				background.GetComponent<ClothRenderer> ().enabled = true;
				// Here lowered means still moving: LowerCloth keeps it true until the backdrop
				// reaches finalHeight.
				lowered = true;
			}
			bgCreated = true;
			if (lowered) {
				lowered = LowerCloth ();
			} 
			else {
				if(prevBG != null){
					Destroy(prevBG.gameObject);
				}
				lowering = false;
				lowered = true;
				bgCreated = false;
				background.GetComponent<BackdropMover>().enabled = true;
				prevBG = background;
				propsThisScene = Random.Range(3,4);
				ResetIndices();
				GetPositions ();
				GetPropsToSpawn();
				// changingScene stays true until ChangeSceneProcedural ends, so a CurrentProps of
				// 0 during spawning does not start another lowering.
				changingScene = true;
				Shuffle();
				StartCoroutine(ChangeSceneProcedural ());
			}
		}

		if (knockingDown) {
			KnockDownProps ();
		}
		#endregion
	}

	/// <summary>
	/// Moves the backdrop down by speed * Time.deltaTime, capped at the distance still left above
	/// finalHeight; from y = 32 at speed 4 the 22-unit drop takes about 5.5 seconds. Returns false
	/// only when called with the backdrop already at finalHeight.
	/// </summary>
	private bool LowerCloth()
	{
		float lastHeight = background.transform.position.y;
		float goalHeight = lastHeight - finalHeight;
		float maxMovement = Mathf.Min(goalHeight, speed * Time.deltaTime);
		background.transform.Translate(0, 0, maxMovement);
		return lastHeight != finalHeight;
	}

	private void PushCloth()
	{
		float lastHeight = background.transform.position.y;
		float goalHeight = lastHeight + finalHeight;
		float maxMovement = Mathf.Min(goalHeight, speed * Time.deltaTime);
		background.transform.Translate(0, 0, 1);
	}

	private void GetPositions()
	{
		// Each prop sits 8 to 14 units right of the previous one, starting from minX: deltas of
		// 10, 12 and 8 give x = -14, -2 and 6.
		float newX = minX;
		positions = new Vector3[propsThisScene];
		for (int i = 0; i < propsThisScene; i++)
		{
			Vector3 newPosition = new Vector3();
			newX += Random.Range(minDeltaX, maxDeltaX);
			newPosition.x = newX;
			newPosition.y = propY;
			newPosition.z = Random.Range (minZ, maxZ);
			positions[i] = newPosition;
		}
	}
	
	private void KnockDownProps()
	{
		// Cleared first so the knock-down runs once; destroyed entries compare equal to null and
		// are skipped, and every entry is removed from the list.
		knockingDown = false;
		while(instantiatedProps.Count > 0)
		{
			GameObject g = (GameObject)instantiatedProps[0];
			if (g != null)
			{
				g.GetComponent<Prop>().KnockDown();
			}
			instantiatedProps.RemoveAt(0);
		}
	}
	
	private void ResetIndices()
	{
		indices = new int[propsThisScene];
		for (int i = 0; i < indices.Length; i++)
		{
			indices[i] = i;
		}
	}
	
	/// <summary>
	/// Fisher-Yates shuffle: the int overload of Random.Range excludes its upper bound, so each
	/// slot swaps with one at or after it, giving a random spawn order over the shared positions
	/// and prefabs.
	/// </summary>
	private void Shuffle()
	{
		for (int i = 0; i < indices.Length; i++)
		{
			int rand = Random.Range(i, propsThisScene);
			int temp = indices[i];
			indices[i] = indices[rand];
			indices[rand] = temp;
		}
	}

	private void GetPropsToSpawn()
	{
		propsToSpawn = new GameObject[propsThisScene];
		for (int i = 0; i < propsToSpawn.Length; i++)
		{
			// Prefabs are drawn with replacement, so a scene can repeat one of its four props.
			int rand = Random.Range(0,numberOfProps);
			propsToSpawn[i] = props[currentScene][rand];
		}
	}

	private void ChangeBGM()
	{
		// Only scenes 0 and 3 move the volumes; in scenes 1 and 2 both sources keep their current
		// levels.
		if (currentScene == 0) {
			FadeOut (source2);
			FadeIn (source1);
		} else if (currentScene == 3) {
			FadeOut (source1);
			FadeIn (source2);
		}
	}

	private void FadeIn(AudioSource source)
	{
		if (source.volume < 1) {
			// Steps are 0.01 per frame, so a full fade takes about 100 frames and its length in
			// seconds depends on frame rate.
			source.volume += .01f;
		}
	}

	private void FadeOut(AudioSource source)
	{
		if (source.volume > 0) {
			source.volume -= .01f;
		}	
	}

	private IEnumerator ChangeSceneProcedural()
	{
		for (int i = 0; i < indices.Length; i++)
		{
			// Each spawn waits a random 0 to 1.01 seconds.
			float time = Random.value * 1.01f;
			yield return new WaitForSeconds (time);

			GameObject propObject = (GameObject)Instantiate(propsToSpawn[indices[i]], positions[indices[i]], Quaternion.identity);
			// The list is empty after the previous knock-down, so inserting at i keeps it in spawn
			// order for KnockDownProps to drain.
			instantiatedProps.Insert (i, propObject);
			CurrentProps++;
		}
		// Props stay up for 20 seconds; Update runs the knock-down on its next frame.
		yield return new WaitForSeconds(20);
		ResetIndices();
		changingScene = false;
		knockingDown = true;
		// Wraps after the fourth scene, so the order repeats forest, cliff, volcano, space.
		currentScene++;
		if (currentScene >= 4) {
			currentScene = 0;
		}
	}
}
