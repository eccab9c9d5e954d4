namespace SpeedRunning.Schema.Json.SendMailSchema
{
    // Command name of a gift mail.
    public static class SendMailCommand
    {
        public const string Name = "sendmail";
    }
}
