using Cognex.PLC;
using Cognex.PLCDirect;
using Cognex.VS.GC.FactoryFloorProtocol;
using Cognex.VS.GC.FactoryFloorProtocol.Mitsubishi;
using RalveLix.Stubs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xunit;
using static RalveLix.Tests.TestEnvironment;

namespace RalveLix.Tests
{
    /// <summary>
    /// The MC protocol client and the SLMP PLC server against the Mitsubishi PLC stand-in on 127.0.0.1.
    /// </summary>
    public class McProtocolTests : IDisposable
    {
        const int Port = 25040;
        readonly MitsubishiPlc _plc = new MitsubishiPlc();

        public McProtocolTests()
        {
            _plc.Start(Port);
        }

        public void Dispose()
        {
            _plc.Stop();
        }

        /// <summary>
        /// Opens with the 3E frame unless another is given; the caller disposes the client.
        /// </summary>
        McProtocolTcp Open(McFrame frame = McFrame.MC3E)
        {
            var mc = new McProtocolTcp("127.0.0.1", Port, frame);
            mc.Open();
            return mc;
        }

        [Theory]
        [InlineData(McFrame.MC3E, "3E")]
        [InlineData(McFrame.MC4E, "4E")]
        public void McProtocolTcpSpeaksTheFrameItIsGiven(McFrame frame, string frameSeen)
        {
            _plc.SetWord("D100", 1234);
            _plc.SetWord("D101", 0xBEEF);
            using (var mc = Open(frame))
            {
                // The two words come back in device order, and the write of 7 to D200 is in the
                // PLC as soon as the call returns.
                mc.ReadDeviceBlock("D100", 2, out ushort[] words);
                mc.WriteDeviceBlock("D200", 1, new ushort[] { 7 });

                Assert.Equal(new ushort[] { 1234, 0xBEEF }, words);
                Assert.Equal(7, _plc.GetWord("D200"));
                Assert.Equal(frameSeen, _plc.LastFrame);
            }
        }

        [Fact]
        public void McProtocolTcpReadsAndWritesBitsAndWords()
        {
            _plc.SetBit("M3", true);
            _plc.SetBit("M5", true);
            using (var mc = Open())
            {
                // Bit units carry a point in four bits; word units carry 16 points of a bit device.
                mc.GetBitDevice("M3", 3, out ushort[] bits);
                // As one word, M0 holds points M0 to M15 with M0 in bit 0, so M3 and M5 give 0x08
                // + 0x20 = 0x0028. GetBitDevice from M3 returns one entry per point: M3 on, M4
                // off, M5 on.
                mc.ReadDeviceBlock("M0", 1, out ushort[] points);
                Assert.Equal(new ushort[] { 1, 0, 1 }, bits);
                Assert.Equal(0x0028, points[0]);

                // X and Y are numbered in hexadecimal: Y1F is followed by Y20.
                mc.SetBitDevice("Y1F", 3, new ushort[] { 1, 1, 0 });
                Assert.True(_plc.GetBit("Y1F") && _plc.GetBit("Y20") && !_plc.GetBit("Y21"));

                // Bytes fill words low byte first: 0x41,0x42 become 0x4241 in D300, and the odd
                // 0x43 becomes 0x0043 in D301.
                mc.WriteBytesDeviceBlock("D300", 3, new byte[] { 0x41, 0x42, 0x43 });
                // The second list holds double words: 0x12345678 spans D20 (low, 0x5678) and D21
                // (high, 0x1234).
                mc.WriteRandomDeviceBlock(new List<PLCData> { new PLCData("D10", DeviceSize.WORD, 5) },
                                          new List<PLCData> { new PLCData("D20", DeviceSize.DWORD, 0x12345678) });
                Assert.Equal(new ushort[] { 0x4241, 0x0043 }, new[] { _plc.GetWord("D300"), _plc.GetWord("D301") });
                Assert.Equal(new ushort[] { 5, 0x5678, 0x1234 }, new[] { _plc.GetWord("D10"), _plc.GetWord("D20"), _plc.GetWord("D21") });
            }
        }

        [Fact]
        public void McProtocolTcpThrowsOnAnErrorEndCode()
        {
            _plc.SetWord("D0", 9);
            using (var mc = Open(McFrame.MC4E))
            {
                // The PLC refuses D99999 with end code 0xC056, which the client raises as an
                // Exception carrying the code. The same connection still reads D0 afterwards.
                var e = Assert.Throws<Exception>(() => mc.ReadDeviceBlock("D99999", 1, out ushort[] _));
                Assert.Contains("0xC056", e.Message);

                mc.ReadDeviceBlock("D0", 1, out ushort[] words);
                Assert.Equal(9, words[0]);
            }
        }

        [Fact]
        public void McProtocolTcpReconnectsAfterClose()
        {
            _plc.SetWord("D0", 9);
            using (var mc = Open())
            {
                // After Close the status is false, and the next read opens the connection again
                // without an Open call.
                mc.Close();
                Assert.False(mc.GetConnectionStatus());

                mc.ReadDeviceBlock("D0", 1, out ushort[] words);
                Assert.Equal(9, words[0]);
                Assert.True(mc.GetConnectionStatus());
            }
        }

        [Fact]
        public void MCPLCDataReadsABufferOfOneByte()
        {
            // 0x04 has only bit 2 set, so Offset 2 reads true and Offset 1 false. A one-byte
            // buffer is too short for 16 bits, and ReadInt16 gives 0.
            Assert.True(new MCPLCData { Bytes = new byte[] { 0x04 }, Offset = 2 }.ReadBoolean());
            Assert.False(new MCPLCData { Bytes = new byte[] { 0x04 }, Offset = 1 }.ReadBoolean());
            Assert.Equal(0, new MCPLCData { Bytes = new byte[] { 0x04 } }.ReadInt16());
        }

        [Fact]
        public void MCProtocolReaderWritesAndReadsSymbols()
        {
            _plc.SetWord("D410", 0x0004);
            _plc.SetBit("M7", true);
            var reader = new MCProtocolReader("127.0.0.1", Port, "MC3E");
            try
            {
                reader.Connect("127.0.0.1", Port);
                // A uint spans two words, low word first: D400 gets 0xF00D and D401 gets 0xCAFE.
                reader.WriteSymbol("D400", typeof(uint), 0xCAFEF00Du);
                // Setting D410.0 sets bit 0 and keeps bit 2 already in the word, so 0x0004 becomes
                // 0x0005.
                reader.WriteSymbol("D410.0", typeof(bool), true);

                Assert.Equal(new ushort[] { 0xF00D, 0xCAFE }, new[] { _plc.GetWord("D400"), _plc.GetWord("D401") });
                Assert.Equal(0x0005, _plc.GetWord("D410"));
                Assert.True(reader.ReadSymbolInfo("M7", typeof(bool)).ReadBoolean());
                Assert.True(reader.ReadSymbolInfo("D410.2", typeof(bool)).ReadBoolean());
                Assert.False(reader.ReadSymbolInfo("D410.1", typeof(bool)).ReadBoolean());

                // A char array is written two chars a word and reads back the same way.
                reader.WriteSymbol("D420", typeof(char[]), "ABCDE".ToCharArray());
                // Five chars fill three words, the last one half empty; the read asks for exactly
                // 5 elements.
                Assert.Equal("ABCDE", reader.ReadArraySymbolInfo("D420", typeof(char[]), 5).ReadAnsiString());

                // Connecting again with another frame switches the frame, as LastFrame shows.
                reader.Connect("127.0.0.1", Port, McFrame.MC4E);
                Assert.Equal(0x0005, reader.ReadSymbolInfo("D410", typeof(short)).ReadInt16());
                Assert.Equal("4E", _plc.LastFrame);
            }
            finally
            {
                reader.Dispose();
            }
        }

        [Fact]
        public void MCProtocolReaderPollsWordArraysUpToTheEndOfTheDevice()
        {
            // The last six words of D: two 32-bit elements and two 16-bit ones.
            _plc.SetWord("D12282", 0x1234);
            _plc.SetWord("D12283", 0x0001);
            _plc.SetWord("D12284", 0x5678);
            _plc.SetWord("D12285", 0x0002);
            _plc.SetWord("D12286", 7);
            _plc.SetWord("D12287", 8);
            var reader = new MCProtocolReader("127.0.0.1", Port, "MC3E");
            try
            {
                reader.Connect("127.0.0.1", Port);
                // Two 32-bit elements are 8 bytes and two 16-bit ones are 4. The int array ends at
                // D12285, and the short array at D12287, the last word of D.
                reader.TryAddDeviceNotification("Longs", "D12282", typeof(int[]), 2, 8, out int longs, null);
                reader.TryAddDeviceNotification("Shorts", "D12286", typeof(short[]), 2, 4, out int shorts, null);

                // Returns the raw polled buffer, low byte first, so 0x00011234 reads as 34 12 01
                // 00.
                byte[] Polled(int handle) { reader.TryRead(handle, out IPLCSymbol symbol); return ((MCPLCData)symbol).Bytes; }
                // Polling runs in the background, so the first polled values are waited for.
                Assert.True(WaitFor(() => Polled(shorts)[0] == 7, 5), "short array not polled");
                Assert.True(WaitFor(() => Polled(longs)[0] == 0x34, 5), "int array not polled");
                Assert.Equal(new byte[] { 0x34, 0x12, 0x01, 0x00, 0x78, 0x56, 0x02, 0x00 }, Polled(longs));
                Assert.Equal(new byte[] { 7, 0, 8, 0 }, Polled(shorts));
            }
            finally
            {
                reader.Dispose();
            }
        }

        [Fact]
        public void SLMPPLCServerFollowsInputsWritesOutputsAndReconnectsAfterThePlcRestarts()
        {
            // PLCModel selects the frame, here 4E; the address is host and port.
            var server = new SLMPPLCServer { Name = "PLC", PLCModel = "MC4E", PLCAddress = $"127.0.0.1:{Port}" };
            var client = new PLCClient { Server = server };
            var count = new IntTag { Name = "Count", Address = "D100", Direction = TagDirection.Input };
            var ready = new BoolTag { Name = "Ready", Address = "M10", Direction = TagDirection.Input };
            // D101.3 is bit 3 of D101, set below with 1 << 3.
            var flag = new BoolTag { Name = "Flag", Address = "D101.3", Direction = TagDirection.Input };
            var code = new CharArrayTag { Name = "Code", Address = "D110", Elements = 8, Direction = TagDirection.Input };
            var offset = new SIntTag { Name = "Offset", Address = "D102", Direction = TagDirection.Input };
            var result = new DWordTag { Name = "Result", Address = "D200", Direction = TagDirection.Output };
            // Records which tags raised InputChanged. A concurrent dictionary is used because the
            // handler may run on the polling thread while the test reads it.
            var changed = new ConcurrentDictionary<object, bool>();
            client.InputChanged += (sender, e) => changed[sender] = true;
            try
            {
                server.StartComms();
                Assert.True(server.Connected);
                foreach (var tag in new Tag[] { count, ready, flag, code, offset }) client.Inputs.Add(tag);
                client.Outputs.Add(result);
                foreach (var tag in new Tag[] { count, ready, flag, code, offset, result })
                    Assert.True(client.CreateOrUpdateItem(tag), tag.Name);

                _plc.SetWord("D100", 1234);
                _plc.SetBit("M10", true);
                _plc.SetWord("D101", 1 << 3);
                // Chars are packed two to a word, low byte first. D112 and D113 are left unset,
                // and the string reads back as the four characters set.
                _plc.SetWord("D110", 0x4241);   // "AB"
                _plc.SetWord("D111", 0x4443);   // "CD"
                // The SInt tag takes only the low byte, 0xFD, which as a signed byte is -3.
                _plc.SetWord("D102", 0xFFFD);   // -3 in the low byte
                Assert.True(WaitFor(() => count.Value == 1234 && ready.Value && flag.Value && code.GetValueString() == "ABCD" && offset.Value == -3, 5),
                    $"inputs: {count.Value} {ready.Value} {flag.Value} {code.GetValueString()} {offset.Value}");
                Assert.True(changed.ContainsKey(count) && changed.ContainsKey(code));

                result.Value = 0xCAFEF00D;
                // Checked right after the set, with no wait, so the write reaches the PLC within
                // the setter.
                Assert.Equal(new ushort[] { 0xF00D, 0xCAFE }, new[] { _plc.GetWord("D200"), _plc.GetWord("D201") });

                // A stopped PLC is seen at the next writes of an output (as of a heartbeat); the server comes
                // back once the PLC is up.
                _plc.Stop();
                // Each try writes the output again, so a write to the stopped PLC is attempted
                // until Connected turns false.
                Assert.True(WaitFor(() => { result.Value++; return !server.Connected; }, 5), "disconnect not seen");

                _plc.Start(Port);
                // The reconnect is requested explicitly here rather than awaited.
                server.TestAndReconnectComms();
                Assert.True(server.Connected);
                _plc.SetWord("D100", 4321);
                Assert.True(WaitFor(() => count.Value == 4321, 5), "input after reconnect");
            }
            finally
            {
                // The server is disposed here, before the class's Dispose stops the PLC.
                server.Dispose();
            }
        }
    }
}
