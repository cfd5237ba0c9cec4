/*
 * Turns keyboard input into moves on the LevelModel singleton. Each frame it counts down a repeat
 * timer, handles the flip, restart and menu keys, and then tries the arrows. A move is made only
 * after LevelModel.CanMovePlayerWithDir agrees, and only while the player and the board are idle
 * and the board shows the player's side. The waitForNoKeys flag, which LevelModel also sets,
 * blocks moves until every arrow is released.
 */
using UnityEngine;

public class PlayerControl : MonoBehaviour
{
	public GameObject levelBoard;
	public GameObject player;
	public GameObject topPlayer;
	public GameObject topShadowPlayer;
	public GameObject bottomPlayer;
	public GameObject bottomShadowPlayer;

	private LevelModel levelModel;
	private BoardMovementControl playerMovementControl;
	private BoardFlipControl boardFlipControl;

	/// <summary>
	/// After a move, the same arrow repeats only when this drops to 0 or below, after 0.4 seconds.
	/// A different arrow moves at once.
	/// </summary>
	private float movementDelayTimer;
	private KeyCode lastMoveKeyCode;

	public bool waitForNoKeys = true;

	void Awake ()
	{
	}
	
	void OnDestroy ()
	{
	}
	
	// Use this for initialization
	void Start ()
	{
		levelModel = LevelModel.Instance;
		playerMovementControl = this.GetComponent<BoardMovementControl>();
		boardFlipControl = levelBoard.GetComponent<BoardFlipControl>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Delay between movement presses (but not between movements)
		if(movementDelayTimer > 0)
		{
			movementDelayTimer -= Time.deltaTime;
		}

		// cheat keys
		if(Input.GetKeyDown(KeyCode.Space))
		{
			boardFlipControl.Flip();
		}
		if(Input.GetKeyDown(KeyCode.R))
		{
			levelModel.RestartLevel();
		}

		HandleArrowKeys();

		// return to main menu
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			GUIManger.Instance.ShowMenu();
		}
	}

	private void HandleArrowKeys()
	{
		// You can press the move keys only if the player is on the board, so beware
		
		if(!Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow) && !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow))
		{
			// Releasing every arrow clears the wait and the repeat timer, so the next press acts
			// at once.
			waitForNoKeys = false;
			movementDelayTimer = 0;
		}

		if(waitForNoKeys)
		{
			return;	// you should release the keys first after the initialization of the level
		}

		// No move is made while a step or flip animation runs, or while the board faces away from
		// the player's side.
		if(!playerMovementControl.movementActive && !boardFlipControl.flipActive && IsFlippedOnPlayerSide())
		{
			if(Input.GetKey(KeyCode.LeftArrow))
			{
				if(levelModel.CanMovePlayerWithDir(-1, 0))
				{
					if(lastMoveKeyCode != KeyCode.LeftArrow || movementDelayTimer <= 0)
					{
						lastMoveKeyCode = KeyCode.LeftArrow;
						movementDelayTimer = 0.4f;
						levelModel.MovePlayerWithDir(-1, 0);
						return;
					}
				}
			}

			if(Input.GetKey(KeyCode.RightArrow))
			{
				if(levelModel.CanMovePlayerWithDir(1, 0))
				{
					if(lastMoveKeyCode != KeyCode.RightArrow || movementDelayTimer <= 0)
					{
						lastMoveKeyCode = KeyCode.RightArrow;
						movementDelayTimer = 0.4f;
						levelModel.MovePlayerWithDir(1, 0);
						return;
					}
				}
			}
			if(Input.GetKey(KeyCode.UpArrow))
			{
				// Bottom y is mirrored, so Up means +1 on top and -1 on the bottom.
				if(levelModel.CanMovePlayerWithDir(0, levelModel.playerOnTop ? 1 : -1))
				{
					if(lastMoveKeyCode != KeyCode.UpArrow || movementDelayTimer <= 0)
					{
						lastMoveKeyCode = KeyCode.UpArrow;
						movementDelayTimer = 0.4f;
						levelModel.MovePlayerWithDir(0, levelModel.playerOnTop ? 1 : -1);
						return;
					}
				}
			}
			if(Input.GetKey(KeyCode.DownArrow))
			{
				if(levelModel.CanMovePlayerWithDir(0, levelModel.playerOnTop ? -1 : 1))
				{
					if(lastMoveKeyCode != KeyCode.DownArrow || movementDelayTimer <= 0)
					{
						lastMoveKeyCode = KeyCode.DownArrow;
						movementDelayTimer = 0.4f;
						levelModel.MovePlayerWithDir(0, levelModel.playerOnTop ? -1 : 1);
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// True when playerOnTop equals showingTop.
	/// </summary>
	private bool IsFlippedOnPlayerSide()
    {
		return ((levelModel.playerOnTop && boardFlipControl.showingTop) || (!levelModel.playerOnTop && !boardFlipControl.showingTop));
    }
}
