using UnityEngine;

public class Key : MonoBehaviour {
	public Door door;
	public Lock doorLock;
	public int posX, posY;
	public bool forTopLevel;

	public int keyIndex;
	public GameObject keyObject;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Tints only keyObject's material; keyObject must be assigned and have a renderer.
	/// </summary>
	public void SetColor(Color color) {
		keyObject.renderer.material.color = color;
	}
}
