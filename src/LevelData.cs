/*
 * Reads the saved "level" preference, picks one of the hard-coded layout strings, and sets the
 * grid width and height through ref parameters. LevelCount returns a fixed number that must stay
 * in step with the branches here.
 */
using UnityEngine;

public class LevelData {
	public LevelData() {

	}

	/// <summary>
	/// Both ref parameters are assigned on every path before the string is returned.
	/// </summary>
	public static string LevelDataForCurrentLevel(ref int levelWidth, ref int levelHeight) {
		// With no saved "level" key, level stays 0 and the first layout loads.
		int level = 0;
		if (PlayerPrefs.HasKey("level")) {
			level = PlayerPrefs.GetInt("level");
		}
		if (level == 0) {
			levelWidth = 5;
			levelHeight = 5;
			return "F...O.....XXXXX.....O...P....O.....XX.XX.....O...P";						
		} else if (level == 1) {
			levelWidth = 9;
			levelHeight = 9;
			return "P.....XXXXXXXX.XXX..........XXXXXXX.OXXXXXXXOXX..XF.XX.X..X..X.....X......O.X.O......X........X........X........X....O...X...O....XXXXX....................O...O..";
		} else if (level == 2) {
			levelWidth = 7;
			levelHeight= 7;
			return "...F..........XX---XXXX...XXXX---XX.......O..P.................XX...XXXX---XXXX...XX.......O......";
		} else if (level == 3) {
			levelWidth = 6;
			levelHeight= 6;
			return "..T....TPT.O..T...-----------F------...X.......OXX.XXX..................";
		} else if (level == 4) {
			levelWidth = 7;
			levelHeight= 7;
			return "...F........................XXX1XXX......O...P...........r...R........XXX2XXX..........g..OG......";
		} else if (level == 5) {
			levelWidth = 10;
			levelHeight= 10;
			return "------------F-..r...----..O..X----.....R----XX--------XX--------------TT..------OTTT---O..TT..---..P...-.........1.T.......---OTT.---XXXX--.--........--..--------..------..----....O......O....----....";
		} else {
			// Any level above 5, or any negative level, falls through to this 10x10 layout.
			levelWidth = 10;
			levelHeight= 10;
			return "-----------..TTT...--.P....1.--........--......r.--.O....R.--....---.--....-F-.--..XXX--.----------------------........--........--........--........--.O......--........--X.......--X.......-----------";						
		}
	}

	/// <summary>
	/// Seven matches levels 0 to 6, where 6 is the final else branch; adding a branch means raising
	/// this count.
	/// </summary>
	public static int LevelCount() {
		// Levels are defined in LevelDataForCurrentLevel()
		return 7;
	}
}
