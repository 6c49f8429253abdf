/*
 * Checks the CogMotoServer tag link and the MotoEthernetPacket frame format against a
 * MotomanController that serves numbered registers on RobotPort. The two server tests bind tags
 * through a PLCClient whose Server is the CogMotoServer. Every read and write then goes through
 * StartComms, CreateOrUpdateItem and the server's worker, and StopComms must run in finally. The
 * last two tests build the expected bytes by hand and compare them with the frames
 * MotoEthernetPacket creates or parses.
 */
using Cognex.PLC;
using Cognex.PLCDirect;
using MotomanRobot;
using System.Linq;
using System.Text;
using Xunit;

namespace RalveLix.Tests
{
    public class CogMotoTests
    {
        const int RobotPort = 25101;

        [Fact]
        public void CogMotoServerWritesOutputsToAndReadsInputsFromTheRobot()
        {
            using (var robot = new MotomanController(RobotPort))
            {
                // Read as a signed 16-bit value, 0xFFFE is -2, which the IntTag at M20 must
                // report. Bit 5 set in register 21 is what the BoolTag at M21.5 must see as true.
                robot[20] = 0xFFFE;
                robot[21] = 1 << 5;
                var server = new CogMotoServer { Name = "Robot", PLCModel = "DX100", PLCAddress = "127.0.0.1:" + RobotPort };
                var client = new PLCClient { Server = server };
                var result = new WordTag { Name = "Result", Address = "M10", Direction = TagDirection.Output };
                // "M11.3" is bit 3 of register 11, so setting Done must leave 0x0008 in robot[11].
                // The word tag at M10 writes the whole of register 10.
                var done = new BoolTag { Name = "Done", Address = "M11.3", Direction = TagDirection.Output };
                var job = new IntTag { Name = "Job", Address = "M20", Direction = TagDirection.Input };
                var trigger = new BoolTag { Name = "Trigger", Address = "M21.5", Direction = TagDirection.Input };
                client.Outputs.Add(result);
                client.Outputs.Add(done);
                client.Inputs.Add(job);
                client.Inputs.Add(trigger);

                server.StartComms();
                try
                {
                    // Input tags are read from the robot as they are bound.
                    foreach (var tag in client.Outputs.Concat(client.Inputs))
                        Assert.True(client.CreateOrUpdateItem(tag));
                    Assert.Equal((short)-2, job.Value);
                    Assert.True(trigger.Value);

                    result.Value = 0xBEEF;
                    done.Value = true;
                    Assert.True(TestEnvironment.WaitFor(() => robot[10] == 0xBEEF && robot[11] == 0x0008, 5));

                    // The robot changes its registers; the polled inputs follow.
                    robot[20] = 1234;
                    // Clearing register 21 clears bit 5, so Trigger must go false on a later poll,
                    // just as Job must reach 1234.
                    robot[21] = 0;
                    Assert.True(TestEnvironment.WaitFor(() => job.Value == 1234 && !trigger.Value, 5));
                    Assert.True(server.Connected);
                }
                finally
                {
                    server.StopComms();
                }
            }
        }

        [Fact]
        public void CogMotoServerGoesOnAfterAnAddressItCannotUseAndAfterARestart()
        {
            using (var robot = new MotomanController(RobotPort))
            {
                robot[20] = 7;
                var server = new CogMotoServer { Name = "Robot", PLCModel = "DX100", PLCAddress = "robot:" + RobotPort };
                var client = new PLCClient { Server = server };
                var job = new IntTag { Name = "Job", Address = "M20", Direction = TagDirection.Input };
                client.Inputs.Add(job);

                server.StartComms();
                try
                {
                    // A host name gives no endpoint: the read fails and the worker goes on.
                    Assert.False(client.CreateOrUpdateItem(job));
                    // The address changes on the running server without a restart, and the next
                    // bind already uses it.
                    server.PLCAddress = "127.0.0.1:" + RobotPort;
                    Assert.True(client.CreateOrUpdateItem(job));
                    Assert.Equal((short)7, job.Value);

                    // A stop and start on the same server object must leave it usable: the bind
                    // after the restart reads the new value 8.
                    server.StopComms();
                    server.StartComms();
                    robot[20] = 8;
                    Assert.True(client.CreateOrUpdateItem(job));
                    Assert.Equal((short)8, job.Value);
                }
                finally
                {
                    server.StopComms();
                }
            }
        }

        [Fact]
        public void RequestFramesFollowTheRegisterCommandLayout()
        {
            // 32-byte header: "YERC", header size 0x20, data size, 3, division 1 (robot), ack 0, request id 0,
            // block no 0, "99999999", command 0x0301, instance = first register, attribute 0, service, padding.
            var header = Encoding.ASCII.GetBytes("YERC").Concat(new byte[] { 0x20, 0x00 });
            var reserved = Encoding.ASCII.GetBytes("99999999");

            // Data size 8 is a 32-bit register count (2) plus two 16-bit values. Instance 12 is
            // sent as 0x0C,0x00 and service 0x34 writes. Values go low byte first, so 0xBEEF
            // becomes EF BE and 0x0102 becomes 02 01.
            var write = header.Concat(new byte[] { 0x08, 0x00, 0x03, 0x01, 0x00, 0x00, 0, 0, 0, 0 }).Concat(reserved)
                .Concat(new byte[] { 0x01, 0x03, 0x0C, 0x00, 0x00, 0x34, 0, 0 })
                .Concat(new byte[] { 2, 0, 0, 0, 0xEF, 0xBE, 0x02, 0x01 }).ToArray();
            Assert.Equal(write, (byte[])MotoEthernetPacket.CreateWritePacket(12, new ushort[] { 0xBEEF, 0x0102 }));

            // A read carries only the 32-bit count, so its data size is 4. Register 300 is 0x012C,
            // sent as 0x2C,0x01, and service 0x33 reads.
            var read = header.Concat(new byte[] { 0x04, 0x00, 0x03, 0x01, 0x00, 0x00, 0, 0, 0, 0 }).Concat(reserved)
                .Concat(new byte[] { 0x01, 0x03, 0x2C, 0x01, 0x00, 0x33, 0, 0 })
                .Concat(new byte[] { 3, 0, 0, 0 }).ToArray();
            Assert.Equal(read, (byte[])MotoEthernetPacket.CreateReadPacket(300, 3));
        }

        [Fact]
        public void AnswerFramesAreParsedAndForeignDatagramsRefused()
        {
            // Same 32-byte layout, except that byte 10 is 1 (answer) and bytes 12 to 15 hold block
            // number 0 with 0x80 in the top byte. After that come service, status, added status
            // size, the added status low byte then high byte, and the data.
            byte[] Answer(byte service, byte status, byte addedStatusSize, ushort addedStatus, params byte[] data) =>
                Encoding.ASCII.GetBytes("YERC").Concat(new byte[] { 0x20, 0x00, (byte)data.Length, 0x00, 0x03, 0x01, 0x01, 0x00, 0, 0, 0, 0x80 })
                    .Concat(Encoding.ASCII.GetBytes("99999999"))
                    .Concat(new byte[] { service, status, addedStatusSize, 0, (byte)addedStatus, (byte)(addedStatus >> 8), 0, 0 })
                    .Concat(data).ToArray();

            // The data opens with a 32-bit count of 2. GetDataWord numbers the data's 16-bit
            // words, so word 2 is 0x34,0x12 = 0x1234 and word 3 is 0xFFFF. 0xB3 is the read
            // service 0x33 with its top bit set.
            var read = MotoEthernetPacket.FromBytes(Answer(0xB3, 0, 0, 0, 2, 0, 0, 0, 0x34, 0x12, 0xFF, 0xFF));
            Assert.Equal(PacketDirection.Answer, read.Direction);
            Assert.Equal(Service.Read, read.Service);
            Assert.Equal(0, read.Status);
            Assert.Equal(0u, read.BlockNo); // the last block is flagged by the top bit
            Assert.Equal(8, read.DataSize);
            Assert.Equal(new ushort[] { 0x1234, 0xFFFF }, new[] { read.GetDataWord(2), read.GetDataWord(3) });

            var refused = MotoEthernetPacket.FromBytes(Answer(0xB4, 0x1F, 1, 0xA001));
            Assert.Equal(Service.Write, refused.Service);
            Assert.Equal(0x1F, refused.Status);
            Assert.Equal(1, refused.AddedStatusSize);
            Assert.Equal(0xA001, refused.StatusWord1);

            // Each refused frame differs in one thing: byte 3 of "YERC", byte 23 (the last '9' of
            // the reserved field), or a length of 31, one byte short of the header.
            var noIdentifier = Answer(0xB3, 0, 0, 0);
            noIdentifier[3] = (byte)'X';
            var noReserved = Answer(0xB3, 0, 0, 0);
            noReserved[23] = 0;
            Assert.Null(MotoEthernetPacket.FromBytes(noIdentifier));
            Assert.Null(MotoEthernetPacket.FromBytes(noReserved));
            Assert.Null(MotoEthernetPacket.FromBytes(Answer(0xB3, 0, 0, 0).Take(31).ToArray()));
        }
    }
}
