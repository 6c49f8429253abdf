namespace Cognex.PLCDirect
{
    // Note that AB wStrings (for Omron PLCs) are sent as Strings
    public class WStringTag : StringTag { }
}
