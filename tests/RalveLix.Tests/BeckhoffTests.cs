using Cognex.PLC;
using Cognex.PLCDirect;
using TwinCAT.Ads;
using Xunit;
using static RalveLix.Tests.TestEnvironment;

namespace RalveLix.Tests
{
    /// <summary>
    /// BeckhoffPLCServer through the TwinCAT.Ads stand-in, whose symbols stand for the PLC's variables.
    /// </summary>
    public class BeckhoffTests
    {
        [Fact]
        public void BeckhoffServerWritesSymbolsByNameAndFollowsTheirNotifications()
        {
            // AdsSymbolTable is static, so clearing it first keeps symbols declared elsewhere out
            // of this test.
            AdsSymbolTable.Clear();
            // Both symbols share index group 0x4020: the 2-byte INT sits at offset 0 and the
            // 4-byte DINT at offset 4, so the two never overlap.
            AdsSymbolTable.Declare("MAIN.nCount", "INT", 2, 0x4020, 0);
            AdsSymbolTable.Declare("MAIN.nResult", "DINT", 4, 0x4020, 4);
            var plc = new TcAdsClient();
            plc.Connect("127.0.0.1.1.1", 851);
            // Written before the server starts, so the 7 checked below must come from reading the
            // symbol when the item is created, not from a notification.
            plc.WriteSymbol("MAIN.nCount", (short)7, false);

            var server = new BeckhoffPLCServer { Name = "Beckhoff" };
            server.PLCModel = server.GetPLCModels()[0];
            server.PLCAddress = "127.0.0.1.1.1:851";
            var client = new PLCClient { Server = server };
            var count = new IntTag { Name = "Count", Address = "MAIN.nCount", Direction = TagDirection.Input };
            var result = new DIntTag { Name = "Result", Address = "MAIN.nResult", Direction = TagDirection.Output };
            client.Inputs.Add(count);
            client.Outputs.Add(result);
            int inputChanges = 0;
            client.InputChanged += (s, e) => inputChanges++;
            try
            {
                server.StartComms();
                Assert.True(WaitFor(() => server.Connected, 5), "not connected");
                Assert.True(client.CreateOrUpdateItem(count));
                Assert.True(client.CreateOrUpdateItem(result));
                Assert.Equal(7, count.Value);

                plc.WriteSymbol("MAIN.nCount", (short)42, false);
                Assert.True(WaitFor(() => count.Value == 42, 5), "notification did not reach the input");
                Assert.True(inputChanges > 0);

                // The read goes through the symbol's index group and offset rather than its name,
                // so it checks that the write landed at the declared address.
                result.Value = 123456;
                var symbol = plc.ReadSymbolInfo("MAIN.nResult");
                var stream = new AdsStream(symbol.Size);
                plc.TryRead(symbol.IndexGroup, symbol.IndexOffset, stream, out _);
                Assert.Equal(123456, new AdsBinaryReader(stream).ReadInt32());
            }
            finally
            {
                // Runs even when an assertion fails, so no connection or notification subscription
                // outlives the test.
                server.StopComms();
                plc.Dispose();
            }
        }

        [Fact]
        public void BeckhoffAddressesNeedANameBeforeEveryDot()
        {
            var helper = new BeckhoffTagHelper();
            Assert.True(helper.ValidateAddress(new IntTag(), "MAIN.nCount", out _));
            // A leading dot has no name before it, so the address is rejected.
            Assert.False(helper.ValidateAddress(new IntTag(), ".nCount", out _));
            Assert.False(helper.ValidateAddress(new IntTag(), "", out _));
        }
    }
}
