/*
 * Common base for robot servers; adds no members to PLCServer.
 */
using log4net;
using System.Timers;

namespace Cognex.PLCDirect
{
    public abstract class RobotServer : PLCServer
    {
    }
}
