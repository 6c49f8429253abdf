/*
 * Records one ViDi tag's name, score and colour, together with the rectangle its view covers in
 * image coordinates. The constructor composes the image transform with the view's pose, maps the
 * view's centre through the result, and places a view-sized rectangle mapped by the same transform
 * at that point. For XML the rectangle object is skipped and carried instead as the string from
 * Utils.CogObjectToString, which the ViewRectangleBase64 setter reads back.
 */
using Cognex.VisionPro;
using System.Xml.Serialization;
using System.Diagnostics;

namespace RalveLix
{
    [System.Serializable]
    public class ViDiTag
    {
        public string Name { get; set; } = string.Empty;
        public double Score { get; set; }
        public string Color { get; set; } = string.Empty;
        [XmlIgnore]
        public CogRectangleAffine ViewRectangle { get; private set; }
        [XmlAttribute("ViewRectangle")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string ViewRectangleBase64
        {
            get
            {
                return Utils.CogObjectToString(this.ViewRectangle);
            }
            set
            {
                // A null string leaves the current rectangle unchanged.
                if (value != null)
                    ViewRectangle = Utils.CogObjectFromString<CogRectangleAffine>(value);
            }
        }
        private ViDiTag() { }
        public ViDiTag(ViDi2.IView view, ViDi2.ITag tag, CogTransform2DLinear imgXform)
        {
            // A null tag gives a null name and colour, replacing the empty-string defaults, and a
            // score of zero.
            this.Name = tag?.Name;
            this.Score = tag == null ? 0.0 : tag.Score;
            this.Color = tag?.Color;

            // Bounding rectangle for the sample
            CogTransform2DLinear combinedXform = imgXform.Compose(view.Pose.ToLinear2DTransform());

            // Transform the inspection point to the combined xform
            combinedXform.MapPoint(view.Size.Width / 2.0, view.Size.Height / 2.0, out double scaleXsampleOrigin, out double scaleYsampleOrigin);

            // The rectangle starts in view pixels. MapLinear then scales and turns it, and its
            // centre is overwritten with the mapped view centre. Example: a 200 by 100 view maps
            // its centre point (100, 50).
            CogRectangleAffine sampleRect = new CogRectangleAffine
            {
                SideXLength = view.Size.Width,          // always in pixels
                SideYLength = view.Size.Height          // always in pixels
            };
            sampleRect = sampleRect.MapLinear(combinedXform, CogCopyShapeConstants.All); // scale the rect to the image display
            sampleRect.CenterX = scaleXsampleOrigin;       // position it at the proper location in the scaled image display
            sampleRect.CenterY = scaleYsampleOrigin;
            this.ViewRectangle = sampleRect;
        }

        public override string ToString()
        {
            // The score shows one to three decimals: 0.5 prints "0.5", and 0.12345 prints "0.123".
            return $"Name: {this.Name}, Score: {this.Score:0.0##}, Color: {this.Color}";
        }

        /// <summary>
        /// Converting a tag to a string yields its name. A null tag cannot be converted, because
        /// Name is read directly.
        /// </summary>
        public static implicit operator string(ViDiTag t)
        {
            return t.Name;
        }
    }
}
