/*
 * Names which PLC protocol is active, plus None, and an interface exposing it.
 */
namespace Cognex.PLCDirect
{
    public enum ASCommActivePLCType
    {
        None,
        ABLogix,
        SiemensS7,
        Modbus
    }

    public interface IActivePLCType
    {
        ASCommActivePLCType ActivePLCType { get; set; }
    }
}
