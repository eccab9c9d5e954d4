using UnityEngine;

// Battle formulas against the stage boss.
public static class GameFormula
{
	// Elements 0-2 beat each other in a ring (0 beats 1, 1 beats 2, 2 beats 0): +50% on a win, -50% on a loss.
	public static float GetElementAttackBonus(int attackerElement, int defenderElement)
	{
		if (attackerElement < 0 || attackerElement > 2 || defenderElement < 0 || defenderElement > 2)
			return 0f;
		if ((attackerElement + 1) % 3 == defenderElement)
			return 0.5f;
		if ((defenderElement + 1) % 3 == attackerElement)
			return -0.5f;
		return 0f;
	}

	// Attack scaled by 5% per level of difference (between half and double), less defence; at least 1.
	public static int DamagValue(float attackerLV, float atk, float defenderLV, float def)
	{
		float rate = Mathf.Clamp(1f + (attackerLV - defenderLV) * 0.05f, 0.5f, 2f);
		return Mathf.Max(1, Mathf.CeilToInt(atk * rate - def));
	}
}
