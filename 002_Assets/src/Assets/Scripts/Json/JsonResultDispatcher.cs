/*
 * Routes each decoded server frame to a handler. A system notice goes whole to SystemResult. Any
 * other frame is named by its push key, or its cmd key when push is absent. That name picks a
 * factory from a table, and the new handler receives only the pl part, wrapped in a fresh
 * JsonHelper.
 */
using System;
using System.Collections.Generic;
using SpeedRunning.Schema.Json.EnterSchema;
using SpeedRunning.Schema.Json.IapSchema;
using SpeedRunning.Schema.Json.SendMailSchema;
using SpeedRunning.Schema.Json.StoreValidateSchema;

// Routes a game-server frame to its handler. {"cmd": c, "pl": p} answers the command c; {"push": c, "pl": p} is sent
// unasked; {"st": code, ...} is a system notice answering the command that caused it.
public static class JsonResultDispatcher
{
    /// <summary>
    /// These are factories, so each frame gets its own handler object; the two validation commands
    /// share one handler type, and unlisted names fall back to DefaultResult.
    /// </summary>
    static readonly Dictionary<string, Func<IProcessJsonResult>> s_handlers = new Dictionary<string, Func<IProcessJsonResult>>
    {
        { "login", () => new LoginResult() },
        { EnterCommand.Name, () => new EnterLevelResult() },
        { "updateplayerdata", () => new UpdatePlayerDataResult() },
        { "buy", () => new BuyResult() },
        { "strengthenattributes", () => new StrengthenAttributeResult() },
        { "buyrandomeffectitem", () => new BuyRandomEffectItemResult() },
        { "treasureslotunlock", () => new TreasureSlotUnlockResult() },
        { StoreValidateCommands.GooglePlay, () => new IapValidateResult() },
        { StoreValidateCommands.UPoint, () => new IapValidateResult() },
        { "upointqueryprice", () => new UPointQueryPriceResult() },
        { IapCommands.UPointStartPurchase, () => new UPointStartPurchaseResponse() },
        { IapCommands.LJStartPurchase, () => new LJIapStartPurchaseResponse() },
        { "invitefriend", () => new InviteFriendResult() },
        { "playerquery", () => new QueryRankingDataResult() },
        { "friendscore", () => new FriendScoreResult() },
        { SendMailCommand.Name, () => new SendMailResult() },
        { "receivemail", () => new ReceiveMailResult() },
        { "receiveallmail", () => new ReceiveAllMailResult() },
        { "requestuserinfo", () => new RequestUserInfoResult() },
        { "adreward", () => new ADRewardResult() },
        { "goldenfinger", () => new GoldenFingerResult() },
    };

    public static bool IsAnswer(JsonHelper envelope)
    {
        // Only a push key makes a frame unasked, so st notices and cmd replies both count as
        // answers.
        return envelope["push"] == null;
    }

    public static void Process(JsonHelper envelope)
    {
        if (envelope["st"] != null)
        {
            // The whole envelope goes here, and the name lookup is skipped even when cmd is
            // present.
            new SystemResult().ProcessResult(envelope);
            return;
        }
        // push wins when both keys exist; a non-string value becomes null and so DefaultResult.
        string command = (envelope["push"] ?? envelope["cmd"]) as string;
        Func<IProcessJsonResult> create;
        IProcessJsonResult handler = command != null && s_handlers.TryGetValue(command, out create) ? create() : new DefaultResult();
        // A missing or non-object pl becomes an empty JsonHelper whose keys all read as null.
        handler.ProcessResult(new JsonHelper(envelope["pl"]));
    }
}
