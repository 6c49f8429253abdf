// Stand-in for Cognex VisionPro, written from the product's callers: the tool group and the tool block, which hold
// tools and run them in order, and the tool block's input and output terminals (a property grid's editor adds image
// input terminals).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Runtime.Serialization;
using Cognex.VisionPro.Implementation;

namespace Cognex.VisionPro.ToolGroup
{
    /// <summary>Runs its tools in order, skipping DisabledTools; its result is the worst result of the tools run.</summary>
    [Serializable]
    public class CogToolGroup : CogToolBase
    {
        public CogToolGroup() { }
        protected CogToolGroup(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public CogToolCollection Tools { get; } = new CogToolCollection();
        public CogToolCollection DisabledTools { get; } = new CogToolCollection();

        protected override CogToolResultConstants InternalRun(ref string message)
        {
            var worst = CogToolResultConstants.Accept;
            foreach (var tool in Tools)
            {
                if (DisabledTools.Contains(tool)) continue;
                tool.Run();
                // Any value outside the defined ones (a tool's own -1, say) counts as worse than Error.
                if ((uint)tool.RunStatus.Result <= (uint)worst) continue;
                worst = tool.RunStatus.Result;
                message = tool.Name + ": " + tool.RunStatus.Message;
            }
            return worst;
        }
    }
}

namespace Cognex.VisionPro.ToolBlock
{
    /// <summary>A tool group with named input and output terminals; scripts and links between terminals are not run.</summary>
    [Serializable]
    public class CogToolBlock : ToolGroup.CogToolGroup
    {
        public CogToolBlock() { }
        protected CogToolBlock(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public CogToolBlockTerminalCollection Inputs { get; } = new CogToolBlockTerminalCollection();
        public CogToolBlockTerminalCollection Outputs { get; } = new CogToolBlockTerminalCollection();
    }

    [Serializable]
    public class CogToolBlockTerminal
    {
        public CogToolBlockTerminal(string name, Type valueType) { Name = name; ValueType = valueType; }
        public string Name { get; }
        public Type ValueType { get; }
        public object Value { get; set; }
    }

    /// <summary>Terminals by position or by name.</summary>
    [Serializable]
    [Editor(typeof(CogToolBlockTerminalCollectionEditor), typeof(UITypeEditor))]
    public class CogToolBlockTerminalCollection : KeyedCollection<string, CogToolBlockTerminal>
    {
        protected override string GetKeyForItem(CogToolBlockTerminal item) => item.Name;
    }

    /// <summary>Edits a terminal collection in a property grid: Add makes an image input terminal under a name not yet taken.</summary>
    public class CogToolBlockTerminalCollectionEditor : CollectionEditor
    {
        private readonly HashSet<string> names = new HashSet<string>();

        public CogToolBlockTerminalCollectionEditor(Type type) : base(type) { }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            names.Clear();
            foreach (CogToolBlockTerminal terminal in (CogToolBlockTerminalCollection)value) names.Add(terminal.Name);
            return base.EditValue(context, provider, value);
        }

        protected override object CreateInstance(Type itemType)
        {
            string name = "InputImage";
            for (int i = 1; !names.Add(name); i++) name = "InputImage" + i;
            return new CogToolBlockTerminal(name, typeof(ICogImage));
        }
    }
}
