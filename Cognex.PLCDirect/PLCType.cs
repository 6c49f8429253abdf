/*
 * PLC families, numbered from 1 so that zero matches no member.
 */
namespace Cognex.PLCDirect
{
    public enum PLCType
    {
        ABLogix = 1, SiemensS7 = 2, Modbus = 3, Motoman = 4, Beckhoff = 5, Mitsubishi = 6
    }
}
