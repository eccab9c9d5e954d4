/// <summary>
/// Accepts any reply and ignores it; ProcessResult does nothing.
/// </summary>
public class DefaultResult : IProcessJsonResult
{
    #region IProcessJsonResult Members
    public void ProcessResult(JsonHelper jsonData)
    {
        // do nothing
    }

    #endregion

}
