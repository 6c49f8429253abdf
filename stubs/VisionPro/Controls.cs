// Stand-in for Cognex VisionPro, written from the product's callers: displays and edit controls as plain Windows
// Forms controls that hold what they are given and draw nothing (a shape editor lists its shape's properties),
// and the line-normal graphic manager of LineMax.
using System.Windows.Forms;

namespace Cognex.VisionPro
{
    /// <summary>Edits one shape, its Subject, as a grid of its properties.</summary>
    public class CogShapeEditControlBaseV2 : PropertyGrid
    {
        public ICogShape Subject { get => (ICogShape)SelectedObject; set => SelectedObject = value; }
        public bool HideSelectedSpaceName { get; set; }
        public void SetSubjectAndInitialize(ICogShape subject) => Subject = subject;
    }

    public class CogEllipseEditV2 : CogShapeEditControlBaseV2 { }
    public class CogCircularArcEditV2 : CogShapeEditControlBaseV2 { }
    public class CogCircularAnnulusSectionEditV2 : CogShapeEditControlBaseV2 { }
    public class CogLineSegmentEditV2 : CogShapeEditControlBaseV2 { }
    public class CogRectangleAffineEditV2 : CogShapeEditControlBaseV2 { }
}

namespace Cognex.VisionPro.Controls
{
    /// <summary>Edits one tool, its Subject.</summary>
    public class CogToolEditControlBaseV2 : Control
    {
        public ICogTool Subject { get; set; }
    }
}

namespace Cognex.VisionPro.ToolBlock
{
    public class CogToolBlockEditV2 : Controls.CogToolEditControlBaseV2
    {
        public new CogToolBlock Subject { get => (CogToolBlock)base.Subject; set => base.Subject = value; }
    }
}

namespace Cognex.VisionPro.Display
{
    /// <summary>Shows an image with static and interactive graphics.</summary>
    public class CogDisplay : Control
    {
        public ICogImage Image { get; set; }
        public CogGraphicCollection StaticGraphics { get; } = new CogGraphicCollection();
        public CogGraphicInteractiveCollection InteractiveGraphics { get; } = new CogGraphicInteractiveCollection();
    }

    /// <summary>Shows a record (an image with its graphics).</summary>
    public class CogRecordDisplay : CogDisplay
    {
        public ICogRecord Record { get; set; }
    }
}

namespace Cognex.VisionPro.LineMax.Implementation.Internal
{
    /// <summary>Keeps a line-normal angle and the graphic that shows it.</summary>
    public class CogLineNormalGraphicManager
    {
        public CogCoordinateSpaceAngle NormalAngle { get; set; } = new CogCoordinateSpaceAngle();
        public CogCompositeShape LineNormalGraphic { get; } = new CogCompositeShape { Interactive = true };
    }
}
