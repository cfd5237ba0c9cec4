/*
 * xUnit tests build a fresh Scene for each test and drive it with frames, held keys, level clicks
 * and words, as the example program does. The constructor removes the saved level and progress so
 * that every test starts unsaved. Parallel runs are off because Engine, Input and PlayerPrefs are
 * static and the prefs file is shared. Start, Play and AssertPlayerAt wrap the common steps. The
 * last test runs the built program twice in a temporary folder to check that progress survives a
 * new process.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the scene as the example does and drives it with frames, keys and clicks.
/// </summary>
public class GameTests : System.IDisposable
{
	/// <summary>
	/// Word lists for Play. The level 1 list ends on its finish, which
	/// FinishingALevelBuildsTheNextAndSavesProgress relies on.
	/// </summary>
	private const string Level1Solution = "left left left left right right down down down right right down left left left left";
	private const string Level7Solution = "down down down right right right right up down left left left left right right right right down down";
	private readonly Scene scene;

	public GameTests()
	{
		// Each DeleteKey rewrites PlayerPrefs.txt, so a run left over from an earlier test cannot
		// leak in.
		PlayerPrefs.DeleteKey("level");
		PlayerPrefs.DeleteKey("progress");
		scene = new Scene();
	}

	public void Dispose() { scene.Dispose(); }

	private LevelModel Model { get { return scene.model; } }

	/// <summary>
	/// Opens the menu with the given progress saved, then clicks the level.
	/// </summary>
	private void Start(int level, int progress = 0)
	{
		PlayerPrefs.SetInt("progress", progress);
		// One frame lets new behaviours receive Start. ShowMenu then reads the progress just
		// saved, so the buttons match it before the click.
		scene.Frames(1);
		scene.gui.ShowMenu();
		scene.Word(level.ToString());
	}

	private void Play(string words)
	{
		foreach (string word in words.Split(' '))
		{
			scene.Word(word);
		}
	}

	private void AssertPlayerAt(int x, int y, bool onTop = true)
	{
		// Comparing one tuple reports x, y and side together when the check fails.
		Assert.Equal((x, y, onTop), (Model.playerPosX, Model.playerPosY, Model.playerOnTop));
	}

	/// <summary>
	/// A visible panel alone is not enough: the level object must also be inactive.
	/// </summary>
	private bool MenuShown { get { return scene.gui.selectLevelPanel.IsVisible && !Model.gameObject.activeInHierarchy; } }

	[Fact]
	public void MenuAtStartOpensTheSavedProgress()
	{
		scene.Frames(1);
		Assert.True(MenuShown);
		Assert.False(scene.gui.helpText.IsVisible);
		Assert.Equal(new[] { true, false }, new[] { scene.Button(1).IsEnabled, scene.Button(2).IsEnabled });

		PlayerPrefs.SetInt("progress", 3);
		scene.gui.ShowMenu();
		// Progress 3 opens buttons 1 to 4, so progress n opens n + 1 levels.
		Assert.Equal(new[] { true, true, true, true, false }, Enumerable.Range(1, 5).Select(n => scene.Button(n).IsEnabled));
	}

	[Fact]
	public void ChoosingALevelBuildsItAndALockedButtonDoesNothing()
	{
		Start(6, progress: 4);
		// With progress 4, button 6 is locked, so the click leaves the menu up.
		Assert.True(MenuShown);

		scene.Word("5");
		// Button 5 saves level 4, because the saved level counts from 0.
		Assert.Equal(4, PlayerPrefs.GetInt("level"));
		Assert.False(scene.gui.selectLevelPanel.IsVisible);
		Assert.True(scene.gui.helpText.IsVisible);
		Assert.True(Model.gameObject.activeInHierarchy);
		AssertPlayerAt(3, 0);
		Vector3 scale = Model.levelBoardModel.transform.localScale;
		Assert.Equal((7f, 7f), (scale.x, scale.z));
		// The expected height is 10 * 0.7 / tan(pi / 6), where pi / 6 is half of the camera's 60
		// degree field of view.
		Assert.Equal(10 * 0.7 / System.Math.Tan(System.Math.PI / 6), Model.mainCamera.transform.position.y, 3);

		Key green = Model.bottomLevel.GetComponentsInChildren<Key>().Single(k => k.keyIndex == 2);
		Assert.Equal((2, 0, 0), (green.door.doorIndex, green.doorLock.posX, green.doorLock.posY));
		Assert.Same(green, green.door.doorKey);
		Assert.Same(green, green.doorLock.doorKey);
		Assert.Equal(1f, green.keyObject.renderer.material.color.g);
		Assert.Equal(1f, green.door.doorObject.renderer.material.color.g);
		Assert.Equal(0f, green.door.doorObject.renderer.material.color.r);
	}

	[Fact]
	public void EveryLayoutBuildsBothSidesWithShadowGravel()
	{
		for (int level = 1; level <= LevelData.LevelCount(); level++)
		{
			Start(level, progress: 9);
			int width = 0, height = 0;
			string data = LevelData.LevelDataForCurrentLevel(ref width, ref height);
			foreach (bool top in new[] { true, false })
			{
				char[,] cells = scene.Side(top);
				for (int i = 0; i < width * height; i++)
				{
					// Level data lists rows from the top row down, the top side's cells first and
					// then the bottom's, so y is flipped against the grid from Side.
					int x = i % width, y = height - 1 - i / width;
					char here = data[top ? i : i + width * height], other = data[top ? i + width * height : i];
					// The player's start cell shows '.', since Side draws no player. An empty cell
					// over gravel on the other side should show '~'.
					char expected = here == 'P' ? '.' : here == '.' && other == '-' ? '~' : here;
					Assert.True(expected == cells[x, y], "level " + level + (top ? " top " : " bottom ") + x + "," + y);
				}
			}
		}
	}

	[Fact]
	public void WalkingMovesOneCell()
	{
		Start(1);
		scene.Word("left");
		AssertPlayerAt(3, 0);
		Assert.Equal(1f, scene.Player.transform.localPosition.x, 3);
		scene.Word("up");
		AssertPlayerAt(3, 1);
	}

	[Fact]
	public void StepsAreRefusedByEdgeStoneGravelLockedDoorAndAStuckKey()
	{
		Start(1);
		Play("right up up");
		AssertPlayerAt(4, 1);

		Start(3, progress: 9);
		Play("up up");
		AssertPlayerAt(3, 1);

		Start(5, progress: 9);
		Play("up up");
		AssertPlayerAt(3, 1);

		Start(7, progress: 9);
		Play("down down right right right right right right");
		// The last right presses against the red key, which stays at (8, 5), so the player stops
		// at (7, 5).
		AssertPlayerAt(7, 5);
		Key red = Model.topLevel.GetComponentsInChildren<Key>().Single();
		Assert.Equal((8, 5), (red.posX, red.posY));
	}

	[Fact]
	public void ArrowsHeldWhenALevelStartsMustBeReleasedFirst()
	{
		PlayerPrefs.SetInt("progress", 0);
		scene.Frames(1);
		// The frame before has no keys held, so the first of the next 60 frames reports Left as
		// newly down. The player still stays at (4, 0), so the game itself waits for a release.
		Input.SetHeldKeys(KeyCode.LeftArrow);
		scene.Click(1);
		scene.Frames(60);
		AssertPlayerAt(4, 0);
		Input.SetHeldKeys();
		scene.Frames(1);
		scene.Word("left");
		AssertPlayerAt(3, 0);
	}

	[Fact]
	public void AHeldArrowRepeatsAfterTheDelayAndAnotherMovesAtOnce()
	{
		Start(1);
		Input.SetHeldKeys(KeyCode.LeftArrow);
		// After 20 frames, a third of a second, only the first step has happened. By 40 frames the
		// held arrow has repeated once.
		scene.Frames(20);
		AssertPlayerAt(3, 0);
		scene.Frames(20);
		AssertPlayerAt(2, 0);
		Input.SetHeldKeys(KeyCode.UpArrow);
		scene.Frames(1);
		// Clears the keys for later frames only; the check below already sees the up step from the
		// one frame run.
		Input.SetHeldKeys();
		AssertPlayerAt(2, 1);
	}

	[Fact]
	public void AHoleDropsThePlayerAndFlipsTheBoardWhereUpAndDownAreMirrored()
	{
		Start(1);
		Play("left left left left");
		AssertPlayerAt(0, 0, onTop: false);
		Assert.False(scene.ShowingTop);
		PlayerControl player = scene.Player;
		Assert.Equal(new[] { false, true, true, false }, new[] { player.topPlayer, player.bottomPlayer, player.topShadowPlayer, player.bottomShadowPlayer }.Select(m => m.renderer.enabled));

		// On the bottom side, up cannot leave row 0 and down moves to row 1, the reverse of the
		// top.
		scene.Word("up");
		AssertPlayerAt(0, 0, onTop: false);
		scene.Word("down");
		AssertPlayerAt(0, 1, onTop: false);
	}

	[Fact]
	public void GravelCrumblesAndTrapsTurnToStoneForThePlayerAndAPushedKey()
	{
		Start(3, progress: 9);
		// Cell (2, 2) holds gravel on top and shadow gravel under it. After the walk both are
		// empty.
		Assert.Equal(('-', '~'), (scene.Side(true)[2, 2], scene.Side(false)[2, 2]));
		Play("left left left right right down down");
		AssertPlayerAt(2, 2, onTop: false);
		Assert.Equal(('.', '.'), (scene.Side(true)[2, 2], scene.Side(false)[2, 2]));

		Start(4, progress: 9);
		scene.Word("left");
		Assert.Equal(('.', 'X'), (scene.Side(true)[1, 4], scene.Side(false)[1, 4]));

		Start(7, progress: 9);
		Play("down right right right right right right down left left left down left up up up");
		// The pushed key ends on a trap: the key is drawn on top and the cell below turns to
		// stone.
		Assert.Equal(('r', 'X'), (scene.Side(true)[4, 8], scene.Side(false)[4, 8]));
		Assert.Equal('T', scene.Side(true)[5, 8]);
	}

	[Fact]
	public void AKeyOnItsLockOpensItsDoor()
	{
		Start(7, progress: 9);
		Assert.Equal('1', scene.Side(true)[7, 7]);
		Play("down right right right right right down");
		Assert.Equal('.', scene.Side(true)[7, 7]);
		Play("up up");
		AssertPlayerAt(7, 7);
	}

	[Fact]
	public void FinishingALevelBuildsTheNextAndSavesProgress()
	{
		Start(1);
		Play(Level1Solution);
		// Saved level 1 is the second level. Progress also becomes 1.
		Assert.Equal((1, 1), (PlayerPrefs.GetInt("level"), PlayerPrefs.GetInt("progress")));
		AssertPlayerAt(0, 8);
		Assert.Equal('O', scene.Side(true)[0, 4]);
	}

	[Fact]
	public void FinishingTheLastLevelReturnsToTheMenuWithItsButtonOpen()
	{
		Start(6, progress: 5);
		Assert.False(scene.Button(7).IsEnabled);
		// Calls FinishLevel directly to skip playing level 6.
		Model.FinishLevel();
		scene.Frames(60);
		Assert.Equal((6, 6), (PlayerPrefs.GetInt("level"), PlayerPrefs.GetInt("progress")));
		AssertPlayerAt(2, 7);

		Play(Level7Solution);
		Assert.True(MenuShown);
		Assert.True(scene.Button(7).IsEnabled);
		Assert.False(scene.Button(8).IsEnabled);
	}

	[Fact]
	public void SpaceFlipsTheBoardRRestartsAndEscapeOpensTheMenu()
	{
		Start(1);
		scene.Word("space");
		Assert.False(scene.ShowingTop);
		scene.Word("left");
		AssertPlayerAt(4, 0);
		Play("space left");
		Assert.True(scene.ShowingTop);
		AssertPlayerAt(3, 0);

		scene.Word("r");
		AssertPlayerAt(4, 0);
		scene.Word("escape");
		Assert.True(MenuShown);
		Assert.False(scene.gui.helpText.IsVisible);
	}

	[Fact]
	public void AFlipReversedMidwayTurnsBackFromItsAngle()
	{
		Start(1);
		// Six frames of space leave the board partway through its flip. A second press turns it
		// back from that angle, and after a second it rests at 0 with walking working again.
		scene.Hold(6, KeyCode.Space);
		float angle = Model.levelBoard.transform.eulerAngles.x;
		Assert.InRange(angle, 10f, 170f);
		scene.Hold(1, KeyCode.Space);
		Assert.InRange(Model.levelBoard.transform.eulerAngles.x, 1f, angle);
		scene.Frames(60);
		Assert.Equal(0f, Model.levelBoard.transform.eulerAngles.x);
		scene.Word("left");
		AssertPlayerAt(3, 0);
	}

	[Fact]
	public void SavedProgressLastsToTheNextRun()
	{
		// The child process runs in this folder, so its PlayerPrefs.txt is written here. "3*"
		// shows that level 2 opened while level 3 is still locked.
		string folder = Directory.CreateTempSubdirectory().FullName;
		Run(folder, "1 " + Level1Solution);
		Assert.StartsWith("Levels (* locked): 1 2 3* ", Run(folder, ""));
		Directory.Delete(folder, true);
	}

	private static string Run(string folder, string input)
	{
		// Starts dotnet on the assembly that holds Scene, that is, the example program.
		var start = new ProcessStartInfo("dotnet", typeof(Scene).Assembly.Location)
		{
			WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true
		};
		using (Process process = Process.Start(start))
		{
			process.StandardInput.WriteLine(input);
			// Closing input makes ReadLine return null, ending the program's loop so ReadToEnd can
			// finish.
			process.StandardInput.Close();
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return output;
		}
	}
}
