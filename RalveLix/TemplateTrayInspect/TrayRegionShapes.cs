/*
 * Defines the region shapes placed at each tray position: an abstract base for size, default
 * sizing, copying and a lazily built VisionPro region centered on a point, plus circle and
 * rectangle versions. Size setters raise Changed with SfSize so listeners can rebuild regions.
 * GetOptions scans this assembly for types derived from the base that carry
 * SelectableListItemInfo, so a new shape shows up in selection lists once it is tagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Cognex.VisionPro;
using RalveLix;

namespace TemplateTrayInspect
{
    [Serializable]
    public abstract class TrayRegionBase : EiCogChangedEventBase
    {
        [XmlIgnore]
        private const long Sf0 = 1L;
        public const long SfSize = 1L;
        protected const long SfNextSf = 2L;

        public abstract TrayRegionBase Copy();

        public abstract double GetShapeWidth();

        public abstract double GetShapeHeight();

        public abstract void SetDefaultWidthHeight(double width, double height);

        /// <summary>
        /// Returns a Lazy so that the CogCircle or CogRectangleAffine is built only when Value is
        /// first read. The closure reads the current size at that moment, not when the Lazy is
        /// created.
        /// </summary>
        public abstract Lazy<ICogRegion> GetCogRegion(double centerX, double centerY, double rotation = 0.0);

        /// <summary>
        /// Collects the properties marked with SizeProperty through GetDisplayElementProperties, so
        /// adding a tagged property exposes it for editing.
        /// </summary>
        public Dictionary<string, PropertyInfo> GetSizeProperties() => GetType().GetDisplayElementProperties<SizeProperty>();

        /// <summary>
        /// A type is listed only if it both derives from TrayRegionBase and has the attribute; each
        /// listed entry is that attribute instance.
        /// </summary>
        public static IEnumerable<SelectableListItemInfo> GetOptions() => Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => typeof(TrayRegionBase).IsAssignableFrom(t))
            .Where(t => t.GetCustomAttribute<SelectableListItemInfo>() != null)
            .Select(t => t.GetCustomAttribute<SelectableListItemInfo>());

        [NonSerialized]
        protected StateFlagsCollection stateFlags_ = new StateFlagsCollection(typeof(TrayRegionBase));
    }

    [Serializable]
    [SelectableListItemInfo("Circle", typeof(TrayRegionCircle))]
    public class TrayRegionCircle : TrayRegionBase
    {
        [SizeProperty("Diameter")]
        public double Diameter
        {
            get => diameter_;
            set
            {
                diameter_ = value;
                OnChanged(SfSize);
            }
        }

        /// <summary>
        /// The rotation argument is ignored because a circle is the same at any angle; Radius is
        /// half the diameter, so 50 gives 25.
        /// </summary>
        public override Lazy<ICogRegion> GetCogRegion(double centerX, double centerY, double rotation = 0) =>
            new Lazy<ICogRegion>(() => new CogCircle
            {
                CenterX = centerX,
                CenterY = centerY,
                Radius = Diameter / 2.0
            });

        public override double GetShapeHeight() => Diameter;

        public override double GetShapeWidth() => Diameter;

        public override void SetDefaultWidthHeight(double width, double height)
        {
            // A circle averages the two sizes; for example, width 40 and height 60 give a diameter
            // of 50.
            Diameter = ((width + height) / 2.0);
        }

        /// <summary>
        /// The copy has the same diameter but none of the original's Changed subscribers.
        /// </summary>
        public override TrayRegionBase Copy() => new TrayRegionCircle { Diameter = Diameter };

        private double diameter_ = 50;
    }

    [Serializable]
    [SelectableListItemInfo("Rectangle", typeof(TrayRegionRectangle))]
    public class TrayRegionRectangle : TrayRegionBase
    {
        [SizeProperty("Width")]
        public double Width
        {
            get => width_;
            set
            {
                width_ = value;
                OnChanged(SfSize);
            }
        }

        [SizeProperty("Height")]
        public double Height
        {
            get => height_;
            set
            {
                height_ = value;
                OnChanged(SfSize);
            }
        }

        public override double GetShapeHeight() => Height;

        public override double GetShapeWidth() => Width;

        /// <summary>
        /// Each setter raises its own SfSize event, so a listener sees two changes unless events
        /// are suspended around the call.
        /// </summary>
        public override void SetDefaultWidthHeight(double width, double height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Width becomes SideXLength and Height becomes SideYLength before rotation. The solid
        /// arrow marks the X side and the plain arrow marks the Y side.
        /// </summary>
        public override Lazy<ICogRegion> GetCogRegion(double centerX, double centerY, double rotation = 0.0) =>
            new Lazy<ICogRegion>(() => new CogRectangleAffine
            {
                CenterX = centerX,
                CenterY = centerY,
                SideXLength = Width,
                SideYLength = Height,
                Rotation = rotation,
                XDirectionAdornment = CogRectangleAffineDirectionAdornmentConstants.SolidArrow,
                YDirectionAdornment = CogRectangleAffineDirectionAdornmentConstants.Arrow
            });

        /// <summary>
        /// The copy has the same sizes but none of the original's Changed subscribers.
        /// </summary>
        public override TrayRegionBase Copy() => new TrayRegionRectangle
        {
            Height = Height,
            Width = Width
        };

        private double width_ = 50;
        private double height_ = 50;
    }
}
