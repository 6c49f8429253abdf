/*
 * Holds a tool's type name and name as a value compared by both fields. Equals and GetHashCode
 * agree, which lets SequenceEqual compare saved lists with workspace lists.
 */
namespace RalveLix
{
    public class ViDiToolInfo
    {
        public ViDiToolInfo()
        {
        }

        public override bool Equals(object obj)
        {
            if (obj is ViDiToolInfo viDiToolInfo && viDiToolInfo.ToolType == ToolType && viDiToolInfo.Name == Name)
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            return (ToolType, Name).GetHashCode();
        }

        public string ToolType = string.Empty;
        public string Name = string.Empty;
    }
}
