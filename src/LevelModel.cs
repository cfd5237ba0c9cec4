/*
 * Builds and runs a two-sided grid puzzle: CreateLevel reads a level string into top and bottom
 * tile maps, spawns the tile objects, and links keys with the doors and locks of the same index.
 * Later moves go through CanMovePlayerWithDir and then MovePlayerWithDir, which push keys, remove
 * gravel and traps, and start delayed side switches or level finishes. The two tile maps, the
 * gravel object maps, the key and door lists and the player position are state shared by all of
 * these methods. A static instance set in Awake lets other components reach this model.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelModel : MonoBehaviour
{
	/// <summary>
	/// Keys and the player have no tile type of their own, so their cells stay Empty in the tile
	/// maps, and keys are tracked only through the keys list.
	/// </summary>
	public enum TileType
	{
		Empty,
		Gravel,
		Stone,
		Hole,
		Lock,
		Door,
		Trap,
		Finish
	}

	public Camera mainCamera;

	/*
	 * Level elements
	 */
	public GameObject playerHolderPrefab;
	public GameObject gravelPrefab;
	public GameObject shadowGravelPrefab;
	public GameObject stonePrefab;
	public GameObject trapPrefab;
	public GameObject keyPrefab;
	public GameObject lockPrefab;
	public GameObject doorPrefab;
	public GameObject finishPrefab;
	public GameObject holePrefab;
	public GameObject levelBoard;
	public GameObject levelBoardModel;
	public GameObject topLevel;
	public GameObject bottomLevel;

	public int levelWidth;
	public int levelHeight;
	/// <summary>
	/// Indexed [x, y]. Row y = 0 is the last line of each half of the level string, and y =
	/// levelHeight - 1 is the first line.
	/// </summary>
	private TileType[,] topTiles;
	private TileType[,] bottomTiles;

	/*
	 * Keys and door elements
	 */
	private List<Key> keys;
	private List<Door> doors;
	
	/*
	 * Player variables
	 */
	public bool playerOnTop;							// if false, shadow player is on top
	public int playerPosX;
	public int playerPosY;
	private GameObject player;
	/// <summary>
	/// For each side, these hold the object at each gravel, trap or shadow gravel cell, so a later
	/// move can find and destroy it. Cells with any other tile are null.
	/// </summary>
	private GameObject[,] topGravel;
	private GameObject[,] bottomGravel;

	//
	// Singleton class
	//
	private static LevelModel instance;
	public static LevelModel Instance
	{
		get
		{
			return instance;
		}
	}
	
	/// <summary>
	/// The key and door lists must exist before CreateLevel clears them. PlayerControl reads
	/// Instance in its Start.
	/// </summary>
	void Awake()
	{
		instance = this;
		keys = new List<Key>();
		doors = new List<Door>();
	}
	
	/// <summary>
	/// With the "level" key removed, the next FinishLevel treats the current level as 0.
	/// </summary>
	void OnDestroy()
	{
		instance = null;

		PlayerPrefs.DeleteKey("level");
	}
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	/// <summary>
	/// The level string holds 2 * levelHeight rows: first the top side, then the bottom side.
	/// Before parsing, the camera is raised to a height d where d * tan(fov/2) = 0.7 * max(10,
	/// levelHeight). For a 60 degree field of view and any height up to 10, that is 7 / 0.577,
	/// about 12.1. Old tiles, keys, doors, the player and running coroutines are cleared first, so
	/// this can rebuild over a level already in play.
	/// </summary>
	void CreateLevel()
	{
		// Create level tiles according to level string
		string levelData = LevelData.LevelDataForCurrentLevel(ref levelWidth, ref levelHeight);

		// For example, a 4 by 3 level needs 4 * 3 * 2 = 24 characters. Any other length throws
		// before anything is reset.
		if(levelData.Length != levelWidth * levelHeight * 2)
		{
			// level data invalid - throw exception
			throw new System.Exception();
		}

		// Setup main camera, so It shows the entire game board
		mainCamera.transform.position = new Vector3(0, Mathf.Max(10, levelHeight) * 0.7f / Mathf.Tan(mainCamera.fieldOfView * Mathf.Deg2Rad / 2), 0);

		// Setup board model
		levelBoardModel.transform.localScale = new Vector3(levelWidth, 0.5f, levelHeight);
		
		// Initialize tile map and tile instance array
		topTiles = new TileType[levelWidth, levelHeight];
		bottomTiles = new TileType[levelWidth, levelHeight];
		topGravel = new GameObject[levelWidth, levelHeight];
		bottomGravel = new GameObject[levelWidth, levelHeight];
		
		// Locks are held only while building, so keys read after a lock can still be linked to it.
		List<Lock> doorLocks = new List<Lock>();
		
		// Reset keys, doors and player variables
		keys.Clear();
		doors.Clear();
		// Clearing the reference lets the 'P' case create a new player. Only the first 'P' in the
		// string is used.
		Destroy(player);
		player = null;
		playerOnTop = true;

		// Stop any background animations
		StopAllCoroutines();

		// Prepare and show level board
		levelBoard.GetComponent<BoardFlipControl>().Reset();

		// Remove all instantiated tiles (don't destroy topLevel/bottomLevel GameObjects)
		Transform[] childTransforms;
		childTransforms = topLevel.GetComponentsInChildren<Transform>();
		foreach(Transform childTransform in childTransforms)
		{
			// A transform counts as a child of itself, so this skips only the root. Only
			// descendants are in the list.
			if(!topLevel.transform.IsChildOf(childTransform))	// all children, but not topLevel itself
			{
				Destroy(childTransform.gameObject);
			}
		}
		childTransforms = bottomLevel.GetComponentsInChildren<Transform>();
		foreach(Transform childTransform in childTransforms)
		{
			if(!bottomLevel.transform.IsChildOf(childTransform))	// all children, but not bottomLevel itself
			{
				Destroy(childTransform.gameObject);
			}
		}

		// Split tile data string and read tiles into our tile arrays, instantiate level model elements.
		for(int i = 0; i < levelData.Length; i++)
		{
			int posX = i % levelWidth;
			// Width 3, height 2: i = 1 gives x = 1 and y = 1, a top cell. i = 7 gives i / 3 = 2,
			// so y = 2 - 1 - 2 = -1, which becomes a bottom cell.
			int posY = levelHeight - 1 - i / levelWidth;

			bool isForTopLevel = true;
			
			// Lines 0 - (height-1) - top level; Lines height... - bottom level
			if(posY < 0)
			{
				// Continuing the example: y = -1 becomes 2 + (-1) = 1. The first line of the
				// bottom half also maps to the highest y.
				posY = levelHeight + posY;
				isForTopLevel = false;
			}

			// Select level root transform for tile and tile object
			Transform levelTransform = isForTopLevel ? topLevel.transform : bottomLevel.transform;
			
			// Create object for the tile object (and store in the array), for our needs initialize a TileType enum
			GameObject tileObject = null;
			// A character that matches no case leaves the cell Empty with no object. The same
			// holds for 'P' and the key letters, apart from their own objects.
			TileType tileType = TileType.Empty;

			switch(levelData[i])
			{
			// Common tiles
			case '-':			// gravel
				tileObject = (GameObject)Instantiate(gravelPrefab);
				tileType = TileType.Gravel;
				break;
			case 'X':			// stone
				tileObject = (GameObject)Instantiate(stonePrefab);
				tileType = TileType.Stone;
				break;
			case 'T':
				tileObject = (GameObject)Instantiate(trapPrefab);
				tileType = TileType.Trap;
				break;
			case 'O':
				tileObject = (GameObject)Instantiate(holePrefab);
				tileType = TileType.Hole;
				break;
			case 'F':
				tileObject = (GameObject)Instantiate(finishPrefab);
				tileType = TileType.Finish;
				break;
			// Player tile
			case 'P':
				// Instantiate player gameobject
				if(player == null)
				{
					playerPosX = posX;
					playerPosY = posY;

					player = (GameObject)Instantiate(playerHolderPrefab);
					player.transform.rotation = levelBoard.transform.rotation;
					player.transform.parent = levelBoard.transform;
					// The player is parented to the board itself, not to either side root.
					player.transform.localPosition = TileObjectPosFromPosXY(posX, posY, isForTopLevel);
					player.GetComponent<PlayerControl>().levelBoard = levelBoard;
				}
				break;
			// Doors with index 1, 2, 3
			case '1':
				tileObject = (GameObject)Instantiate(doorPrefab);
		 		tileType = TileType.Door;
				// A door links to a key with its index that was read earlier. A key read later
				// links back from its own case, so the order in the string does not matter. When
				// two keys share an index, the first one wins.
				Door doorComp = tileObject.GetComponent<Door>();
				doorComp.doorIndex = 1;
				doorComp.forTopLevel = isForTopLevel;
				doorComp.posX = posX;
				doorComp.posY = posY;
				doorComp.SetColor(Color.red);
				doors.Add(doorComp);
				Key keyForDoor = KeyForIndex(doorComp.doorIndex);
				if(keyForDoor)
				{
					keyForDoor.door = doorComp;
					doorComp.doorKey = keyForDoor;
				}
				break;
			case '2':
				tileObject = (GameObject)Instantiate(doorPrefab);
		 		tileType = TileType.Door;
				Door doorComp2 = tileObject.GetComponent<Door>();
				doorComp2.doorIndex = 2;
				doorComp2.forTopLevel = isForTopLevel;
				doorComp2.posX = posX;
				doorComp2.posY = posY;
				doorComp2.SetColor(Color.green);
				doors.Add(doorComp2);
				Key keyForDoor2 = KeyForIndex(doorComp2.doorIndex);
				if(keyForDoor2)
				{
					keyForDoor2.door = doorComp2;
					doorComp2.doorKey = keyForDoor2;
				}
				break;
			case '3':
				tileObject = (GameObject)Instantiate(doorPrefab);
				tileType = TileType.Door;
				Door doorComp3 = tileObject.GetComponent<Door>();
				doorComp3.doorIndex = 3;
				doorComp3.forTopLevel = isForTopLevel;
				doorComp3.posX = posX;
				doorComp3.posY = posY;
				doorComp3.SetColor(Color.blue);
				doors.Add(doorComp3);
				Key keyForDoor3 = KeyForIndex(doorComp3.doorIndex);
				if(keyForDoor3)
				{
					keyForDoor3.door = doorComp3;
					doorComp3.doorKey = keyForDoor3;
				}
				break;
			// Keys with index 1, 2, 3
			case 'r':		// red key
				tileObject = (GameObject)Instantiate(keyPrefab);
				// A key links to the first door and the first lock with its index found so far. A
				// door or lock read later does the reverse linking. Keys record their side, while
				// locks do not.
				Key redKey = tileObject.GetComponent<Key>();
				redKey.keyIndex = 1;
				redKey.forTopLevel = isForTopLevel;
				redKey.posX = posX;
				redKey.posY = posY;
				redKey.SetColor(Color.red);
				keys.Add(redKey);
				Door redDoor = DoorForIndex(redKey.keyIndex);
				if(redDoor != null)
				{
					redKey.door = redDoor;
					redDoor.doorKey = redKey;
				}
				Lock redDoorLock = DoorLockForIndex(redKey.keyIndex, doorLocks);
				if(redDoorLock != null)
				{
					redKey.doorLock = redDoorLock;
					redDoorLock.doorKey = redKey;
				}
				break;
			case 'g':		// green key
				tileObject = (GameObject)Instantiate(keyPrefab);
				Key greenKey = tileObject.GetComponent<Key>();
				greenKey.keyIndex = 2;
				greenKey.forTopLevel = isForTopLevel;
				greenKey.posX = posX;
				greenKey.posY = posY;
				greenKey.SetColor(Color.green);
				keys.Add(greenKey);
				Door greenDoor = DoorForIndex(greenKey.keyIndex);
				if(greenDoor != null)
				{
					greenKey.door = greenDoor;
					greenDoor.doorKey = greenKey;
				}
				Lock greenDoorLock = DoorLockForIndex(greenKey.keyIndex, doorLocks);
				if(greenDoorLock != null)
				{
					greenKey.doorLock = greenDoorLock;
					greenDoorLock.doorKey = greenKey;
				}
				break;
			case 'b':		// blue key
				tileObject = (GameObject)Instantiate(keyPrefab);
				Key blueKey = tileObject.GetComponent<Key>();
				blueKey.keyIndex = 3;
				blueKey.forTopLevel = isForTopLevel;
				blueKey.posX = posX;
				blueKey.posY = posY;
				blueKey.SetColor(Color.blue);
				keys.Add(blueKey);
				Door blueDoor = DoorForIndex(blueKey.keyIndex);
				if(blueDoor != null)
				{
					blueKey.door = blueDoor;
					blueDoor.doorKey = blueKey;
				}
				Lock blueDoorLock = DoorLockForIndex(blueKey.keyIndex, doorLocks);
				if(blueDoorLock != null)
				{
					blueKey.doorLock = blueDoorLock;
					blueDoorLock.doorKey = blueKey;
				}
				break;
			// Locks with index 1, 2, 3
			case 'R':
				tileObject = (GameObject)Instantiate(lockPrefab);
				tileType = TileType.Lock;
				// A lock links to an earlier key with its index. The key case covers a key that
				// comes later.
				Lock redLock = tileObject.GetComponent<Lock>();
				redLock.lockIndex = 1;
				redLock.posX = posX;
				redLock.posY = posY;
				redLock.SetColor(Color.red);
				doorLocks.Add(redLock);
				Key redKeyForLock = KeyForIndex(redLock.lockIndex);
				if(redKeyForLock)
				{
					redKeyForLock.doorLock = redLock;
					redLock.doorKey = redKeyForLock;
				}
				break;
			case 'G':
				tileObject = (GameObject)Instantiate(lockPrefab);
				tileType = TileType.Lock;
				Lock greenLock = tileObject.GetComponent<Lock>();
				greenLock.lockIndex = 2;
				greenLock.posX = posX;
				greenLock.posY = posY;
				greenLock.SetColor(Color.green);
				doorLocks.Add(greenLock);
				Key greenKeyForLock = KeyForIndex(greenLock.lockIndex);
				if(greenKeyForLock)
				{
					greenKeyForLock.doorLock = greenLock;
					greenLock.doorKey = greenKeyForLock;
				}
				break;
			case 'B':
				tileObject = (GameObject)Instantiate(lockPrefab);
				tileType = TileType.Lock;
				Lock blueLock = tileObject.GetComponent<Lock>();
				blueLock.lockIndex = 3;
				blueLock.posX = posX;
				blueLock.posY = posY;
				blueLock.SetColor(Color.blue);
				doorLocks.Add(blueLock);
				Key blueKeyForLock = KeyForIndex(blueLock.lockIndex);
				if(blueKeyForLock)
				{
					blueKeyForLock.doorLock = blueLock;
					blueLock.doorKey = blueKeyForLock;
				}
				break;
			}

			// Create and store tile instances
			if(tileObject)
			{
				// The tile takes its side root's rotation before parenting and is placed in that
				// root's local space.
				tileObject.transform.rotation = levelTransform.rotation;
				tileObject.transform.parent = levelTransform;
				tileObject.transform.localPosition = TileObjectPosFromPosXY(posX, posY, isForTopLevel);
			}
			// Store tile type enum
			if(isForTopLevel)
			{
				topTiles[posX, posY] = tileType;
				// Traps are kept in the gravel maps as well, because CheckShadowGravelOrTrapOnPos
				// removes them through these maps.
				if(tileType == TileType.Gravel || tileType == TileType.Trap)
				{
					topGravel[posX, posY] = tileObject;
				}
			}
			else
			{
				bottomTiles[posX, posY] = tileType;
				if(tileType == TileType.Gravel || tileType == TileType.Trap)
				{
					bottomGravel[posX, posY] = tileObject;
				}
			}
		}
		
		// Create shadow gravel tiles under every gravel tile (that is not gravel also on the other side)

		for(int y=0; y<levelHeight; y++)
		{
			for(int x=0; x<levelWidth; x++)
			{
				// A side that is Empty where the other side has gravel gets a shadow object. The
				// shadow is stored in that side's gravel map, but its tile type stays Empty, so
				// the player can walk onto it.
				if(topTiles[x, y] == TileType.Empty && bottomTiles[x, y] == TileType.Gravel)
				{
					GameObject newTileObject = (GameObject)Instantiate(shadowGravelPrefab);
					newTileObject.transform.rotation = topLevel.transform.rotation;
					newTileObject.transform.parent = topLevel.transform;
					newTileObject.transform.localPosition = TileObjectPosFromPosXY(x, y, true);
					topGravel[x, y] = newTileObject;
				}
				else if(bottomTiles[x, y] == TileType.Empty && topTiles[x, y] == TileType.Gravel)
				{
					GameObject newTileObject = (GameObject)Instantiate(shadowGravelPrefab);
					newTileObject.transform.rotation = bottomLevel.transform.rotation;
					newTileObject.transform.parent = bottomLevel.transform;
					newTileObject.transform.localPosition = TileObjectPosFromPosXY(x, y, false);
					bottomGravel[x, y] = newTileObject;
				}
			}
		}
	}

	/// <summary>
	/// Returns the first key in the list with this index, or null when there is none.
	/// </summary>
	private Key KeyForIndex(int index)
	{
		foreach(Key key in keys)
		{
			if(key.keyIndex == index)
			{
				return key;
			}
		}

		return null;
	}

	private Door DoorForIndex(int index)
	{
		foreach(Door door in doors)
		{
			if(door.doorIndex == index)
			{
				return door;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Same search as KeyForIndex, but over the lock list built during CreateLevel.
	/// </summary>
	private Lock DoorLockForIndex(int index, List<Lock> doorLocks)
	{
		foreach(Lock doorLock in doorLocks)
		{
			if(doorLock.lockIndex == index)
			{
				return doorLock;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Centres the grid on the origin. Width 5 maps x 0..4 to -2..2, and width 4 maps x 0 to -1.5.
	/// On the bottom side y is mirrored, so with height 4, y = 0 is placed like top y = 3.
	/// </summary>
	private Vector3 TileObjectPosFromPosXY(int posX, int posY, bool topLevel)
	{
		// flip Y position for bottom level
		if(topLevel == false)
			posY = levelHeight - 1 - posY;

		return new Vector3(posX - levelWidth / 2.0f + 0.5f,
		                   0,
		                   posY - levelHeight / 2.0f + 0.5f);
	}

	/// <summary>
	/// No bounds check is done here. Callers check IsOnBoard first.
	/// </summary>
	private TileType TileAtPos(int posX, int posY, bool topLevel)
	{
		return topLevel ? topTiles[posX, posY] : bottomTiles[posX, posY];
	}

	private bool IsOnBoard(int posX, int posY)
	{
		return (posX >= 0 && posX < levelWidth && posY >= 0 && posY < levelHeight);
	}

	private Key KeyAtPos(int posX, int posY, bool topLevel)
	{
		foreach(Key key in keys)
		{
			if(key.forTopLevel == topLevel && key.posX == posX && key.posY == posY)
				return key;
		}
		
		return null;
	}

	private Door DoorAtPos(int posX, int posY, bool topLevel)
	{
		foreach(Door door in doors)
		{
			if(door.forTopLevel == topLevel && door.posX == posX && door.posY == posY)
				return door;
		}
		
		return null;
	}

	/// <summary>
	/// The key must be next to the player. With the player at (2,3) and the key at (3,3), the cell
	/// behind it is (4,3). That cell must be on the board and free of other keys on the player's
	/// side.
	/// </summary>
	private bool IsKeyMovableByPlayer(Key key)
	{
		// The key is next to the player, so check the square behind it
		int nextPosX = playerPosX + (key.posX - playerPosX) * 2;
		int nextPosY = playerPosY + (key.posY - playerPosY) * 2;

		if(IsOnBoard(nextPosX, nextPosY) && KeyAtPos(nextPosX, nextPosY, playerOnTop) == null)
		{
			TileType nextTile = TileAtPos(nextPosX, nextPosY, playerOnTop);

			if(nextTile == TileType.Door)
			{
				Door door = DoorAtPos(nextPosX, nextPosY, playerOnTop);
				// A key can't enter a locked door, nor the door whose key has this key's index.
				if(door.IsDoorLocked() || door.doorKey.keyIndex == key.keyIndex)
					return false;
			}

			// Empty, Hole, Trap, Lock, Finish and open doors all accept a key.
			return (nextTile != TileType.Gravel && nextTile != TileType.Stone);
		}

		return false;
	}

	/// <summary>
	/// Runs for the cell the player or a pushed key has just entered on the player's side. If the
	/// other side has gravel there, the gravel and its shadow are both destroyed and both cells
	/// become Empty. If this side has a trap, the trap is removed, this side becomes Empty and the
	/// other side becomes Stone.
	/// </summary>
	private void CheckShadowGravelOrTrapOnPos(int posX, int posY)
	{
		GameObject topRemovedTile = null;
		GameObject bottomRemovedTile = null;
		GameObject removedTrap = null;

		// check if moved to gravel/trap tile
		if(playerOnTop)
		{
			if(bottomTiles[posX, posY] == TileType.Gravel)
			{
				// The variable names are crossed here, with bottomRemovedTile taking the top
				// object. Both objects are destroyed together, so the swap has no effect.
				bottomRemovedTile = topGravel[posX, posY];
				topGravel[posX, posY] = null;
				topRemovedTile = bottomGravel[posX, posY];
				bottomGravel[posX, posY] = null;
				// Modify topTiles and bottomTiles to reflect gravel being removed
				topTiles[posX, posY] = TileType.Empty;
				bottomTiles[posX, posY] = TileType.Empty;
			}
			else if (topTiles[posX, posY] == TileType.Trap)
			{
				removedTrap = topGravel[posX, posY];
				topGravel[posX, posY] = null;
				// Modify topTiles and bottomTiles to reflect trap being removed
				topTiles[posX, posY] = TileType.Empty;
				// The bottom cell becomes Stone even when a key blocks the stone object from being
				// created below.
				bottomTiles[posX, posY] = TileType.Stone;
			}
		}
		else
		{
			if(topTiles[posX, posY] == TileType.Gravel)
			{
				bottomRemovedTile = bottomGravel[posX, posY];
				bottomGravel[posX, posY] = null;
				topRemovedTile = topGravel[posX, posY];
				topGravel[posX, posY] = null;
				// Modify topTiles and bottomTiles to reflect gravel being removed
				bottomTiles[posX, posY] = TileType.Empty;
				topTiles[posX, posY] = TileType.Empty;
			}
			else if (bottomTiles[posX, posY] == TileType.Trap)
			{
				removedTrap = bottomGravel[posX, posY];
				bottomGravel[posX, posY] = null;
				// Modify bottomTiles and topTiles to reflect trap being removed
				bottomTiles[posX, posY] = TileType.Empty;
				topTiles[posX, posY] = TileType.Stone;
			}
		}

		if(removedTrap != null)
		{
			Destroy(removedTrap);

			// Instantiate and create the new trap (replace the spring block with a new one), if there is no key on the other side
			if(KeyAtPos(posX, posY, !playerOnTop) == null)
			{
				GameObject newTileObject = (GameObject)Instantiate(stonePrefab);
				Transform levelTransform = playerOnTop ? bottomLevel.transform : topLevel.transform;
				newTileObject.transform.rotation = levelTransform.rotation;
				newTileObject.transform.parent = levelTransform;
				newTileObject.transform.localPosition = TileObjectPosFromPosXY(posX, posY, !playerOnTop);
			}
		}
		else if(topRemovedTile != null)
		{
			// Destroys the gravel on the other side and its shadow on this side.
			Destroy(topRemovedTile);
			Destroy(bottomRemovedTile);
		}
	}

	/*
	 * Public methods
	 */

	public void ShowLevel(bool show)
	{
		gameObject.SetActive(show);
	}
	
	/// <summary>
	/// Reads "level", which is missing or 0 at first, and adds one. Past the last level the menu is
	/// shown and nothing is rebuilt. Otherwise the new index is stored before CreateLevel runs.
	/// </summary>
	public void FinishLevel()
	{
		// Check if there is next level
		int currentLevel = 0;

		// increase level
		if(PlayerPrefs.HasKey("level"))
		{
			currentLevel = PlayerPrefs.GetInt("level");
		}

		currentLevel++;

		if(currentLevel >= LevelData.LevelCount())
		{
			// end game - show menu
			GUIManger.Instance.ShowMenu();
		}
		else
		{
			Debug.Log("level" + currentLevel);
			PlayerPrefs.SetInt("level", currentLevel);
			//	increase progress if not already done
			int progress = 0;


			if(PlayerPrefs.HasKey("progress"))
			{
				progress = PlayerPrefs.GetInt("progress");
			}

			// "progress" only ever rises. Replaying level 2 after reaching 5 leaves it at 5.
			if(progress < currentLevel)
			{
				PlayerPrefs.SetInt("progress", currentLevel);
			}			
			CreateLevel();
		}
	}
	
	public void RestartLevel()
	{
		CreateLevel();
	}

	/// <summary>
	/// Must be called before MovePlayerWithDir, which does not validate the move itself. A key in
	/// the target cell decides the result on its own, through IsKeyMovableByPlayer.
	/// </summary>
	public bool CanMovePlayerWithDir(int dirX, int dirY)
	{
		int nextPosX = playerPosX + dirX;
		int nextPosY = playerPosY + dirY;

		// 0.) check if position is valid
		if(!IsOnBoard(nextPosX, nextPosY))
		{
			return false;
		}

		// 1.) check if there is a key
		Key key = KeyAtPos(nextPosX, nextPosY, playerOnTop);

		if(key)
		{
			return IsKeyMovableByPlayer(key);
		}

		// 2.) check type o tile, if not possible to pass through, return false
		TileType tileType;

		if(playerOnTop)
		{
			tileType = topTiles[nextPosX, nextPosY];
		}
		else
		{
			tileType = bottomTiles[nextPosX, nextPosY];
		}

		if(tileType == TileType.Door)
		{
			Door door = DoorAtPos(nextPosX, nextPosY, playerOnTop);
			if(door.IsDoorLocked())
				return false;
		}

		// Only Gravel, Stone and locked doors block the player. Holes, traps and the finish are
		// entered, and their effect comes in MovePlayerWithDir.
		return !(tileType == TileType.Gravel || tileType == TileType.Stone);
	}
	
	/// <summary>
	/// The key is moved first, so its cell is handled before the player steps into it. The tile
	/// type is read only after the gravel and trap check, so a trap that was just removed reads as
	/// Empty.
	/// </summary>
	public void MovePlayerWithDir(int dirX, int dirY)
	{
		int nextPosX = playerPosX + dirX;
		int nextPosY = playerPosY + dirY;

		// check for key - move key first
		Key key = KeyAtPos(nextPosX, nextPosY, playerOnTop);
		if(key && IsKeyMovableByPlayer(key))
		{
			key.posX += dirX;
			key.posY += dirY;
			// Bottom positions are mirrored in y by TileObjectPosFromPosXY, so the key's visual
			// step is negated there. Its grid step is not.
			key.GetComponent<BoardMovementControl>().Move(dirX, playerOnTop ? dirY : -dirY);
			CheckShadowGravelOrTrapOnPos(key.posX, key.posY);
		}

		// move player position
		playerPosX += dirX;
		playerPosY += dirY;

		player.GetComponent<BoardMovementControl>().Move(dirX, dirY);
		CheckShadowGravelOrTrapOnPos(playerPosX, playerPosY);

		TileType tileType;
		if(playerOnTop)
		{
			tileType = topTiles[nextPosX, nextPosY];
		}
		else
		{
			tileType = bottomTiles[nextPosX, nextPosY];
		}

		if(tileType == TileType.Hole)
		{
			// The coroutine is started by name, and StopAllCoroutines in CreateLevel cancels it on
			// restart.
			StartCoroutine("SwitchPlayerSideAfterDelayCoroutine");
		}
		else if(tileType == TileType.Finish)
		{
			StartCoroutine("FinishLevelAfterDelayCoroutine");
		}
	}
	
	/// <summary>
	/// With the player on top, the top player and the bottom shadow are shown. On the bottom side,
	/// the other two are shown.
	/// </summary>
	public void SwitchPlayerSide()
	{
		playerOnTop = !playerOnTop;
		
		PlayerControl playerControl = player.GetComponent<PlayerControl>();		
		playerControl.topPlayer.renderer.enabled = playerOnTop;
		playerControl.bottomPlayer.renderer.enabled = !playerOnTop;
		playerControl.topShadowPlayer.renderer.enabled = !playerOnTop;
		playerControl.bottomShadowPlayer.renderer.enabled = playerOnTop;

		// Makes PlayerControl ignore arrows until all of them are released, so a held key does not
		// carry over to the flipped side.
		playerControl.waitForNoKeys = true;
		
		// Rotate action board to the bottom, if the new player is on the bottom
		levelBoard.GetComponent<BoardFlipControl>().Flip();
	}	

	/*
	 * Coroutine methods
	 */
	public IEnumerator FinishLevelAfterDelayCoroutine()
	{
		// A short pause before acting on the hole or finish.
		yield return new WaitForSeconds(0.15f);

		FinishLevel();
	}

	public IEnumerator SwitchPlayerSideAfterDelayCoroutine()
	{
		yield return new WaitForSeconds(0.15f);

		SwitchPlayerSide();
	}
}
