/*
 * Lets in-game input fields push values for the current player to the server. Each public method
 * reads one UIInput, wraps its value with the player's GUID and access token in a "goldenfinger"
 * request built by RequestFactory, and sends it through the ServerRequest singleton. The five
 * methods differ only in the "type" key (level, goldcoin, jewel, ap, gp) and in which input they
 * read. Nothing is parsed or checked locally, so the value goes out exactly as the input holds it,
 * and no reply is handled here.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoldenFinger : MonoBehaviour
{
 
    /// <summary>
    /// Inputs are assigned in the Inspector, and each one feeds only its matching Set method, so
    /// the value sent is whatever the field holds when that method runs.
    /// </summary>
    public UIInput LevelInput;
    public UIInput GoldCoinInput;
    public UIInput JewelInput;
    public UIInput ApInput;

    public UIInput GpInput;
	void Start()
	{
	
	}

	void Update()
	{
	
	}

    /// <summary>
    /// GUID and token are read from GameManager on every call rather than cached, so a changed
    /// identity takes effect on the next send.
    /// </summary>
    public void SetLevel()
    {
        Dictionary<string, object> request = RequestFactory.CreateRequestDictionary("goldenfinger",
            new Dictionary<string, object>() 
            { 
                {"guid", UnitySingleton<GameManager>.Instance.PlayerGUID}, 
                { "access", UnitySingleton<GameManager>.Instance.PlayerAccessToken },
                {"type", "level"},
                {"value", LevelInput.value}
            }
        );
        // Nothing here waits for or checks a reply to this request.
        UnitySingleton<ServerRequest>.Instance.SendToServer(request);
    }

    public void SetGoldCoin()
    {
        Dictionary<string, object> request = RequestFactory.CreateRequestDictionary("goldenfinger",
            new Dictionary<string, object>() 
            { 
                {"guid", UnitySingleton<GameManager>.Instance.PlayerGUID}, 
                { "access", UnitySingleton<GameManager>.Instance.PlayerAccessToken },
                {"type", "goldcoin"},
                {"value",  GoldCoinInput.value}
            }
        );
        UnitySingleton<ServerRequest>.Instance.SendToServer(request);
    }

    public void SetJewel()
    {
        Dictionary<string, object> request = RequestFactory.CreateRequestDictionary("goldenfinger",
            new Dictionary<string, object>() 
            { 
                {"guid", UnitySingleton<GameManager>.Instance.PlayerGUID}, 
                { "access", UnitySingleton<GameManager>.Instance.PlayerAccessToken },
                {"type", "jewel"},
                {"value", JewelInput.value}
            }
        );
        UnitySingleton<ServerRequest>.Instance.SendToServer(request);
    }

    public void SetAp()
    {
        Dictionary<string, object> request = RequestFactory.CreateRequestDictionary("goldenfinger",
            new Dictionary<string, object>() 
            { 
                {"guid", UnitySingleton<GameManager>.Instance.PlayerGUID}, 
                { "access", UnitySingleton<GameManager>.Instance.PlayerAccessToken },
                {"type", "ap"},
                {"value", ApInput.value}
            }
        );
        UnitySingleton<ServerRequest>.Instance.SendToServer(request);
    }

    /// <summary>
    /// The method name says gift points, but the request carries the type key "gp", and that key is
    /// all the server receives.
    /// </summary>
    public void SetGiftPoint()
    {
        Dictionary<string, object> request = RequestFactory.CreateRequestDictionary("goldenfinger",
            new Dictionary<string, object>() 
            { 
                {"guid", UnitySingleton<GameManager>.Instance.PlayerGUID}, 
                { "access", UnitySingleton<GameManager>.Instance.PlayerAccessToken },
                {"type", "gp"},
                {"value", GpInput.value}
            }
        );
        UnitySingleton<ServerRequest>.Instance.SendToServer(request);
    }
}
