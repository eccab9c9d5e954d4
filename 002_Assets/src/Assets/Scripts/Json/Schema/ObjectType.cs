namespace SpeedRunning.Schema.Json.BuyResponseSchema
{
    // Kinds of object a purchase can give.
    public enum ObjectType
    {
        CHARACTER,
        SKATEBOARD,
        TREASURE,
        GOLDCOIN,
        JEWEL,
        AP,
        EFFECTITEM,
    }
}
