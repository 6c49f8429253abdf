// Stand-in for the TwinCAT.Ads client library, written from the product's callers (Cognex.PLCDirect).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TwinCAT.Ads
{
    /// <summary>
    /// An ADS client of the in-process PLC (AdsSymbolTable). Connecting to any AMS Net ID
    /// succeeds and the PLC is always in Run. Values are kept per symbol, so a write by name reads
    /// back by index group and offset, and every write sends the notifications registered on the
    /// symbol, by any client, on the writer's thread. Events are raised on the calling thread.
    /// </summary>
    public class TcAdsClient : IDisposable
    {
        private static readonly Regex NetIdRegex = new Regex(@"^\d+\.\d+\.\d+\.\d+\.\d+\.\d+$");
        private static uint _lastHandle;
        private readonly Dictionary<uint, Notification> _notifications = new Dictionary<uint, Notification>();

        public event EventHandler<TwinCAT.ConnectionStateChangedEventArgs> ConnectionStateChanged;
        public event EventHandler<AdsNotificationEventArgs> AdsNotification;
        public event EventHandler<AdsNotificationErrorEventArgs> AdsNotificationError;
        public event EventHandler<AmsRouterNotificationEventArgs> AmsRouterNotification;
        public event EventHandler<AdsStateChangedEventArgs> AdsStateChanged;
        public event EventHandler AdsSymbolVersionChanged;

        public bool IsConnected { get; private set; }
        public bool Disposed { get; private set; }

        public void Connect(string netId, int port)
        {
            if (Disposed)
                throw new ObjectDisposedException(nameof(TcAdsClient));
            if (netId == null || !NetIdRegex.IsMatch(netId))
                throw new FormatException($"Invalid AMS Net ID \"{netId}\"");
            if (IsConnected)
                return;
            IsConnected = true;
            ConnectionStateChanged?.Invoke(this, new TwinCAT.ConnectionStateChangedEventArgs(TwinCAT.ConnectionState.Connected, TwinCAT.ConnectionState.None));
        }

        /// <summary>
        /// Disconnects and deletes this client's notifications.
        /// </summary>
        public void Close()
        {
            if (!IsConnected)
                return;
            IsConnected = false;
            lock (AdsSymbolTable.SyncRoot)
            {
                foreach (var notification in _notifications.Values)
                    notification.Symbol.Notifications.Remove(notification);
                _notifications.Clear();
            }
            ConnectionStateChanged?.Invoke(this, new TwinCAT.ConnectionStateChangedEventArgs(TwinCAT.ConnectionState.None, TwinCAT.ConnectionState.Connected));
        }

        public void Dispose()
        {
            Close();
            Disposed = true;
        }

        public StateInfo ReadState()
        {
            CheckConnected();
            return new StateInfo(AdsState.Run, 0);
        }

        /// <summary>
        /// Returns null if the PLC has no symbol of that name.
        /// </summary>
        public ITcAdsSymbol ReadSymbolInfo(string name)
        {
            CheckConnected();
            lock (AdsSymbolTable.SyncRoot)
                return AdsSymbolTable.Find(name);
        }

        /// <summary>
        /// Stores the value in the symbol (see Symbol.Encode), then sends its notifications.
        /// reloadSymbolInfo is ignored: the symbol table is in-process.
        /// </summary>
        public void WriteSymbol(string name, object value, bool reloadSymbolInfo)
        {
            CheckConnected();
            byte[] data;
            Notification[] notifications;
            lock (AdsSymbolTable.SyncRoot)
            {
                var symbol = AdsSymbolTable.Find(name)
                    ?? throw new AdsErrorException($"PLC symbol [{name}] not found", AdsErrorCode.DeviceSymbolNotFound);
                data = symbol.Encode(value);
                symbol.Data = data;
                notifications = symbol.Notifications.ToArray();
            }
            foreach (var notification in notifications)
                notification.Client.Notify(notification, data);
        }

        /// <summary>
        /// Reads the symbol at exactly this index group and offset into the start of the stream
        /// (as many bytes as both hold) and leaves the stream at position 0.
        /// </summary>
        public AdsErrorCode TryRead(long indexGroup, long indexOffset, AdsStream stream, out int readBytes)
        {
            readBytes = 0;
            if (!IsConnected)
                return AdsErrorCode.ClientPortNotOpen;
            byte[] data;
            lock (AdsSymbolTable.SyncRoot)
            {
                var symbol = AdsSymbolTable.Find(indexGroup, indexOffset);
                if (symbol == null)
                    return AdsErrorCode.DeviceInvalidOffset;
                data = symbol.Data;
            }
            readBytes = (int)Math.Min(stream.Length, data.Length);
            stream.Position = 0;
            stream.Write(data, 0, readBytes);
            stream.Position = 0;
            return AdsErrorCode.NoError;
        }

        /// <summary>
        /// Registers a notification on the named symbol: each write copies up to length bytes of
        /// the value into the stream at offset and raises AdsNotification with userData.
        /// </summary>
        public AdsErrorCode TryAddDeviceNotification(string variableName, AdsStream dataStream, int offset, int length,
            NotificationSettings settings, object userData, out uint handle)
        {
            handle = 0;
            if (!IsConnected)
                return AdsErrorCode.ClientPortNotOpen;
            if (offset < 0 || length < 0 || offset + length > dataStream.Length)
                return AdsErrorCode.DeviceInvalidSize;
            lock (AdsSymbolTable.SyncRoot)
            {
                var symbol = AdsSymbolTable.Find(variableName);
                if (symbol == null)
                    return AdsErrorCode.DeviceSymbolNotFound;
                handle = ++_lastHandle;
                var notification = new Notification(this, handle, symbol, dataStream, offset, length, userData);
                symbol.Notifications.Add(notification);
                _notifications.Add(handle, notification);
            }
            return AdsErrorCode.NoError;
        }

        public AdsErrorCode TryDeleteDeviceNotification(uint handle)
        {
            if (!IsConnected)
                return AdsErrorCode.ClientPortNotOpen;
            lock (AdsSymbolTable.SyncRoot)
            {
                if (!_notifications.TryGetValue(handle, out var notification))
                    return AdsErrorCode.DeviceNotifyHandleInvalid;
                _notifications.Remove(handle);
                notification.Symbol.Notifications.Remove(notification);
            }
            return AdsErrorCode.NoError;
        }

        /// <summary>
        /// A failure to deliver (a closed stream, a throwing handler) is reported as AdsNotificationError.
        /// </summary>
        internal void Notify(Notification notification, byte[] data)
        {
            try
            {
                notification.Stream.Position = notification.Offset;
                notification.Stream.Write(data, 0, Math.Min(notification.Length, data.Length));
                AdsNotification?.Invoke(this, new AdsNotificationEventArgs(notification.Handle, notification.UserData, notification.Stream, notification.Offset));
            }
            catch (Exception error)
            {
                AdsNotificationError?.Invoke(this, new AdsNotificationErrorEventArgs(error));
            }
        }

        private void CheckConnected()
        {
            if (!IsConnected)
                throw new AdsErrorException("Not connected", AdsErrorCode.ClientPortNotOpen);
        }
    }
}
