/*
 * Level-select menu with a static instance, set in Awake and cleared in OnDestroy. ShowMenu hides
 * the level and unlocks buttons from the saved progress. Each LevelN method starts the matching
 * zero-based level.
 */
using UnityEngine;

public class GUIManger : MonoBehaviour {

	private static GUIManger instance;
	public static GUIManger Instance {
		get {
			return instance;
		}
	}

	void Awake(){
		instance = this;
	}
	
	void OnDestroy(){
		instance = null;
	}
	
	void Start () {
		ShowMenu();
	}
	
	void Update () {
	
	}

	private void StartLevel(int level){
		// The chosen zero-based level index is saved before the level is shown and restarted.
		PlayerPrefs.SetInt("level",level);
		selectLevelPanel.Hide();
		helpText.Show();
		LevelModel.Instance.ShowLevel(true);
		LevelModel.Instance.RestartLevel();
	}

	public void ShowMenu(){
		helpText.Hide();
		selectLevelPanel.Show();
		LevelModel.Instance.ShowLevel(false);
		int progress = 0;
		// With no saved progress, only level 1 stays enabled.
		if(PlayerPrefs.HasKey("progress")){
			progress = PlayerPrefs.GetInt("progress");
		}
		
		// Button N is enabled when progress exceeds N-2. For example, progress 3 enables levels 2
		// to 4. Level 1 is never disabled here.
		level2Button.IsEnabled = progress > 0;
		level3Button.IsEnabled = progress > 1;
		level4Button.IsEnabled = progress > 2;
		level5Button.IsEnabled = progress > 3;
		level6Button.IsEnabled = progress > 4;
		level7Button.IsEnabled = progress > 5;
		level8Button.IsEnabled = progress > 6;
		level9Button.IsEnabled = progress > 7;
		level10Button.IsEnabled = progress > 8;
	}

	public void Level1(){ StartLevel(0); }
	public void Level2(){ StartLevel(1); }
	public void Level3(){ StartLevel(2); }
	public void Level4(){ StartLevel(3); }
	public void Level5(){ StartLevel(4); }
	public void Level6(){ StartLevel(5); }
	public void Level7(){ StartLevel(6); }
	public void Level8(){ StartLevel(7); }
	public void Level9(){ StartLevel(8); }
	public void Level10(){ StartLevel(9); }

	public void FadeInOut(){
		
	}

	public dfPanel selectLevelPanel;
	public dfRichTextLabel helpText;

	public dfButton level1Button, level2Button, level3Button, level4Button, level5Button, 
		level6Button, level7Button, level8Button, level9Button, level10Button;
}
