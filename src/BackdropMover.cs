using UnityEngine;

/// <summary>
/// On each backdrop, disabled until Scene has lowered it; then it moves the backdrop 2 units back,
/// away from the camera, so that the next backdrop comes down in front of it.
/// </summary>
public class BackdropMover : MonoBehaviour
{
	private float distance = 2;
	private float speed = 1;
	private float moved = 0;

	private void Update()
	{
		float step = Mathf.Min(distance - moved, speed * Time.deltaTime);
		transform.position += new Vector3(0, 0, step);
		moved += step;
	}
}
