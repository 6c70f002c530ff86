/*
 * Holds one shared constant, a registry key path under SOFTWARE.
 */
namespace CiscoTelepresencePlugin
{
    public class GlobalConstants
    {
        public const string EntropyRegKey = "SOFTWARE\\Intel\\UnitePluginForTelepresence\\";
    }
}
