using UnityEngine;

// The race result panel; ShareButtonClicked asks for a Facebook post once the result is saved.
public class LevelCompleteUI : MonoBehaviour
{
	public static bool ShareButtonClicked;
}
