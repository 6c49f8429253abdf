// Stand-in for the TwinCAT.Ads client library, written from the product's callers (Cognex.PLCDirect).
using System;

namespace TwinCAT.Ads
{
    public class AdsStateChangedEventArgs : EventArgs
    {
        public AdsStateChangedEventArgs(StateInfo state)
        {
            State = state;
        }

        public StateInfo State { get; }
    }

    /// <summary>
    /// A symbol's new value: it has been copied into DataStream at Offset, the stream and user
    /// data given when the notification was added.
    /// </summary>
    public class AdsNotificationEventArgs : EventArgs
    {
        public AdsNotificationEventArgs(uint notificationHandle, object userData, AdsStream dataStream, int offset)
        {
            NotificationHandle = notificationHandle;
            UserData = userData;
            DataStream = dataStream;
            Offset = offset;
        }

        public uint NotificationHandle { get; }
        public object UserData { get; }
        public AdsStream DataStream { get; }
        public int Offset { get; }
    }

    public class AdsNotificationErrorEventArgs : EventArgs
    {
        public AdsNotificationErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public enum AmsRouterState
    {
        Stop,
        Start
    }

    public class AmsRouterNotificationEventArgs : EventArgs
    {
        public AmsRouterNotificationEventArgs(AmsRouterState state)
        {
            State = state;
        }

        public AmsRouterState State { get; }
    }
}
