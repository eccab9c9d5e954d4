using UnityEngine;

// Shows a character or skateboard after it was bought or levelled up.
public class CharacterUpgradeUI : MonoBehaviour
{
	public Character Character;
	public Skateboard Skateboard;

	public void ShowData(Character character)
	{
		Character = character;
		Skateboard = null;
		gameObject.SetActive(character != null);
	}

	public void ShowData(Skateboard skateboard)
	{
		Character = null;
		Skateboard = skateboard;
		gameObject.SetActive(skateboard != null);
	}
}
