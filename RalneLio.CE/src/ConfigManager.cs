/*
 * Declares an empty internal class; it has no members or behavior.
 */
namespace RalneLio.CE
{
    class ConfigManager
    {
    }
}
