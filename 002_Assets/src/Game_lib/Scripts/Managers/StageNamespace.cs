// GameManager.cs names this namespace in a using line; the stage classes are in the global namespace.
namespace Cynelor.Stage
{
}
