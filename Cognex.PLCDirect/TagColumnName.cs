/*
 * Column names for a tag table, from function to value.
 */
namespace Cognex.PLCDirect
{
    public enum TagColumnName
    {
        Function, Name, DataType, Elements, Address, Value
    }
}
