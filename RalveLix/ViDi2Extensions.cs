using System;

namespace RalveLix
{
    public static class ViDi2Extensions
    {
        public static Cognex.VisionPro.CogTransform2DLinear ToLinear2DTransform( this ViDi2.Matrix matrix )
        {
            Cognex.VisionPro.CogTransform2DLinear linearTransform = new Cognex.VisionPro.CogTransform2DLinear();
            // The elements are passed in the order M22, M21, M12, M11, then the offsets; keep this
            // order when changing the call.
            linearTransform.SetMatrixElementsTranslation( matrix.M22, matrix.M21, matrix.M12, matrix.M11,
                matrix.OffsetX, matrix.OffsetY );
            return linearTransform;
        }

        /// <summary>
        /// checks if a IView (as in ISample.Marking.View) is about a Blue Read tool
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static bool IsBlueRead( this ViDi2.IView view )
        {
            // Reads the tool type from the view's parent, so the view needs a parent tool.
            return view.Parent.ToolType == ViDi2.ToolType.BlueRead;
        }

        /// <summary>
        /// returns the IView as a Blue Read view, or null if it is not about a Blue Read
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static ViDi2.IBlueView AsBlueReadView( this ViDi2.IView view )
        {
            // Null when the parent tool is not Blue Read or the view does not implement IBlueView.
            if ( view.IsBlueRead() && view is ViDi2.IBlueView blueView )
                return blueView;
            return null;
        }

        /// <summary>
        /// checks if a ViDi2.IMarking contains data about a Blue Read
        /// </summary>
        /// <param name="marking"></param>
        /// <returns></returns>
        public static bool IsBlueRead( this ViDi2.IMarking marking )
        {
            return marking.ToolType == ViDi2.ToolType.BlueRead;
        }

        /// <summary>
        /// checks if a ViDi2.ITool contains data about a Blue Read
        /// </summary>
        /// <param name="tool"></param>
        /// <returns></returns>
        public static bool IsBlueRead( this ViDi2.ITool tool )
        {
            return tool.Type == ViDi2.ToolType.BlueRead;
        }
    }
}
