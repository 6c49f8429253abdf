/*
 * Runs the PLC library against two local device objects: a Mitsubishi PLC reached through
 * SLMPPLCServer and a Motoman robot reached through CogMotoServer. For each device, it binds one
 * input tag and one output tag to a PLCClient and starts comms. It then checks that a value set in
 * the device shows up on the input tag, and that a value set on the output tag shows up in the
 * device. Every check is folded into one flag that decides the exit code.
 */
using Cognex.PLC;
using Cognex.PLCDirect;
using MotomanRobot;
using RalveLix.Stubs;
using System;
using System.Threading;

namespace Cognex.PLCDirect.Example
{
    /// <summary>
    /// Runs the PLC library against the device stand-ins on 127.0.0.1: a Mitsubishi PLC over the MC
    /// protocol and a Motoman robot over its UDP register frames. Arguments: [plcPort] [robotPort].
    /// </summary>
    public static class Program
    {
        static bool WaitFor(Func<bool> condition)
        {
            // Polls up to 50 times with 100 ms sleeps, so it gives up after about 5 s; the last
            // check on the next line reports the state after the final sleep.
            for (int i = 0; i < 50 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        public static int Main(string[] args)
        {
            // int.Parse throws on a non-numeric argument, so a bad port stops the run before any
            // device starts.
            int plcPort = args.Length > 0 ? int.Parse(args[0]) : 5000;
            int robotPort = args.Length > 1 ? int.Parse(args[1]) : 10040;
            bool ok = true;

            using (var plc = new MitsubishiPlc())
            {
                plc.Start(plcPort);
                var server = new SLMPPLCServer { Name = "PLC", PLCModel = "MC3E", PLCAddress = $"127.0.0.1:{plcPort}" };
                var client = new PLCClient { Server = server };
                var count = new IntTag { Name = "Count", Address = "D100", Direction = TagDirection.Input };
                var result = new DIntTag { Name = "Result", Address = "D200", Direction = TagDirection.Output };
                client.Inputs.Add(count);
                client.Outputs.Add(result);
                server.StartComms();
                Console.WriteLine($"PLC connected: {server.Connected}");
                client.CreateOrUpdateItem(count);
                client.CreateOrUpdateItem(result);

                plc.SetWord("D100", 1234);
                // Waits instead of checking once, so a value that reaches the tag some time after
                // the PLC write still passes.
                ok &= WaitFor(() => count.Value == 1234);
                Console.WriteLine($"PLC D100 = 1234, input tag Count reads {count.Value}");
                result.Value = 42;
                ok &= plc.GetWord("D200") == 42;
                Console.WriteLine($"Output tag Result = 42, PLC D200 holds {plc.GetWord("D200")}");
                server.StopComms();
            }

            using (var robot = new MotomanController(robotPort))
            {
                var server = new CogMotoServer { Name = "Robot", PLCModel = "DX100", PLCAddress = $"127.0.0.1:{robotPort}" };
                var client = new PLCClient { Server = server };
                var job = new IntTag { Name = "Job", Address = "M20", Direction = TagDirection.Input };
                var status = new WordTag { Name = "Status", Address = "M10", Direction = TagDirection.Output };
                client.Inputs.Add(job);
                client.Outputs.Add(status);
                // Set before StartComms and binding, so the read made when the input tag is bound
                // already sees 7.
                robot[20] = 7;
                server.StartComms();
                client.CreateOrUpdateItem(job);
                client.CreateOrUpdateItem(status);
                Console.WriteLine($"Robot register M20 = 7, input tag Job reads {job.Value}");
                status.Value = 0x55;
                // The && short-circuits: if Job is not 7, the wait for M10 is skipped and the flag
                // turns false.
                ok &= job.Value == 7 && WaitFor(() => robot[10] == 0x55);
                Console.WriteLine($"Output tag Status = 0x55, robot register M10 holds 0x{robot[10]:X}");
                server.StopComms();
            }

            Console.WriteLine(ok ? "OK" : "FAILED");
            // Exit code 0 means every check passed and 1 means at least one failed.
            return ok ? 0 : 1;
        }
    }
}
