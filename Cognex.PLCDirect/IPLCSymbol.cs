namespace Cognex.VS.GC.FactoryFloorProtocol
{
    /// <summary>
    /// One PLC variable as read by a PLCReader: where its bits start, its size and its value.
    /// </summary>
    public interface IPLCSymbol
    {
        /// <summary> Bit offset within the first word (the ".n" of an address) </summary>
        int Offset { get; }

        /// <summary> Size in 16-bit words </summary>
        int Size { get; }

        /// <summary> Caller's object handed back with each notification </summary>
        object UserData { get; }

        bool ReadBoolean();
        byte ReadByte();
        ushort ReadUInt16();
        short ReadInt16();
        uint ReadUInt32();
        int ReadInt32();
        string ReadAnsiString();
    }
}
