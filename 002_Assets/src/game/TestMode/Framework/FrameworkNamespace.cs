// PlayerData.cs names this namespace in a using line; the framework's classes here are in the global namespace.
namespace SpeedRunning.Framework
{
}
