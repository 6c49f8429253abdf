/*
 * Event-argument types that carry connection-state changes, PLC notification payloads, router
 * state and service state to event handlers. NotificationEventArgs takes its user data and offset
 * from the symbol it wraps. StateInfo is a value type that pairs a service state with a device
 * state and compares by both values. PLCReader builds StateChangedEventArgs around a StateInfo
 * that holds only a service state, and builds NotificationEventArgs from a symbol alone.
 */
using System;

namespace Cognex.VS.GC.FactoryFloorProtocol
{

    /// <summary>
    /// Event argument on change of connecting status.
    /// </summary>
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// These readonly fields are set only by the constructors, so an instance cannot change
        /// after it is raised.
        /// </summary>
        public readonly ConnectionStateChangedReason Reason;
        public readonly Exception Exception;
        public readonly ConnectionState OldState;
        public readonly ConnectionState NewState;

        /// <summary>
        /// With this overload Exception stays null. Handlers should check it before use.
        /// </summary>
        public ConnectionStateChangedEventArgs(ConnectionStateChangedReason reason, ConnectionState newState, ConnectionState oldState)
        {
            Reason = reason;
            NewState = newState;
            OldState = oldState;
        }

        public ConnectionStateChangedEventArgs( ConnectionStateChangedReason reason, ConnectionState newState, ConnectionState oldState, Exception e)
        {   
            Reason = reason;
            NewState = newState;
            OldState = oldState;
            Exception = e;
        }
    }

    /// <summary>
    /// Event argument when receiving ADS notification.
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        /// <summary>
        /// The userData argument is not stored; UserData comes from dataStream instead, so
        /// dataStream must be non-null. Offset is taken from the argument, not from the symbol.
        /// </summary>
        public NotificationEventArgs(long timeStamp, object userData, int notificationHandle, int length, int offset, IPLCSymbol dataStream)
        {
            TimeStamp = timeStamp;
            NotificationHandle = notificationHandle;
            Length = length;
            Offset = offset;
            UserData = dataStream.UserData;
            DataStream = dataStream;
        }

        /// <summary>
        /// TimeStamp, NotificationHandle and Length keep their default of 0 here. Only the symbol's
        /// user data and offset are copied.
        /// </summary>
        public NotificationEventArgs(IPLCSymbol dataStream)
        {
            UserData = dataStream.UserData;
            DataStream = dataStream;
            Offset = dataStream.Offset;
        }

        public long TimeStamp { get; }

        public object UserData { get; }

        public int NotificationHandle { get; }

        public IPLCSymbol DataStream { get; }

        public int Length { get; }
        public int Offset { get; }
    }

    /// <summary>
    /// Event argument of ads router notification.
    /// </summary>
    public class RouterNotificationEventArgs : EventArgs
    {
        public RouterNotificationEventArgs(RouterState state)
        {
            State = state;
        }

        public RouterState State { get; }
    }

    /// <summary>
    /// Event argument of state change
    /// </summary>
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(StateInfo state)
        {
            State = state;
        }
        public StateInfo State { get; }
    }

    /// <summary>
    /// SLMP State info struct
    /// </summary>
    public struct StateInfo
    {
        public StateInfo(SLMPServiceState state)
        {
            State = state;
            // -1 marks that no device state was given, so StateInfo(Run) is not equal to
            // StateInfo(Run, 0).
            DeviceState = -1;
        }
        public StateInfo(SLMPServiceState state, short deviceState)
        {
            State = state;
            DeviceState = deviceState;
        }

        public SLMPServiceState State
        {
            get;
            set;
        }

        public short DeviceState
        {
            get;
            set;
        }
        /// <summary>
        /// A boxed StateInfo with the same State and DeviceState is equal. Null or any other type
        /// gives false.
        /// </summary>
        public override bool Equals(object ob)
        {
            if (ob == null) return false;

            if (ob is StateInfo)
            {
                StateInfo stateInfo = (StateInfo)ob;

                if (DeviceState == stateInfo.DeviceState && State == stateInfo.State)
                {
                    return true;
                }
            }
            return false;
        }
        public bool Equals(StateInfo info)
        {
            if (DeviceState == info.DeviceState && State == info.State)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The hash is built from the same two values that Equals compares, so equal instances hash
        /// the same.
        /// </summary>
        public override int GetHashCode()
        {
            return (DeviceState, State).GetHashCode();
        }
        /// <summary>
        /// == and != compare the same two values as Equals, so all three always agree.
        /// </summary>
        public static bool operator ==(StateInfo a, StateInfo b)
        {
            if (a.DeviceState == b.DeviceState && a.State == b.State)
            {
                return true;
            }
            return false;
        }
        public static bool operator !=(StateInfo a, StateInfo b)
        {
            if (a.DeviceState == b.DeviceState && a.State == b.State)
            {
                return false;
            }
            return true;
        }
    }

}
