namespace SpeedRunning.Schema.Json.EnterSchema
{
    // Command name of a run start.
    public static class EnterCommand
    {
        public const string Name = "playgame";
    }
}
