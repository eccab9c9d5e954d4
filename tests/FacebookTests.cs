using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Cynelor.Treenet;
using Cynelor.Treenet.Interface;
using Facebook;
using UnityEngine;
using Xunit;

// Issue 7: FBManager with the Facebook stand-in's test user (fb-testusers.json) and friends.
public class FacebookTests
{
    const string Scope = "public_profile,user_friends,email,publish_actions";
    /// <summary>
    /// Facebook ID of Jun Wang, the first friend GetFriendData offers for invites; GetFriendName
    /// gives empty for it, and invites to this friend carry it as friendfbid.
    /// </summary>
    const string Jun = "100000000000004";

    public FacebookTests()
    {
        EngineLoop.Reset();
    }

    // FBManager starts (FB.Init), then the login the game asks for (UpdatePlayerDataResult.LoginFB).
    static FBManager LogIn()
    {
        FBManager fb = UnitySingleton<FBManager>.Instance;
        EngineLoop.Run(2);
        FB.Login(Scope, fb.LoginCallback);
        // Login completes over several frames; RunUntil's result is asserted so a login that never
        // sets UserID fails here rather than in the caller.
        Assert.True(EngineLoop.RunUntil(() => fb.UserID != string.Empty));
        return fb;
    }

    // The requests ServerRequest has queued for the game server.
    static List<Dictionary<string, object>> Queued(string cmd)
    {
        // Reads the private _queue field by reflection; if the field is renamed, GetField returns
        // null and this line throws NullReferenceException.
        var queue = (Queue<INetCmd>)typeof(ServerRequest).GetField("_queue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ServerRequest.Instance);
        // Each queued command's bytes are decoded as UTF-8 JSON; only those whose cmd equals the
        // argument are kept, and their pl payloads are returned in queue order, e.g. one login
        // gives one payload with a token key.
        return queue.Select(c => (Dictionary<string, object>)MiniJSON.Json.Deserialize(Encoding.UTF8.GetString(c.GetBytes())))
            .Where(r => (string)r["cmd"] == cmd).Select(r => (Dictionary<string, object>)r["pl"]).ToList();
    }

    // The server's login reply gives the friends invited so far.
    static void InvitedBefore(params object[] ids)
    {
        GameManager gm = GameManager.Instance;
        EngineLoop.Run(1);
        // Passing no ids gives an empty InvitedFriends list, so no friend counts as invited
        // before; the ids are boxed objects in a List<object>.
        gm.UpdatePlayerData(new Dictionary<string, object> { { "InvitedFriends", ids.ToList() } });
    }

    [Fact]
    public void Login_ReadsProfileAndLogsIntoGameServerWithFacebookToken()
    {
        FBManager fb = LogIn();
        Assert.Equal("Tess", fb.Username);
        Assert.Equal("100000000000001", fb.UserID);
        Assert.Equal("local-fb-token-100000000000001", Assert.Single(Queued("login"))["token"]);
    }

    [Fact]
    public void CancelledLogin_LeavesPlayerLoggedOutWithLoadingHidden()
    {
        string file = Path.Combine(Path.GetTempPath(), "fb-testusers-cancel.json");
        // Copies the shipped test-user file with every "accept" replaced by "cancel" and points
        // FB_TESTUSERS_FILE at the copy; the finally block clears it so later tests read the
        // shipped file.
        File.WriteAllText(file, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "fb-testusers.json")).Replace("\"accept\"", "\"cancel\""));
        Environment.SetEnvironmentVariable("FB_TESTUSERS_FILE", file);
        try
        {
            FBManager fb = UnitySingleton<FBManager>.Instance;
            EngineLoop.Run(2);
            FB.Login(Scope, fb.LoginCallback);
            // Time.timeScale is 0 while a Facebook dialog is open (see
            // FacebookDialog_PausesGameUntilClosed), so waiting for 1 waits for the login dialog
            // to close; two more frames pass before the checks.
            Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 1f));
            EngineLoop.Run(2);
            Assert.False(FB.IsLoggedIn);
            Assert.Equal(string.Empty, fb.Username);
            Assert.False(SharedMsgUI.Instance.IsLoading);
            Assert.Empty(Queued("login"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("FB_TESTUSERS_FILE", null);
        }
    }

    // The profile request fails each time (the session's token no longer valid): FBManager gives up, loading hidden.
    [Fact]
    public void FailingProfileRequest_GivesUpAndHidesLoading()
    {
        FBManager fb = UnitySingleton<FBManager>.Instance;
        EngineLoop.Run(2);
        // Calls the private OnLoggedIn directly with no FB.Login before it, so the profile request
        // runs without a session; if the method is renamed, GetMethod returns null and Invoke
        // throws.
        typeof(FBManager).GetMethod("OnLoggedIn", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fb, null);
        EngineLoop.Run(20);
        Assert.False(SharedMsgUI.Instance.IsLoading);
    }

    [Fact]
    public void OwnPicture_IsDownloadedAfterLogin()
    {
        FBManager fb = LogIn();
        Assert.True(EngineLoop.RunUntil(() => fb.UserTexture != null));
    }

    [Fact]
    public void FriendData_ForUi()
    {
        FBManager fb = LogIn();
        Assert.Equal("Kai", fb.GetFriendName("100000000000002"));
        Assert.EndsWith("fb-pictures/friend.png", fb.GetFriendImgUrl("100000000000003"));
        Assert.Equal(string.Empty, fb.GetFriendName(Jun));
        List<FriendInviteData> invitable = fb.GetFriendData();
        // Only the friends not in the app are offered, in this order and numbered from 1; their
        // count matches FriendsNotInApp.
        Assert.Equal(new[] { "Jun Wang", "Ann Hsu" }, invitable.Select(f => f.Name));
        Assert.Equal(new uint[] { 1, 2 }, invitable.Select(f => f.Num));
        Assert.Equal(2, fb.FriendsNotInApp.Count);
    }

    [Fact]
    public void InviteFriend_SendsAppRequestThenInviteToServerAndCachesName()
    {
        FBManager fb = LogIn();
        InvitedBefore();
        FriendInviteDisplayer row = new GameObject("row").AddComponent<FriendInviteDisplayer>();
        row.InviteButton = new GameObject("invite").AddComponent<UIButton>();
        row.Data = fb.GetFriendData()[0];
        row.OnInviteClicked();
        Assert.True(EngineLoop.RunUntil(() => PlayerPrefs.GetString("invited-names").Contains("Jun Wang")));
        Assert.Equal(Jun, Assert.Single(Queued("invitefriend"))["friendfbid"]);
        Assert.True(row.InviteButton.isEnabled);
    }

    [Fact]
    public void InviteFriend_AlreadyInvitedIsRefusedLocally()
    {
        FBManager fb = LogIn();
        // The server's list already holds Jun, so the click is refused before anything is sent:
        // the button ends disabled and the shared message is shown.
        InvitedBefore(Jun);
        FriendInviteDisplayer row = new GameObject("row").AddComponent<FriendInviteDisplayer>();
        row.InviteButton = new GameObject("invite").AddComponent<UIButton>();
        row.Data = fb.GetFriendData()[0];
        row.OnInviteClicked();
        Assert.True(EngineLoop.RunUntil(() => !row.InviteButton.isEnabled));
        Assert.Equal("This friend has been invited before!!", SharedMsgUI.Instance.Message);
        Assert.Empty(Queued("invitefriend"));
    }

    [Fact]
    public void Challenge_WithoutChosenFriend_SendsGenericInvite()
    {
        FBManager fb = LogIn();
        InvitedBefore();
        fb.OnChallengeClicked();
        Assert.True(EngineLoop.RunUntil(() => Queued("invitefriend").Count > 0));
        Assert.Equal(Jun, Queued("invitefriend")[0]["friendfbid"]);
    }

    [Fact]
    public void FacebookDialog_PausesGameUntilClosed()
    {
        FBManager fb = LogIn();
        InvitedBefore();
        fb.InviteFriendById(fb.GetFriendData()[1].ID);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 1f));
    }
}
