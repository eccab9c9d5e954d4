namespace SpeedRunning.Schema.Json.SystemResponseSchema
{
    // "st" of a server system notice; its text is StringIdConst.PreDefinedMsgs[lang][st + 1].
    public enum SysType
    {
        OsSignError = 0,
        AppVerTooOld = 1,
        FileVerTooOld = 2,
        TokenExpired = 3,
    }
}
