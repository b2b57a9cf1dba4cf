/*
 * Holds a ReadOnly flag that ConfigurationManager reads from entry tags.
 */
namespace ServerSync;

internal class ConfigurationManagerAttributes
{
    public bool? ReadOnly = false;
}
