namespace SpeedRunning.Schema.Json.LoginResponseSchema
{
    // "errid" of a refused login; also the index of its text in StringIdConst.PreDefinedMsgs (after the SysType texts).
    public enum LoginError
    {
        GuidInvalid = 5,
        FbTokenInvalid = 6,
    }
}
