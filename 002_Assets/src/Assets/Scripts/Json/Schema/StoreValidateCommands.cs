namespace SpeedRunning.Schema.Json.StoreValidateSchema
{
    // Commands whose reply is the server's validation of a real-money purchase.
    public static class StoreValidateCommands
    {
        public const string GooglePlay = "iap";
        public const string UPoint = "upointiapvalidate";
    }
}
