using UnityEngine;

/// <summary>
/// Plain gravel tile; all its methods are empty, adding no behaviour.
/// </summary>
public class Gravel : MonoBehaviour {
	// Use this for initialization
	void Awake () {
	}
	
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

}
