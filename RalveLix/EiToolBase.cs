using Cognex.VisionPro.Implementation;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalveLix
{
    /// <summary>
    /// Base of the program's own tools: a VisionPro tool (run, status, records, Changed), saved with the tool block
    /// that holds it. Its state flags are those of CogToolBase (below 32); a derived tool's start at 32.
    /// </summary>
    [Serializable]
    public abstract class EiToolBase : CogToolBase
    {
        protected EiToolBase()
        {
        }

        protected EiToolBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The tool block input terminal each image input (by path) is bound to; an unbound input takes the
        /// block's image input of its position.
        /// </summary>
        public Dictionary<string, string> DataBindings { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The control that edits the tool; null when it has none.
        /// </summary>
        public virtual Type EditControl => null;

        /// <summary>
        /// Whether the tool may be run on its own from its settings.
        /// </summary>
        public virtual bool CanTestRun => true;

        /// <summary>
        /// Whether an output holds a value after the last run.
        /// </summary>
        public virtual bool IsOutputValid(ToolPropertyInfo prop) => true;
    }
}
