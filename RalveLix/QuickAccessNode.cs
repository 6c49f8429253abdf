using System.Windows.Forms;

namespace RalveLix
{
    /// <summary>
    /// What a quick access entry of a script's function tree gives back.
    /// </summary>
    public enum Results
    {
        None
    }

    /// <summary>
    /// An entry of a script's function tree: its text, and the member of the script object it puts in the script.
    /// </summary>
    public class QuickAccessNode : TreeNode
    {
        public QuickAccessNode(string text, string member, Results results) : base(text)
        {
            Name = member;
            Results = results;
        }

        public Results Results { get; }
    }
}
