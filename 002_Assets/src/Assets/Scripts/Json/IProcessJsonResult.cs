// A handler for one kind of game-server reply.
public interface IProcessJsonResult
{
    void ProcessResult(JsonHelper jsonData);
}
