/*
 * Drives one pop-up prop. Start builds a flat quad mesh, then the PopUp coroutine raises the
 * object and turns it 90 degrees about x in eighteen 5-degree steps before turning gravity on.
 * Update watches for a fall started by KnockDown or a player collision, then fades the material's
 * alpha and destroys the object. OnDestroy decrements CurrentProps on the Scene found on the main
 * camera, which is how the Scene learns when its props are gone.
 */
using UnityEngine;
using System.Collections;

public class Prop : MonoBehaviour 
{
	private Transform tf;
	private Rigidbody rb;
	private Vector3 height;
	private float time;
	/// <summary>
	/// Wait between the 5-degree steps of PopUp; a WaitForSeconds this short still lasts at least
	/// one frame, so the full turn takes 18 frames or more.
	/// </summary>
	private float flipDelay = .01f;
	/// <summary>
	/// Seconds from a player collision until the object is destroyed, whether or not the fade has
	/// finished.
	/// </summary>
	private float deathTimer = 4f;
	/// <summary>
	/// Alpha lost per second while fading: from an opaque 1 it drops below 0 after about 2 seconds.
	/// </summary>
	private float alphaDelta = .5f;
	private bool falling;
	private bool popped;
	private Material material;
	private bool fading;
	private bool moved;

	public bool Popped{get{return popped;}}
	
	/// <summary>
	/// tf and rb are cached before StartCoroutine because PopUp runs up to its first yield
	/// immediately and uses both.
	/// </summary>
	private void Start(){
		CreateCustomMesh ();
		tf = transform;
		rb = rigidbody;
		StartCoroutine(PopUp());
		material = renderer.material;
	}

	/// <summary>
	/// Builds a quad lying in the plane y = -0.5, corners at plus or minus 0.5 in x and z; the
	/// triangles 0-1-3 and 3-2-0 share the diagonal from vertex 0 to vertex 3.
	/// </summary>
	private void CreateCustomMesh(){
		Vector3[] newVertices = new Vector3[4];
		int[] triangles = new int[6];
		Vector3[] normals = new Vector3[4];
		Mesh mesh = new Mesh();
		newVertices[0] = new Vector3(.5f, -.5f, .5f);
		newVertices[1] = new Vector3(-.5f, -.5f, .5f);
		newVertices[2] = new Vector3(.5f, -.5f, -.5f);
		newVertices[3] = new Vector3(-.5f, -.5f, -.5f);
		triangles[0] = 0;
		triangles[1] = 1;
		triangles[2] = 3;
		triangles[3] = 3;
		triangles[4] = 2;
		triangles[5] = 0;
		GetComponent<MeshFilter>().mesh = mesh;
		mesh.vertices = newVertices;
		Vector2[] uvs = new Vector2[newVertices.Length];
		
		for(int i = 0; i < uvs.Length; i ++){
			
			// UVs reuse each vertex's x and z, so they run from -0.5 to 0.5.
			uvs[i] = new Vector2(newVertices[i].x, newVertices[i].z);
		}
		
		mesh.uv = uvs;
		
		for(int i = 0; i < 4; i++){
			normals[i] = Vector3.back;	
		}
		mesh.normals = normals;
		mesh.triangles = triangles;
	}

	private void Update()
	{
		if (falling) {
			// The fall counts as over once the tilt reaches 1 degree or less, or once the body has
			// moved and stopped again: a knock-down's push moves it only at the next physics step.
			moved |= rb.velocity != Vector3.zero;
			if(tf.localEulerAngles.x <= 1 || (moved && rb.velocity == Vector3.zero)){
				fading = true;
				falling = false;
			}
		}
		// Fading continues while alpha is at or above 0, so the object is destroyed on the first
		// frame after alpha goes negative.
		if (fading) {
			if(material.color.a >= 0){
				FadeOut();
			}
			else{
				Destroy(gameObject);
			}
		}
	}

	public void KnockDown()
	{
		// Direction (0, -1, 1) scaled by 300 gives a force of (0, -300, 300), forward and down.
		Vector3 dir = Vector3.forward;
		dir.y--;
		rb.AddForce(dir * 300);
		falling = true;
	}

	private IEnumerator PopUp()
	{
		rb.useGravity = false;
		// Lifts by half the z scale; after the 90-degree turn about x the local z axis is
		// vertical.
		height = tf.position;
		height.y += tf.localScale.z / 2;
		tf.position = height;
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);
		yield return new WaitForSeconds(flipDelay);
		tf.Rotate(Vector3.right, 5);

		// Gravity stays off for the whole turn; popped then lets PropTop destroy the object when
		// it touches the floor.
		rb.useGravity = true;
		popped = true;
	}

	private void OnDestroy()
	{
		// Without a main camera there is no Scene to reach, so the counter is left as it is.
		if (Camera.main == null) {
			return;
		}
		Scene scene = Camera.main.GetComponent<Scene>();
		scene.CurrentProps--;
	}

	private void OnCollisionEnter(Collision collisionInfo)
	{
		// Only the two player layers start a fall here; the timed Destroy removes the object after
		// deathTimer even if it is still fading.
		if (collisionInfo.gameObject.layer == LayerMask.NameToLayer ("Player1") || collisionInfo.gameObject.layer == LayerMask.NameToLayer ("Player2")) {
			falling = true;
			Destroy(gameObject, deathTimer);
		}
	}

	private void FadeOut()
	{
		Color c = material.color;
		// Scaling by Time.deltaTime makes alphaDelta a rate per second instead of per frame.
		c.a -= alphaDelta * Time.deltaTime;
		material.color = c;
	}
}
