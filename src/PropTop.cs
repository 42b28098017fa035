/*
 * Destroys the parent prop when this child collider touches the Stage Floor layer, but only after
 * the parent's Prop has finished popping up.
 */
using UnityEngine;

public class PropTop : MonoBehaviour 
{	
	void Start () 
	{
	}

	private void Update () 
	{
	}

	private void OnCollisionEnter(Collision collisionInfo)
	{
		Debug.Log ("collision");
		if (LayerMask.NameToLayer ("Stage Floor") == collisionInfo.gameObject.layer)
		{
			Debug.Log ("collision with floor");
			if(transform.parent.GetComponent<Prop>().Popped)
			{
				Debug.Log ("popped");
				Destroy(transform.parent.gameObject);
			}
		}
	}
}
