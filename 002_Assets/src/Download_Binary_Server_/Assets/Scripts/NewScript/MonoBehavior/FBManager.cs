/*
 * Wraps the Facebook SDK: initialisation, loading the logged-in user's name, id and picture,
 * building friend lists, and sending app requests. Start calls FB.Init. Once the user is logged
 * in, OnLoggedIn issues one Graph query for profile and friends and a separate picture lookup,
 * each limited to three attempts, and checkIfUserDataReady marks loading done once both have
 * returned. Friends not using the app become FriendInviteData for inviting, while friends using it
 * are cached by id for name and picture lookups. Sent invites are reported to ServerRequest, and
 * the invited friend's name is stored in PlayerPrefs through GameManager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using Facebook.MiniJSON;


public class FBManager : UnitySingleton<FBManager>
{
    private delegate void LoadPictureCallback (Texture texture);
	
	enum LoadingState {
		WAITING_FOR_INIT,
		WAITING_FOR_INITIAL_PLAYER_DATA, 
		DONE
	}
	
	/// <summary>
	/// Only reaches WAITING_FOR_INITIAL_PLAYER_DATA when SetInit finds the user already logged in;
	/// a later login through LoginCallback leaves it unchanged.
	/// </summary>
	private LoadingState loadingState;
	
	private bool haveUserPicture;
    private List<FriendInviteData> friendDataList = new List<FriendInviteData>();
    
    private Dictionary<string, FriendsInfo> cacheFriendInfo = new Dictionary<string, FriendsInfo>();
    /// <summary>
    /// Requests, in one call, the user's id and first name, in-app friends and invitable friends,
    /// each with a 128 by 128 picture.
    /// </summary>
    private string meQueryString = "/v2.2/me?fields=id,first_name,friends.fields(first_name,id,picture.width(128).height(128)),invitable_friends.limit(1000).fields(name,id,picture.width(128).height(128))";
	
    public string Username=string.Empty;
	public string UserID = string.Empty;
	public Texture UserTexture;
    private List<object> friendsNotInApp;
	private List<object> friendsInApp;
	private Dictionary<string, string> profile;
	/// <summary>
	/// Attempt counters for the two login requests, reset in OnLoggedIn.
	/// </summary>
	private int profileTries, pictureTries;
    private string FriendID;

	
	void Start () {
        // The loading indicator stays up until SetInit runs.
        SharedMsgUI.Instance.ShowLoading(true);
        FB.Init(this.SetInit, this.OnHideUnity);
	}
    public void Init() {
        this.SetInit();
    }

	private struct FriendsInfo
	{
		public string Name;
		public string ImgUrl;
	}

	
	void Update () {
	}
	
	void SetInit () {
		Debug.Log("SetInit");
        SharedMsgUI.Instance.ShowLoading(false);
		if(FB.IsLoggedIn) {
			Debug.Log("Already logged in");
			OnLoggedIn();
			loadingState = LoadingState.WAITING_FOR_INITIAL_PLAYER_DATA;
		} else {
			loadingState = LoadingState.DONE;
		}
	}


	void OnHideUnity (bool isGameShown) {
		Debug.Log("OnHideUnity");
		if (!isGameShown) {
			// Pauses game time while the SDK overlay hides the game and restores normal speed when
			// the game is shown again.
			Time.timeScale = 0;
		} else {
			Time.timeScale = 1;
		}
	}
	
	public void LoginCallback (FBResult result) {
		Debug.Log("LoginCallback");
		if (FB.IsLoggedIn) {
			OnLoggedIn();
		}
		
	}
	
	void OnLoggedIn () {
		Debug.Log("Logged in. ID: " + FB.UserId);
        SharedMsgUI.Instance.ShowLoading(true);
		profileTries = pictureTries = 0;
		FB.API(this.meQueryString, HttpMethod.GET, this.APICallback);
		// Both requests run at once. Whichever completes second finds the other's data ready, and
		// checkIfUserDataReady then finishes loading.
		LoadPictureAPI(Util.GetPictureURL("me", 128, 128), MyPictureCallback);
	}

	void APICallback (FBResult result) {
		Debug.Log("APICallback");
        SharedMsgUI.Instance.ShowLoading(false);
		if (result.Error != null)
		{
			Debug.LogError(result.Error);
			// profileTries goes 1, 2, 3 on successive errors, so the query is sent at most three
			// times before handling stops with the indicator hidden.
			if (++profileTries < 3)
			{
				SharedMsgUI.Instance.ShowLoading(true);
				FB.API(this.meQueryString, HttpMethod.GET, this.APICallback);
			}
			return;
		}
		
		profile = Util.DeserializeJSONProfile(result.Text);
        this.Username = profile["first_name"];
		this.UserID = profile["id"];
		friendsNotInApp = Util.DeserializeJSONFriendsNotInApp(result.Text);
        friendsInApp = Util.DeserializeJSONFriendsInApp(result.Text);
             
        this.initFriendData();

		// FBLogin is called only after Username and UserID have been filled from this response.
		checkIfUserDataReady();
        UnitySingleton<ServerRequest>.Instance.FBLogin();
	}

    private void initFriendData()
    {
        // Both collections are rebuilt from scratch on every successful profile response.
        this.friendDataList.Clear();
        this.cacheFriendInfo.Clear();
        if (this.friendsNotInApp != null)
        {
            for (int i = 0; i < this.friendsNotInApp.Count; ++i)
            {
                // Each entry must hold id, name and picture.data.url. Invitable friends carry a
                // full name, while in-app friends are read by first_name.
                Dictionary<string, object> one = (Dictionary<string, object>)this.friendsNotInApp[i];
                var id = (string)one["id"];
                var name = (string)one["name"];
                var pic_obj = (Dictionary<string, object>)one["picture"];
                var pic_data = (Dictionary<string, object>)pic_obj["data"];
                var src = (string)pic_data["url"];
                this.friendDataList.Add(new FriendInviteData(id, name, src));
            }
            for (uint i = 0; i < this.friendDataList.Count; ++i)
            {
                // Num is a 1-based position, so the first invitable friend gets 1.
                this.friendDataList[(int)i].Num = i + 1;
            }
        }

        if (this.friendsInApp != null)
        {
            for (int i = 0; i < this.friendsInApp.Count; ++i)
            {
                Dictionary<string, object> one = (Dictionary<string, object>)this.friendsInApp[i];
                var id = (string)one["id"];
                var name = (string)one["first_name"];
                var pic_obj = (Dictionary<string, object>)one["picture"];
                var pic_data = (Dictionary<string, object>)pic_obj["data"];
                var src = (string)pic_data["url"];
                FriendsInfo info;
                info = new FriendsInfo();
                info.Name = name;
                info.ImgUrl = src;

                // Dictionary.Add throws on a repeated key, so each in-app friend id has to appear
                // only once in the response.
                this.cacheFriendInfo.Add(id, info);
            }
        }
    }
	
	public List<object> FriendsNotInApp
	{
		get {
			return this.friendsNotInApp;
		}
	}
    /// <summary>
    /// Only friends already using the app are found; any other id gives an empty string, here and
    /// in GetFriendImgUrl.
    /// </summary>
    public string GetFriendName(string fbid)
    {
        FriendsInfo info;
        string returnValue = string.Empty;
        if (this.cacheFriendInfo.TryGetValue(fbid, out info))
        {
            returnValue = info.Name;
        }
        return returnValue;
    }
    public string GetFriendImgUrl(string fbid)
    {
        FriendsInfo info;
        string returnValue = string.Empty;
        if (this.cacheFriendInfo.TryGetValue(fbid, out info))
        {
            returnValue = info.ImgUrl;
        }
        return returnValue;
    }
	
	void MyPictureCallback (Texture texture) {
		Debug.Log("MyPictureCallback");
		if (texture == null)
		{
			// Uses the same three-attempt limit as the profile query, counted by pictureTries.
			if (++pictureTries < 3)
				LoadPictureAPI(Util.GetPictureURL("me", 128, 128), MyPictureCallback);
			return;
		}
		
		UserTexture = texture;
		haveUserPicture = true;
		
		checkIfUserDataReady();		
	}
	
	void checkIfUserDataReady () {
		Debug.Log("checkIfUserDataReady");
		// Requires the waiting state, a picture and a non-empty name, so it flips to DONE only
		// after both login requests have succeeded.
		if (loadingState == LoadingState.WAITING_FOR_INITIAL_PLAYER_DATA && haveUserPicture && !string.IsNullOrEmpty(this.Username))
		{
            Debug.Log("user data ready");
			loadingState = LoadingState.DONE;
		}	
	}
	
    /// <summary>
    /// Yields until the download finishes, hands the texture to the callback, then disposes the
    /// request.
    /// </summary>
    IEnumerator LoadPictureEnumerator (string url, LoadPictureCallback callback)
	{
		WWW www = new WWW(url);
		yield return www;
		callback(www.texture);
		www.Dispose();
	}
	
	void LoadPictureAPI (string url, LoadPictureCallback callback)
	{
		// The Graph call returns JSON holding the actual picture URL. On an error the callback
		// gets null, which MyPictureCallback treats as a reason to retry.
		FB.API(url, HttpMethod.GET, delegate(FBResult result) {
			if (result.Error != null)
			{
				Debug.LogError(result.Error);
				callback(null);
				return;
			}
			
			string pictureUrl = Util.DeserializePictureURLString(result.Text);
			StartCoroutine(LoadPictureEnumerator(pictureUrl, callback));
		});
	}
	
    public void InviteFriendById(string fbToken)
    {
        string[] invite_ids = new string[1];
        invite_ids[0] = fbToken;
        // Sends an invite to one recipient with empty request data.
        FB.AppRequest("I'm playing PetBoard Go!!! Check it out.", invite_ids, null, null, null, string.Empty, "Play PetBoard Go!! with me!", this.appRequestCallback);

    }
	
    // challenge
    public void OnChallengeClicked()
    {
        Debug.Log("onChallengeClicked");
        if (this.FriendID!=null)
        {
            string[] invite_ids = new string[1];
            invite_ids[0] = this.FriendID;
            // The request data is a JSON object whose challenge_score is 40.
            string challengeScore = "{\"challenge_score\":" + 40 + "}";
            FB.AppRequest("I just smashed you 2 times! Can you beat it?", invite_ids, null, null, null, challengeScore, "PetBoard Go!! Challenge!", this.appRequestCallback);
        }
        else
        {
            // Without FriendID, the request goes out with no recipient ids.
            FB.AppRequest("I'm playing PetBoard Go!!! Check it out.", null, null, null, null, string.Empty, "Play PetBoard Go!! with me!", this.appRequestCallback);
        }
    }
    private void appRequestCallback(FBResult result)
    {
        Debug.Log("appRequestCallback");
        if (result != null)
        {
            var responseObject = Json.Deserialize(result.Text) as Dictionary<string, object>;

            // Both an SDK error and a body that is not a JSON object end handling here.
            if (result.Error != null || responseObject == null)
            {
                Debug.LogError(result.Error);
                return;
            }

            object obj = 0;
            // A cancelled dialog is only logged; a sent request is recognised by its request key.
            if (responseObject.TryGetValue("cancelled", out obj))
            {
                Debug.Log("Request cancelled");
            }
            else if (responseObject.TryGetValue("request", out obj))
            {
                object invited_ids;
                if (responseObject.TryGetValue("to", out invited_ids))
                {
                    List<object> id_list = invited_ids as List<object>;
                    // Only the first recipient in the to list is handled.
                    Debug.Log("Request sent to " + id_list[0]);

                    // Both branches fetch the friend's profile so FriendInfoCallback can record
                    // the name. Only a new friend is reported to the server, while a repeat shows
                    // a message and disables the clicked invite button.
                    if ( UnitySingleton<GameManager>.Instance.InvitedFriends.Contains(id_list[0].ToString()))
                    {
                        //And show the fb friend who has been invited before.
                        string msg = "This friend has been invited before!!";
                        SharedMsgUI.Instance.ShowMsg(msg, "OK", null);
                        if (FriendInviteDisplayer.CurrentClickedButton != null)
                        {
                            FriendInviteDisplayer.CurrentClickedButton.isEnabled = false;
                        }
                        FB.API("/v2.2/" + id_list[0].ToString(), HttpMethod.GET, this.FriendInfoCallback);
                    }
                    else
                    {
                        FB.API("/v2.2/" + id_list[0].ToString(), HttpMethod.GET, this.FriendInfoCallback);
                        //get friend profile
                        UnitySingleton<ServerRequest>.Instance.InviteFriend(id_list[0].ToString());
                        
                    }
                }
                Debug.Log("Request sent");
            }
        }
    }
    private void FriendInfoCallback(FBResult result)
    {
        Debug.Log("FriendInfoCallback");
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        var profile = Util.DeserializeJSONProfile(result.Text);
        string friendName = profile["name"];
        UnitySingleton<GameManager>.Instance.CacheInvitedName(friendName);
        //save invited firend name
        string jsonString = Json.Serialize(UnitySingleton<GameManager>.Instance.InvitedFriendNames);
        
        // The whole InvitedFriendNames collection is serialised each time, replacing the previous
        // invited-names value.
        PlayerPrefs.SetString("invited-names", jsonString);
    }
    public List<FriendInviteData> GetFriendData()
    {
        // Returns the live list, which initFriendData clears and refills on the next profile
        // response.
        return this.friendDataList;
    }
}
