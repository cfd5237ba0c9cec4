// The scene that Unity would load, built in code: camera, menu, level board and prefabs. It runs
// the frames, holds keys, clicks level buttons as dfGUI would, and shows the screen as text.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Builds in code a scene of camera, menu, level board and prefabs, and gives a text front end for
/// it. Frames, Hold and Word drive the static Engine and Input. Screen and Side read the object
/// tree back as characters. Dispose destroys the four roots so that their behaviours leave the
/// Engine's lists before the next scene is built.
/// </summary>
public class Scene : System.IDisposable
{
	public const float FrameTime = 1 / 60f;
	/// <summary>
	/// Word only looks up this table for words that are not level numbers 1 to 10, so "0" or "11"
	/// finds no entry and the word is refused.
	/// </summary>
	private static readonly Dictionary<string, KeyCode> keys = new Dictionary<string, KeyCode>
	{
		{ "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow }, { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow },
		{ "space", KeyCode.Space }, { "r", KeyCode.R }, { "escape", KeyCode.Escape }
	};

	public readonly GUIManger gui;
	public readonly LevelModel model;
	private readonly GameObject[] roots;
	/// <summary>
	/// Keyed by tile name plus "(Clone)", because the board holds Instantiate copies of the prefabs
	/// and Side finds a tile's symbol by its copy's name.
	/// </summary>
	private readonly Dictionary<string, char> symbols = new Dictionary<string, char>();

	public Scene()
	{
		var camera = new GameObject("camera");
		var menu = new GameObject("menu");
		gui = menu.AddComponent<GUIManger>();
		gui.selectLevelPanel = Child(menu, "selectLevelPanel").AddComponent<dfPanel>();
		gui.helpText = Child(menu, "helpText").AddComponent<dfRichTextLabel>();
		for (int n = 1; n <= 10; n++)
		{
			GameObject button = Child(gui.selectLevelPanel.gameObject, "level" + n + "Button");
			// Each button object is named after its GUIManger field, so the same string creates
			// the child and finds the field to set by reflection.
			typeof(GUIManger).GetField(button.name).SetValue(gui, button.AddComponent<dfButton>());
		}

		var level = new GameObject("level");
		model = level.AddComponent<LevelModel>();
		model.mainCamera = camera.AddComponent<Camera>();
		model.levelBoard = Child(level, "levelBoard");
		model.levelBoard.AddComponent<BoardFlipControl>();
		model.levelBoardModel = Child(model.levelBoard, "levelBoardModel", true);
		model.topLevel = Child(model.levelBoard, "topLevel");
		model.bottomLevel = Child(model.levelBoard, "bottomLevel");
		// The bottom side is turned 180 degrees about x, which is why Side and Screen mirror the y
		// axis for it.
		model.bottomLevel.transform.eulerAngles = new Vector3(180, 0, 0);

		// Prefabs lie under an inactive holder, so only their copies get calls.
		var prefabs = new GameObject("prefabs");
		prefabs.SetActive(false);
		model.playerHolderPrefab = Child(prefabs, "player");
		PlayerControl player = model.playerHolderPrefab.AddComponent<PlayerControl>();
		model.playerHolderPrefab.AddComponent<BoardMovementControl>();
		player.topPlayer = Child(model.playerHolderPrefab, "topPlayer", true);
		player.topShadowPlayer = Child(model.playerHolderPrefab, "topShadowPlayer", true);
		player.bottomPlayer = Child(model.playerHolderPrefab, "bottomPlayer", true);
		player.bottomShadowPlayer = Child(model.playerHolderPrefab, "bottomShadowPlayer", true);
		// Only topPlayer and bottomShadowPlayer start with enabled renderers; Screen picks 'P' or
		// 'p' from which of the shown side's pair is enabled.
		player.topShadowPlayer.renderer.enabled = false;
		player.bottomPlayer.renderer.enabled = false;
		model.gravelPrefab = Tile(prefabs, "gravel", '-');
		model.gravelPrefab.AddComponent<Gravel>();
		model.shadowGravelPrefab = Tile(prefabs, "shadowGravel", '~');
		model.stonePrefab = Tile(prefabs, "stone", 'X');
		model.trapPrefab = Tile(prefabs, "trap", 'T');
		model.holePrefab = Tile(prefabs, "hole", 'O');
		model.finishPrefab = Tile(prefabs, "finish", 'F');
		model.keyPrefab = Child(prefabs, "key");
		model.keyPrefab.AddComponent<Key>().keyObject = Child(model.keyPrefab, "keyObject", true);
		model.keyPrefab.AddComponent<BoardMovementControl>();
		model.lockPrefab = Child(prefabs, "lock");
		model.lockPrefab.AddComponent<Lock>().lockObject = Child(model.lockPrefab, "lockObject", true);
		model.doorPrefab = Child(prefabs, "door");
		model.doorPrefab.AddComponent<Door>().doorObject = Child(model.doorPrefab, "doorObject", true);
		roots = new[] { camera, menu, level, prefabs };
	}

	private static GameObject Child(GameObject parent, string name, bool withRenderer = false)
	{
		var child = new GameObject(name);
		child.transform.parent = parent.transform;
		if (withRenderer)
		{
			child.AddComponent<Renderer>();
		}
		return child;
	}

	private GameObject Tile(GameObject parent, string name, char symbol)
	{
		symbols[name + "(Clone)"] = symbol;
		return Child(parent, name, true);
	}

	public dfButton Button(int n) { return (dfButton)typeof(GUIManger).GetField("level" + n + "Button").GetValue(gui); }

	/// <summary>
	/// Finds the player copy under the board, not the prefab, which lies outside levelBoard.
	/// </summary>
	public PlayerControl Player { get { return model.levelBoard.GetComponentsInChildren<PlayerControl>().FirstOrDefault(); } }

	/// <summary>
	/// The side that faces the camera: levelBoard's x angle near 0 shows the top.
	/// </summary>
	public bool ShowingTop { get { return System.Math.Abs(model.levelBoard.transform.eulerAngles.x) < 90; } }

	public void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Engine.RunFrame(FrameTime);
		}
	}

	/// <summary>
	/// Holds the keys for the given frames, then releases them for one frame.
	/// </summary>
	public void Hold(int frames, params KeyCode[] held)
	{
		// Input.EndFrame copies the held set to heldBefore after each frame, so the release frame
		// is what lets the next press of the same key count as newly down.
		Input.SetHeldKeys(held);
		Frames(frames);
		Input.SetHeldKeys();
		Frames(1);
	}

	/// <summary>
	/// A dfGUI button acts only while the menu is shown and the button is enabled.
	/// </summary>
	public void Click(int n)
	{
		// The same two flags that Screen shows decide whether a click reaches GUIManger, so a
		// locked level button does nothing.
		if (gui.selectLevelPanel.IsVisible && Button(n).IsEnabled)
		{
			// DoNotWrapExceptions lets an exception from the level method surface as itself, not
			// as a TargetInvocationException.
			typeof(GUIManger).GetMethod("Level" + n).Invoke(gui, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}

	/// <summary>
	/// Acts on one word, a key held for a frame or a level button clicked, then runs one second.
	/// </summary>
	public bool Word(string word)
	{
		int n;
		KeyCode key;
		if (int.TryParse(word, out n) && n >= 1 && n <= 10)
		{
			Click(n);
		}
		else if (keys.TryGetValue(word, out key))
		{
			Hold(1, key);
		}
		else
		{
			return false;
		}
		// 60 frames of FrameTime make one second, enough for a move or flip to finish before
		// Screen is read.
		Frames(60);
		return true;
	}

	/// <summary>
	/// One side's tiles by [x, y], from the objects whose renderers are enabled; a key covers the
	/// tile under it.
	/// </summary>
	public char[,] Side(bool top)
	{
		int width = model.levelWidth, height = model.levelHeight;
		var cells = new char[width, height];
		foreach (int i in Enumerable.Range(0, width * height))
		{
			cells[i % width, i / width] = '.';
		}
		GameObject side = top ? model.topLevel : model.bottomLevel;
		foreach (Transform tile in side.GetComponentsInChildren<Transform>())
		{
			// Only direct children of the side count. A tile whose renderers are all disabled is
			// treated as gone.
			if (tile.parent != side.transform || !tile.gameObject.GetComponentsInChildren<Renderer>().Any(r => r.enabled))
			{
				continue;
			}
			// For the bottom side y is mirrored, matching its 180 degree turn, so both sides share
			// one [x, y] grid.
			int x = Cell(tile.localPosition.x, width), y = Cell(tile.localPosition.z, height);
			y = top ? y : height - 1 - y;
			Key key = tile.GetComponent<Key>();
			Lock doorLock = tile.GetComponent<Lock>();
			Door door = tile.GetComponent<Door>();
			// Index 1 to 3 picks a letter: keyIndex 2 gives 'g', lockIndex 2 gives 'G' and
			// doorIndex 2 gives '2'. Any other tile uses the symbol saved by Tile.
			char symbol = key ? "rgb"[key.keyIndex - 1] : doorLock ? "RGB"[doorLock.lockIndex - 1] : door ? (char)('0' + door.doorIndex) : symbols[tile.gameObject.name];
			// A key is drawn over whatever tile it stands on. Among the other tiles, the first
			// drawn in the cell keeps it.
			if (key || cells[x, y] == '.')
			{
				cells[x, y] = symbol;
			}
		}
		return cells;
	}

	/// <summary>
	/// Turns a position centred on the board into a cell index: with size 5, position 0 gives
	/// round(0 + 2.5 - 0.5) = 2 and position -2 gives 0.
	/// </summary>
	private static int Cell(float position, int size) { return (int)System.Math.Round(position + size / 2f - 0.5f); }

	public string Screen()
	{
		var text = new StringBuilder();
		if (gui.selectLevelPanel.IsVisible)
		{
			text.AppendLine("Levels (* locked): " + string.Join(" ", Enumerable.Range(1, 10).Select(n => n + (Button(n).IsEnabled ? "" : "*"))));
		}
		// With the level object inactive only the menu line is shown, and the player and board are
		// not read.
		if (!model.gameObject.activeInHierarchy)
		{
			return text.ToString();
		}
		if (gui.helpText.IsVisible)
		{
			text.AppendLine("Arrows walk, space flips the board, r restarts, escape opens the menu; walk onto F to finish.");
		}
		bool top = ShowingTop;
		char[,] cells = Side(top);
		PlayerControl player = Player;
		GameObject shown = top ? player.topPlayer : player.bottomPlayer;
		GameObject shadow = top ? player.topShadowPlayer : player.bottomShadowPlayer;
		if (shown.renderer.enabled || shadow.renderer.enabled)
		{
			Vector3 position = player.transform.localPosition;
			cells[Cell(position.x, model.levelWidth), Cell(position.z, model.levelHeight)] = shown.renderer.enabled ? 'P' : 'p';
		}
		// The saved "level" value counts from 0, so it is shown plus one.
		text.AppendLine("Level " + (PlayerPrefs.GetInt("level") + 1) + ", " + (top ? "top" : "bottom") + " side:");
		for (int row = 0; row < model.levelHeight; row++)
		{
			// The top side prints the highest y first. The bottom side prints y from 0, so each
			// shows as seen from its own face.
			int y = top ? model.levelHeight - 1 - row : row;
			text.AppendLine(new string(Enumerable.Range(0, model.levelWidth).Select(x => cells[x, y]).ToArray()));
		}
		return text.ToString();
	}

	public void Dispose()
	{
		foreach (GameObject root in roots)
		{
			Object.Destroy(root);
		}
	}
}
