/*
 * Stores the old and new account levels passed to UpdateDate for the panel.
 */
using UnityEngine;

// The account level-up panel.
public class AccountLevelUpUI : MonoBehaviour
{
	public byte OldLevel;
	public byte NewLevel;

	public void UpdateDate(byte oldLevel, byte newLevel)
	{
		OldLevel = oldLevel;
		NewLevel = newLevel;
	}
}
