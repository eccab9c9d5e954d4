using System.Collections.Generic;
using UnityEngine;

// The global ranking page: the top scores and the rows around the player, from GameManager's cache.
public class GlobalRankingUI : MonoBehaviour
{
	public List<object> TopScores = new List<object>();
	public Dictionary<string, object> MyRank = new Dictionary<string, object>();

	public void RefreshRankPage()
	{
		TopScores = UnitySingleton<GameManager>.Instance.TopGlobalPlayerScores;
		MyRank = UnitySingleton<GameManager>.Instance.MyRankAndScore;
	}
}
