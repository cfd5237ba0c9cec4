/*
 * Animates a half-turn about the X axis between 0 and 180 degrees over about a third of a second.
 * Calling Flip again mid-turn reverses the turn smoothly from the current angle.
 */
using UnityEngine;

public class BoardFlipControl : MonoBehaviour {

	public bool flipActive = false;
	public bool showingTop = true;
	private float flipProgress = 0.0f;
	private int flipDirection = 1;
	
	void Start () {
	}



	void Update () {
		if(flipActive){
			flipProgress += Time.deltaTime * 3.0f;
			if(flipProgress >= 1.0f){
				flipProgress = 0.0f;
				flipActive = false;
				// Direction is swapped here with progress at 0, so the last frame lands exactly on
				// the end angle (180 after a forward turn, 0 after a backward one).
				flipDirection = -flipDirection;
			}
			if(flipDirection > 0){
				transform.eulerAngles = new Vector3(flipProgress*180.0f, 0,0);
			}
			else{
				transform.eulerAngles = new Vector3(180.0f - flipProgress*180.0f, 0,0);
			}
		}
	}

	public void Flip(){
		showingTop = !showingTop;
		if(flipActive){
			flipDirection = -flipDirection;
			// Mirroring progress keeps the angle continuous: forward at 0.4 is 72 degrees,
			// backward at 0.6 is also 72.
			flipProgress = 1.0f - flipProgress;
		}
		else{
			flipActive = true;
		}
	}

	public void Reset(){
		flipActive = false;
		showingTop = true;
		flipProgress = 0.0f;
		flipDirection = 1;
		transform.eulerAngles = new Vector3(0,0,0);
	}
}
