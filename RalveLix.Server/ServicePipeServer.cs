/*
 * Pipe server that tells the monitor which instances shut down on purpose. Its CLEAN_SHUTDOWN
 * action takes an instance number as its first argument, sets that slot in CleanShutdown and
 * replies OK. A missing, non-numeric or out-of-range number gets NOK and changes nothing.
 */
using RalveLix.Configuration;
using log4net;
using System;
using System.Linq;

namespace RalveLix.Server
{
    public class ServicePipeServer : PipeServer
    {
        public bool [] CleanShutdown { get; set; }

        public ServicePipeServer()
        {
            // Seven slots, so valid numbers are 0 to 6. Program's timer reads a slot to skip a
            // restart, and it clears the slot when that instance is seen running again.
            CleanShutdown = new bool[7];
            CleanShutdown.All( x => x = false );

            nameFormat = "EI-SERVICE";

            Actions.Add("CLEAN_SHUTDOWN",
                (StreamString ss, ILog Log, string[] args) =>
                {
                    int instanceNumber;

                    if (args.Length < 1 || !Int32.TryParse(args[0],out instanceNumber) )
                    {
                        Log.Error("No Instance number provided!");
                        WorkerBase.FlushLogs();
                        ss.WriteString("NOK");
                        return;
                    }
                    else if (instanceNumber < 0 || instanceNumber >= CleanShutdown.Length)
                    {
                        Log.Error(String.Format("Invalid instance number {0}!", instanceNumber));
                        WorkerBase.FlushLogs();
                        ss.WriteString("NOK");
                        return;
                    }
                    else
                    {
                        CleanShutdown[instanceNumber] = true;

                        ss.WriteString("OK");

                        Log.Info(String.Format("RalveLix Instance {0} shutting down clean, will not restart", instanceNumber));

                        WorkerBase.FlushLogs();
                    }
                });
            
        }


    }
}
