// Stand-in for the TwinCAT.Ads client library, written from the product's callers (Cognex.PLCDirect).
using System;

namespace TwinCAT
{
    public enum ConnectionState
    {
        None,
        Connected,
        Lost
    }

    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ConnectionState newState, ConnectionState oldState)
        {
            NewState = newState;
            OldState = oldState;
        }

        public ConnectionState NewState { get; }
        public ConnectionState OldState { get; }
    }
}
