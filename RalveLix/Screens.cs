// The screen types the jobs name, in their plainest form; the program's screens come with its start.
using System;
using System.Threading;
using System.Windows.Forms;

namespace RalveLix
{
    /// <summary>
    /// The program as a whole.
    /// </summary>
    public static class EiService
    {
        /// <summary>
        /// Runs work on the program's main thread, the one its windows live on.
        /// </summary>
        public static MainThreadInvoker MainThread { get; set; } = new MainThreadInvoker(SynchronizationContext.Current);
    }

    /// <summary>
    /// Runs work through a thread's synchronization context (the windows' thread once the program shows a
    /// window); without one, on the calling thread.
    /// </summary>
    public class MainThreadInvoker
    {
        private readonly SynchronizationContext context;

        public MainThreadInvoker(SynchronizationContext context)
        {
            this.context = context ?? new SynchronizationContext();
        }

        public void Invoke(Action action) => context.Send(_ => action(), null);
    }

    /// <summary>
    /// A node of a job script's tool tree: a tool block or tool the script can reach.
    /// </summary>
    public class ToolNode : TreeNode
    {
        public ToolNode(CommonJobConfiguration job, CSharpScriptDefinition script, string text, string name, string toolTip, string imageKey = null, string selectedImageKey = null) : base(text)
        {
            Job = job;
            Script = script;
            Name = name;
            ToolTipText = toolTip;
            ImageKey = imageKey;
            SelectedImageKey = selectedImageKey;
        }

        public CommonJobConfiguration Job { get; }
        public CSharpScriptDefinition Script { get; }
    }

    /// <summary>
    /// Texts the screens show.
    /// </summary>
    public static class ResourceText
    {
        public const string PostToolBlock = "Post Tool Block";
        public const string PostToolBlockDescription = "The tool block that runs after the ViDi tool, on its results";
    }

    /// <summary>
    /// The editor of a ViDiTool.
    /// </summary>
    public class ViDiToolEdit : Control
    {
    }
}
