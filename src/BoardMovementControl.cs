/*
 * Slides the object one unit along X and/or Z from where it stood when Move was called, taking
 * about a fifth of a second.
 */
using UnityEngine;

public class BoardMovementControl : MonoBehaviour {

	public float movementProgress = 0.0f;
	private Vector3 originalPos;
	public bool movementActive = false;
	public int movementDirX = 0;
	public int movementDirY = 0;

	void Start () {
	}



	void Update () {
		if(movementActive){
			movementProgress += Time.deltaTime * 5.0f;
			if(movementProgress >= 1.0f){
				movementActive = false;
				// Clamping to 1 makes the last frame land exactly on the offset.
				movementProgress = 1.0f;
			}
			transform.localPosition = originalPos + new Vector3(movementProgress * movementDirX,0,movementProgress * movementDirY);
		}
	}

	public void Move(int dirX, int dirY){
		movementDirX = dirX;
		movementDirY = dirY;
		movementActive = true;
		movementProgress = 0.0f;
		// The start is the current position, so calling Move during a slide continues from the
		// partly moved spot.
		originalPos = transform.localPosition;
	}
}
