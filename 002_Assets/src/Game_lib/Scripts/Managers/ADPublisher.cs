/*
 * Initializes Unity Ads once, in the static constructor before first use, and shows rewarded
 * videos from the rewardedVideo placement, passing the result to the callback.
 */
using System;
using UnityEngine.Advertisements;

// Rewarded video ads through Unity Ads.
public static class ADPublisher
{
	public const string GameId = "YOUR_UNITYADS_GAME_ID";
	public const string RewardedZone = "rewardedVideo";

	static ADPublisher()
	{
		Advertisement.Initialize(GameId);
	}

	public static bool IsReady { get { return Advertisement.IsReady(RewardedZone); } }

	public static void ShowRewardedAD(Action<ShowResult> onDone)
	{
		Advertisement.Show(RewardedZone, new ShowOptions { resultCallback = onDone });
	}
}
