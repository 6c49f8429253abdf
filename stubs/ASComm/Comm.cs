// Stand-in for the ASComm client library (namespace AutomatedSolutions.Win.Comm), written from the
// product's callers in Cognex.PLCDirect (ASPLCServer.cs, Tag.cs). It holds only the types and
// members those callers use. Nothing here talks to a network: a channel holds devices, a device holds
// groups, a group holds items, and an item holds the values last written to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AutomatedSolutions.Win.Comm
{
    /// <summary>
    /// Quality of an item's values.
    /// </summary>
    public enum Quality
    {
        /// <summary>
        /// The item holds no values yet, or its last read failed.
        /// </summary>
        Bad = 0,
        /// <summary>
        /// The values are good.
        /// </summary>
        OK = 1,
    }

    /// <summary>
    /// Outcome of one item in a device read.
    /// </summary>
    public class Result
    {
        public Result(bool isOK)
        {
            IsOK = isOK;
        }

        public bool IsOK { get; }
    }

    /// <summary>
    /// Details of an item error.
    /// </summary>
    public class ItemEventArgs : EventArgs
    {
        public ItemEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    /// <summary>
    /// Details of a device error.
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
        public enum Categories
        {
            Comm,
        }

        public DeviceEventArgs(Categories category, int errorCode, string message)
        {
            Category = category;
            ErrorCode = errorCode;
            Message = message;
        }

        public Categories Category { get; }
        public int ErrorCode { get; }
        public string Message { get; }
    }

    /// <summary>
    /// Thrown when an item cannot be read or written.
    /// </summary>
    public class ItemException : Exception
    {
        public ItemException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A connection that holds devices. Each driver has its own channel class.
    /// </summary>
    public abstract class Channel : IDisposable
    {
        public List<Device> Devices { get; } = new List<Device>();

        public void Dispose()
        {
            Devices.Clear();
        }
    }

    /// <summary>
    /// A controller on a channel, holding groups of items. Each driver has its own device class.
    /// </summary>
    public abstract class Device : IDisposable
    {
        protected Device(string address)
        {
            Address = address;
        }

        public string Address { get; }

        /// <summary>
        /// Milliseconds one transaction may take.
        /// </summary>
        public int TimeoutTransaction { get; set; }

        public List<Group> Groups { get; } = new List<Group>();

        public event EventHandler<DeviceEventArgs> Error;

        /// <summary>
        /// Reads the items in one request. results lines up with items by index.
        /// </summary>
        public void Read(Item[] items, out Result[] results)
        {
            results = new Result[items.Length];
            for (int ii = 0; ii < items.Length; ii++)
            {
                items[ii].Read();
                results[ii] = new Result(items[ii].Quality == Quality.OK);
            }
        }

        protected virtual void OnError(DeviceEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        public void Dispose()
        {
            Groups.Clear();
        }
    }

    /// <summary>
    /// Items that a device reads or writes together. Each driver has its own group class.
    /// </summary>
    public abstract class Group
    {
        protected Group(bool forRead, int pollingPeriod)
        {
            ForRead = forRead;
            UpdateRate = pollingPeriod;
        }

        public bool ForRead { get; }

        /// <summary>
        /// Milliseconds between polls of a read group.
        /// </summary>
        public int UpdateRate { get; set; }

        public List<Item> Items { get; } = new List<Item>();
    }

    /// <summary>
    /// One tag (or array of Count elements) in the controller. Each driver has its own item class.
    /// Values always holds an object[]; a written array is stored element by element.
    /// </summary>
    public abstract class Item : IDisposable
    {
        private bool _disposed;

        protected Item(string hwTagName, int count)
        {
            HWTagName = hwTagName;
            Count = count;
        }

        /// <summary>
        /// The address as the driver reads it.
        /// </summary>
        public string HWTagName { get; }

        public int Count { get; }

        public Quality Quality { get; private set; }

        public object Values { get; private set; }

        /// <summary>
        /// Raised when a write changes Values.
        /// </summary>
        public event EventHandler DataChanged;

        public event EventHandler<ItemEventArgs> Error;

        /// <summary>
        /// There is no controller behind the item, so a read finds the values last written: the
        /// quality is OK once a value has been written, and Bad (with an Error) before that.
        /// </summary>
        public void Read()
        {
            CheckNotDisposed();
            if (Values == null)
            {
                Quality = Quality.Bad;
                OnError(new ItemEventArgs($"No value has been written to {HWTagName}"));
                return;
            }
            Quality = Quality.OK;
        }

        public void Write(object value)
        {
            CheckNotDisposed();
            object[] values = value is Array array && !(value is string) ? array.Cast<object>().ToArray() : new[] { value };
            bool changed = !(Values is object[] old && old.SequenceEqual(values));
            Values = values;
            Quality = Quality.OK;
            if (changed)
                OnDataChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Writes on a thread-pool thread; callback gets the returned IAsyncResult, whose AsyncState
        /// is state.
        /// </summary>
        public IAsyncResult BeginWrite(object value, AsyncCallback callback, object state)
        {
            Task task = Task.Factory.StartNew(_ => Write(value), state);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        /// <summary>
        /// Waits for the write and rethrows its exception, if any.
        /// </summary>
        public void EndWrite(IAsyncResult asyncResult)
        {
            ((Task)asyncResult).GetAwaiter().GetResult();
        }

        protected virtual void OnDataChanged(EventArgs e)
        {
            DataChanged?.Invoke(this, e);
        }

        protected virtual void OnError(ItemEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        private void CheckNotDisposed()
        {
            if (_disposed)
                throw new ItemException($"Item {HWTagName} has been disposed");
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
