namespace SpeedRunning.Schema.Json.IapSchema
{
    // Replies that start a real-money payment in a channel SDK.
    public static class IapCommands
    {
        public const string LJStartPurchase = "ljiapvalidate";
        public const string UPointStartPurchase = "upointstartpurchase";
    }
}
