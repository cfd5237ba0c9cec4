using UnityEngine;

public class Lock : MonoBehaviour
{
    /// <summary>
    /// Set from LevelModel when a key of the same lockIndex is read.
    /// </summary>
    public Key doorKey;     // Each door lock is connected to one key

    public int posX;
    public int posY;
	public int lockIndex;

    public GameObject lockObject;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public void SetColor(Color color)
	{
		lockObject.renderer.material.color = color;
	}
}
