using UnityEngine;

// Runs the first-time tutorial: a new player is sent to the tutorial level; ending it marks it done.
public class TutorialManager : UnitySingleton<TutorialManager>
{
	public bool IsInTutorial { get; private set; }

	public void StartTutorial()
	{
		IsInTutorial = true;
		UnitySingleton<GameManager>.Instance.ChangeToScene(UnitySingleton<GameManager>.Instance.TutorialLevelName);
	}

	public void EndTutorial()
	{
		IsInTutorial = false;
		PlayerPrefs.SetInt("tutorial_done", 1);
	}
}
