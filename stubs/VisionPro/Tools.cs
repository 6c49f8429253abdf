// Stand-in for Cognex VisionPro, written from the product's callers: the tool interface and base, tool
// collections (a property grid's editor adds tools), serialization (CogSerializer over the .NET BinaryFormatter)
// and the serializable collection base.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Cognex.VisionPro.Implementation;
using Cognex.VisionPro.Implementation.Internal;

namespace Cognex.VisionPro
{
    public interface ICogTool : ICogChangedEvent
    {
        string Name { get; set; }
        ICogRunStatus RunStatus { get; }
        void Run();
        ICogRecord CreateCurrentRecord();
        ICogRecord CreateLastRunRecord();
    }

    [Serializable]
    [Editor(typeof(CogToolCollectionEditor), typeof(UITypeEditor))]
    public class CogToolCollection : Collection<ICogTool>
    {
        public ICogTool this[string name] => this.FirstOrDefault(t => t.Name == name);
    }

    /// <summary>Edits a tool collection in a property grid: Add makes a tool of any type this library holds.</summary>
    public class CogToolCollectionEditor : CollectionEditor
    {
        public CogToolCollectionEditor(Type type) : base(type) { }

        protected override Type[] CreateNewItemTypes() => typeof(ICogTool).Assembly.GetTypes()
            .Where(t => typeof(ICogTool).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).OrderBy(t => t.Name).ToArray();
    }

    /// <summary>Saves and loads objects (tool blocks, tools, shapes, images) with the .NET binary formatter.</summary>
    public static class CogSerializer
    {
        public static void SaveObjectToStream(object obj, Stream stream, CogSerializationOptionsConstants options = CogSerializationOptionsConstants.All) =>
            Formatter(options).Serialize(stream, obj);

        public static object LoadObjectFromStream(Stream stream) => Formatter(CogSerializationOptionsConstants.All).Deserialize(stream);

        public static void SaveObjectToFile(object obj, string path, CogSerializationOptionsConstants options = CogSerializationOptionsConstants.All)
        {
            using (var stream = File.Create(path)) SaveObjectToStream(obj, stream, options);
        }

        public static object LoadObjectFromFile(string path)
        {
            using (var stream = File.OpenRead(path)) return LoadObjectFromStream(stream);
        }

        public static object DeepCopyObject(object obj, CogSerializationOptionsConstants options = CogSerializationOptionsConstants.All)
        {
            using (var stream = new MemoryStream())
            {
                SaveObjectToStream(obj, stream, options);
                stream.Position = 0;
                return LoadObjectFromStream(stream);
            }
        }

        private static BinaryFormatter Formatter(CogSerializationOptionsConstants options) =>
            new BinaryFormatter { Context = new StreamingContext(StreamingContextStates.All, options) };
    }
}

namespace Cognex.VisionPro.Implementation
{
    /// <summary>
    /// Base of tools. Run calls InternalRun, keeps its outcome in RunStatus (Error with the message when it throws)
    /// and raises SfRunStatus. A derived tool's fields are saved and restored by this class (ISerializable), so a
    /// derived tool needs a (SerializationInfo, StreamingContext) constructor that calls the base one.
    /// </summary>
    [Serializable]
    public abstract class CogToolBase : CogChangedEventBase, ICogTool, ICloneable, IDisposable, ISerializable
    {
        public const long SfCreateCurrentRecord = 1, SfCreateLastRunRecord = 2, SfName = 4, SfRunStatus = 8;
        private string name;
        private ICogRunStatus runStatus = new CogRunStatus(CogToolResultConstants.Error, "The tool has not run.");

        protected CogToolBase() { name = GetType().Name; }
        protected CogToolBase(CogToolBase other) { name = other.name; }
        protected CogToolBase(SerializationInfo info, StreamingContext context) { CogFieldSerializer.Load(this, info, context); }

        public string Name { get => name; set => Set(ref name, value, SfName); }
        public ICogRunStatus RunStatus => runStatus;

        public void Run()
        {
            string message = string.Empty;
            try
            {
                var result = InternalRun(ref message);
                runStatus = new CogRunStatus(result, message);
            }
            catch (Exception e)
            {
                runStatus = new CogRunStatus(CogToolResultConstants.Error, e.Message);
            }
            OnChanged(SfRunStatus | SfCreateLastRunRecord);
        }

        public ICogRecord CreateCurrentRecord()
        {
            // The base adds nothing to the record, and none of the tools in these stubs override
            // that, so every record comes back with no sub-records; a real VisionPro tool's
            // records carry its images and graphics.
            var record = new CogRecord(Name, GetType(), CogRecordUsageConstants.None, false, this, Name);
            InternalCreateCurrentRecord(record, 0);
            return record;
        }

        public ICogRecord CreateLastRunRecord()
        {
            var record = new CogRecord(Name, GetType(), CogRecordUsageConstants.Result, false, this, Name);
            InternalCreateLastRunRecord(record, 0, 0);
            return record;
        }

        protected abstract CogToolResultConstants InternalRun(ref string message);
        protected virtual void InternalCreateCurrentRecord(ICogRecord newRecord, int currentRecordEnable) { }
        protected virtual void InternalCreateLastRunRecord(ICogRecord newRecord, int lastRunRecordEnable, int lastRunRecordDiagEnable) { }

        /// <summary>A deep copy through CogSerializer.</summary>
        protected virtual object Clone() => CogSerializer.DeepCopyObject(this);
        object ICloneable.Clone() => Clone();

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) => CogFieldSerializer.Save(this, info, context);
    }

    /// <summary>A tool that runs on InputImage: Error without one, otherwise Accept, with no results.</summary>
    [Serializable]
    public abstract class CogImageToolBase : CogToolBase
    {
        [CogSerializationOptions(CogSerializationOptionsConstants.InputImages)]
        private ICogImage inputImage;

        protected CogImageToolBase() { }
        protected CogImageToolBase(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public ICogImage InputImage { get => inputImage; set => Set(ref inputImage, value, SfCreateCurrentRecord); }

        /// <summary>
        /// Any non-null image gives Accept, so tools built on this never report Reject or Warning.
        /// A real VisionPro tool analyzes the image, and its result depends on what it finds and on
        /// its own settings.
        /// </summary>
        protected override CogToolResultConstants InternalRun(ref string message)
        {
            if (InputImage != null) return CogToolResultConstants.Accept;
            message = "No input image specified";
            return CogToolResultConstants.Error;
        }
    }

    /// <summary>A collection whose items and derived fields serialize (ISerializable) and that raises Changed.</summary>
    [Serializable]
    public class CogSerializableCollectionBase<T> : Collection<T>, ICogChangedEvent, ISerializable
    {
        [field: NonSerialized] public event CogChangedEventHandler Changed;
        [NonSerialized] private int suspended;

        public CogSerializableCollectionBase() { }
        protected CogSerializableCollectionBase(SerializationInfo info, StreamingContext context) { CogFieldSerializer.Load(this, info, context); }

        public int ChangedEventSuspended => suspended;
        public void SuspendChangedEvent() => suspended++;
        public void ResumeAndDoNotRaiseChangedEvent() { if (suspended > 0) suspended--; }
        public void ResumeAndRaiseChangedEvent() { if (suspended > 0 && --suspended == 0) Changed?.Invoke(this, new CogChangedEventArgs(1)); }

        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); OnChanged(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); OnChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); OnChanged(); }
        protected override void ClearItems() { base.ClearItems(); OnChanged(); }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) => CogFieldSerializer.Save(this, info, context);

        private void OnChanged() { if (suspended == 0) Changed?.Invoke(this, new CogChangedEventArgs(1)); }
    }
}

namespace Cognex.VisionPro.Implementation.Internal
{
    /// <summary>
    /// Saves and restores every instance field of an object's class and base classes, except [NonSerialized]
    /// fields, delegates, values that cannot be serialized, and fields marked [CogSerializationOptions] whose
    /// options the StreamingContext's CogSerializationOptionsConstants leave out.
    /// </summary>
    public static class CogFieldSerializer
    {
        public static void Save(object obj, SerializationInfo info, StreamingContext context)
        {
            var options = context.Context is CogSerializationOptionsConstants o ? o : CogSerializationOptionsConstants.All;
            foreach (var field in Fields(obj.GetType()))
            {
                var value = field.GetValue(obj);
                var attribute = field.GetCustomAttribute<CogSerializationOptionsAttribute>();
                if (attribute != null && (options & attribute.Options) != attribute.Options) continue;
                if (value == null || value.GetType().IsSerializable) info.AddValue(Key(field), value, field.FieldType);
            }
        }

        public static void Load(object obj, SerializationInfo info, StreamingContext context)
        {
            var values = new Dictionary<string, object>();
            foreach (SerializationEntry entry in info) values[entry.Name] = entry.Value;
            foreach (var field in Fields(obj.GetType()))
                if (values.TryGetValue(Key(field), out object value)) field.SetValue(obj, value);
        }

        private static string Key(FieldInfo field) => field.DeclaringType.Name + "." + field.Name;

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (; type != null && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(field.FieldType)) yield return field;
        }
    }
}
