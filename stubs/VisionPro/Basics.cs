// Stand-in for Cognex VisionPro, written from the product's callers in RalveLix: the constants,
// change events, records, run status and attributes those callers use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace Cognex.VisionPro
{
    /// <summary>Outcome of a tool run; a larger value is a worse outcome.</summary>
    public enum CogToolResultConstants { Accept = 0, Warning = 1, Reject = 2, Error = 3, UnknownError = 4 }

    /// <summary>Graphic colours as RGB values.</summary>
    public enum CogColorConstants
    {
        None = -1, Black = 0x000000, Red = 0xFF0000, Green = 0x00FF00, Blue = 0x0000FF, Yellow = 0xFFFF00,
        Cyan = 0x00FFFF, Magenta = 0xFF00FF, Orange = 0xFFA500, DarkRed = 0x8B0000
    }

    [Flags] public enum CogCopyShapeConstants { GeometryOnly = 1, All = -1 }
    [Flags] public enum CogRecordUsageConstants { None = 0, Input = 1, Result = 2 }
    [Flags] public enum CogSerializationOptionsConstants { Minimum = 0, InputImages = 1, All = -1 }
    public enum CogImageDataModeConstants { Read, Write, ReadWrite }

    /// <summary>Both spellings the callers use: the Normalize* names and the None/ClosedHalf/Closed360 names.</summary>
    public enum CogCoordinateSpaceAngleNormalizationModeConstants
    {
        NormalizeNone, NormalizeNegative, NormalizeNonnegative, None = NormalizeNone, ClosedHalf, Closed360
    }

    public delegate void CogChangedEventHandler(object sender, CogChangedEventArgs e);

    /// <summary>Says which state flags (bits) of the sender changed.</summary>
    public class CogChangedEventArgs : EventArgs
    {
        public CogChangedEventArgs(long stateFlags) { StateFlags = stateFlags; }
        public long StateFlags { get; }
    }

    /// <summary>An object that raises Changed; while suspended it collects the flags and raises them once on resume.</summary>
    public interface ICogChangedEvent
    {
        event CogChangedEventHandler Changed;
        int ChangedEventSuspended { get; }
        void SuspendChangedEvent();
        void ResumeAndRaiseChangedEvent();
        void ResumeAndDoNotRaiseChangedEvent();
    }

    /// <summary>A named piece of a tool's current or last-run state (an image, a graphic, ...) with sub-records.</summary>
    public interface ICogRecord
    {
        string RecordKey { get; set; }
        object Content { get; }
        CogRecords SubRecords { get; }
    }

    public class CogRecords : Collection<ICogRecord>
    {
        public ICogRecord this[string key] => this.FirstOrDefault(r => r.RecordKey == key) ?? throw new KeyNotFoundException(key);
        public bool ContainsKey(string key) => this.Any(r => r.RecordKey == key);
    }

    public class CogRecord : ICogRecord
    {
        public CogRecord(string recordKey, Type contentType, CogRecordUsageConstants recordUsage, bool transient, object content, string annotation)
        {
            RecordKey = recordKey; ContentType = contentType; RecordUsage = recordUsage; Content = content; Annotation = annotation;
        }
        public string RecordKey { get; set; }
        public Type ContentType { get; }
        public CogRecordUsageConstants RecordUsage { get; }
        public object Content { get; }
        public string Annotation { get; }
        public CogRecords SubRecords { get; } = new CogRecords();
    }

    public interface ICogRunStatus
    {
        CogToolResultConstants Result { get; }
        string Message { get; }
    }

    [Serializable]
    public class CogRunStatus : ICogRunStatus
    {
        public CogRunStatus(CogToolResultConstants result, string message) { Result = result; Message = message; }
        public CogToolResultConstants Result { get; }
        public string Message { get; }
    }

    public class CogStopwatch
    {
        private readonly Stopwatch watch = new Stopwatch();
        public void Start() => watch.Start();
        public void Stop() => watch.Stop();
        public void Reset() => watch.Reset();
        public double Milliseconds => watch.Elapsed.TotalMilliseconds;
    }

    /// <summary>Marks a field that CogSerializer saves only when its options include these.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CogSerializationOptionsAttribute : Attribute
    {
        public CogSerializationOptionsAttribute(CogSerializationOptionsConstants options) { Options = options; }
        public CogSerializationOptionsConstants Options { get; }
    }
}

namespace Cognex.VisionPro.Implementation
{
    public enum CogPropertyGridAutoExpandConstants { Off, AvoidRevDep }
    public enum CogFilterThresholdConstants { None, UnlimitedDepth }

    /// <summary>Property-grid hints; they change nothing here.</summary>
    public class CogAutoExpandAttribute : Attribute
    {
        public CogAutoExpandAttribute(CogPropertyGridAutoExpandConstants value) { Value = value; }
        public CogPropertyGridAutoExpandConstants Value { get; }
    }

    public class CogFilterThresholdAttribute : Attribute
    {
        public CogFilterThresholdAttribute(CogFilterThresholdConstants value) { Value = value; }
        public CogFilterThresholdConstants Value { get; }
    }

    /// <summary>ICogChangedEvent for shapes, graphics and tools; OnChanged raises (or, while suspended, collects) flags.</summary>
    [Serializable]
    public abstract class CogChangedEventBase : ICogChangedEvent
    {
        [field: NonSerialized] public event CogChangedEventHandler Changed;
        private int suspended;
        private long suspendedFlags;

        public int ChangedEventSuspended => suspended;
        public void SuspendChangedEvent() => suspended++;
        public void ResumeAndDoNotRaiseChangedEvent() { if (suspended > 0) suspended--; }

        public void ResumeAndRaiseChangedEvent()
        {
            if (suspended == 0 || --suspended > 0) return;
            long flags = suspendedFlags;
            suspendedFlags = 0;
            Changed?.Invoke(this, new CogChangedEventArgs(flags));
        }

        protected void OnChanged(long flags)
        {
            if (suspended > 0) suspendedFlags |= flags;
            else Changed?.Invoke(this, new CogChangedEventArgs(flags));
        }

        /// <summary>Sets a field and raises the flag, only when the value really changes.</summary>
        protected void Set<T>(ref T field, T value, long flag = 1)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnChanged(flag);
        }
    }
}
