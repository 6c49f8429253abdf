using Cognex.VisionPro;
using System;
using System.Collections.Generic;
using System.Linq;
using RalveLix;
using System.Xml.Serialization;
using System.Reflection;
using System.Drawing;

namespace TemplateTrayInspect
{
    /// <summary>
    /// Base class from which all shapes are derived. 
    /// 
    /// This class holds the "ExtentsShape" property which is the stored 
    /// graphic underlying the Extents. We couldn't really store it directly
    /// without repeating property tagging and editor attribute decoration
    /// so it's a set of abstract methods forwarded through the properties.
    /// </summary>
    [Serializable]
    public abstract class TrayExtentsBase : EiCogChangedEventBase
    {
        /// <summary>
        /// Each flag is its own bit: SfShape 1, SfCount 2, SfLayout 4. Subclasses needing flags of
        /// their own start from SfNextSf (8) so they don't collide with these.
        /// </summary>
        const long Sf0 = 1L; //<! Sf0
        public const long SfShape = Sf0; //!< Property SfShape
        public const long SfCount = Sf0 << 1; //!< Property SfCount
        public const long SfLayout = Sf0 << 2; //!< Property SfLayout 
        protected const long SfNextSf = Sf0 << 3; //!< Inheriting Classes SfNextSf

        public abstract TrayExtentsBase Copy();

        /// <summary>
        /// Override to return the specific Cog Editor Control 
        /// so that the object editor can create an instance.
        /// </summary>
        internal abstract Type EditorType { get; }

        /// <summary>
        /// Override to return the Shape that is created in "SetDefaultExtents".
        /// </summary>
        /// <returns>the Shape underlying the Extents, or null</returns>
        public abstract ICogShape GetExtentsShape();

        /// <summary>
        /// Override to allow editing (copying) in. This can't be the usual 
        /// setter because we don't know what "shape" really is.
        /// </summary>
        /// <param name="shape"></param>
        public abstract void SetExtentsShape(ICogShape shape);

        /// <summary>
        /// Use useable width and height to create a default extents.
        /// Typically this is a rectangle that surround most of the area.
        /// </summary>
        /// <param name="centerX">desired center</param>
        /// <param name="centerY">desired center</param>
        /// <param name="usableWidth">Width in pixels</param>
        /// <param name="usableHeight">Height in pixels</param>
        public abstract void SetDefaultExtents(double centerX, double centerY, double usableWidth, double usableHeight);

        /// <summary>
        /// Enumerates over the regions and labels
        /// </summary>
        /// <param name="regionShape">shape for each region. null means don't include regions</param>
        /// <param name="shapeOverride">Optional overriden shape to use instead of whole extents surface</param>
        /// <returns>centroids and regions</returns>
        public abstract IEnumerable<CogRegionAndLabel> GetRegions(TrayRegionBase regionShape, ICogShape shapeOverride = null);

        /// <summary>
        /// (callback flag) set true in "SetDefaultExtents" or from Editor
        /// </summary>
        internal bool ShapeInitialized { get; set; }

        /// <summary>
        /// Gets the properties that describe the "Count" of regions across a 
        /// particular dimension. Pulls all the properties from the class 
        /// that have the CountProperty attribute.
        /// </summary>
        /// <returns>Dictionary of CountProperties by their display name</returns>
        public Dictionary<string, PropertyInfo> GetCountProperties()
        {
            return TypeExtensionMethods.GetDisplayElementProperties<CountProperty>(GetType());
        }

        /// <summary>
        /// Gets the properties that pertain to optional capability 
        /// like setting a checkerboard pattern.
        /// </summary>
        /// <returns>Dictionary of OptionalProperties by their display name</returns>
        public Dictionary<string, PropertyInfo> GetOptionalProperties()
        {
            return TypeExtensionMethods.GetDisplayElementProperties<OptionalProperty>(GetType());
        }

        [XmlIgnore]
        public ICogShape ExtentsShape
        {
            get { return GetExtentsShape(); }
            set
            {
                // A null shape is ignored, leaving the current shape and its handler in place.
                if (value == null)
                    return;
                // The handler comes off the old shape before it is replaced, so later edits to a
                // shape no longer in use raise nothing here.
                if (ExtentsShape != null)
                    ExtentsShape.Changed -= ExtentsShape_Changed;
                SetExtentsShape(value);
                // Read back through the getter, so the handler goes on whatever shape the subclass
                // actually stored.
                ExtentsShape.Changed += ExtentsShape_Changed;
                OnChanged(SfShape); // we picked "SfShape" arbitrarily
            }
        }

        /// <summary>
        /// Every change to the stored shape, from the editor or from code, is reported as SfShape.
        /// </summary>
        private void ExtentsShape_Changed(object sender, CogChangedEventArgs e)
        {
            OnChanged(SfShape);
        }

        /// <summary>
        /// Passing no region shape leaves every Region null, and labels stay unbuilt. This costs
        /// only the position math. With the checkerboard on, only kept cells are counted.
        /// </summary>
        [XmlIgnore]
        public int RegionCount => GetRegions(null).Count();

        /// <summary>
        /// Enumerate the known types of TrayExtents
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<SelectableListItemInfo> GetOptions()
        {
            // Only types in this assembly that carry SelectableListItemInfo are offered.
            // TrayExtentsEllipse has no such attribute, so it is not listed.
            return Assembly.GetExecutingAssembly().GetTypes()
                        .Where(t => typeof(TrayExtentsBase).IsAssignableFrom(t))
                        .Where(t => t.GetCustomAttribute<SelectableListItemInfo>() != null)
                        .Select(t => t.GetCustomAttribute<SelectableListItemInfo>());
        }

    /// <summary>
    /// Optionally enabled label source with initializer. Expect that when 
    /// labels are not used, the work is not incurred resulting in 
    /// a faster GetRegions evaluation.
    /// </summary>
    internal Lazy<CogGraphicLabel> GetLabel(double x, double y, string text)
        {
            // The label, with its own new bold Font, is built on the first read of Value.
            // Positions whose label is never read cost no label.
            return new Lazy<CogGraphicLabel>(() =>
            {
                return new CogGraphicLabel()
                {
                    Color = CogColorConstants.Blue,
                    BackgroundColor = CogColorConstants.Black,
                    Text = text,
                    X = x,
                    Y = y,
                    Font = new Font(GlobalConstants.DefaultGraphicFont, FontStyle.Bold),
                    Alignment = CogGraphicLabelAlignmentConstants.Center,
                    SelectedSpaceName = ".",
                };
            });
        }

        [NonSerialized]
        protected StateFlagsCollection stateFlags_ = new StateFlagsCollection(typeof(TrayExtentsBase));
    }

    /// <summary>
    /// With built in TrayRegion (and TrayRegionBase) a region is either eithe
    /// Mapped on to the entire results graphic, or applied wherever the bounds "ran out".
    /// 
    /// Say you had a 15x15 cell grid and only one TrayRegion defined. The TrayRegion
    /// would have to already be rotated exactly as the grid was rotated. This class is
    /// here so that the subclasses can get a little closer to doing this automatically.
    /// So if you have a round tray or a circular grid, it can "just work".
    /// 
    /// Besides the shape, this is a good place to name and make the label because it's 
    /// already rotated.
    /// </summary>
    public class CogRegionAndLabel
    {
        /// <summary>
        /// Holds the 1-based position number as text once GetRegions fills it in.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public CogTransform2DLinear Centroid { get; set; }
        /// <summary>
        /// Null when GetRegions was given no region shape.
        /// </summary>
        public Lazy<ICogRegion> Region { get; set; }
        public Lazy<CogGraphicLabel> Label { get; set; }
    }
}
