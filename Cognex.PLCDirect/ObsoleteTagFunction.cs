/*
 * Names three tag functions kept apart from the TagFunction enumeration.
 */
namespace Cognex.PLCDirect
{
    public enum ObsoleteTagFunction
    {
        SettingsFileName, SettingsFileEcho, ImageFileName
    }
}
