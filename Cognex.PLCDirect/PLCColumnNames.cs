/*
 * Column names for PLC entries: type, name, model and address.
 */
namespace Cognex.PLCDirect
{
    public enum PLCColumnNames
    {
        PLCType, Name, Model, Address
    }
}
