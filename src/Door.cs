/*
 * Shows the door object only while it is locked.
 */
using UnityEngine;

public class Door : MonoBehaviour {

	public Key doorKey;
	public int posX;
	public int posY;
	public int doorIndex;
	public bool forTopLevel;

	public GameObject doorObject;

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		doorObject.renderer.enabled = IsDoorLocked();
	}

	public void SetColor(Color color){
		doorObject.renderer.material.color = color;
	}

	public bool IsDoorLocked(){
		// The door is locked until its key's grid position matches the position of the key's lock.
		return doorKey.doorLock.posX != doorKey.posX || doorKey.doorLock.posY != doorKey.posY;
	}
}
