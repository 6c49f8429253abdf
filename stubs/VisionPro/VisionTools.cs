// Stand-in for Cognex VisionPro, written from the product's callers: the vision tools they name (mostly as tool
// kinds for settings panels). Each is plain: it runs on its InputImage, reports Accept (Error without an image)
// and has no results.
using System;
using System.Runtime.Serialization;
using Cognex.VisionPro.Implementation;

namespace Cognex.VisionPro.PMAlign
{
    /// <summary>
    /// Like every tool below, this stub finds nothing and has no result properties. The real
    /// VisionPro tool searches the image for a trained pattern and reports its matches. Here only a
    /// missing InputImage changes the outcome.
    /// </summary>
    [Serializable] public class CogPMAlignTool : CogImageToolBase { public CogPMAlignTool() { } protected CogPMAlignTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
}

namespace Cognex.VisionPro.Caliper
{
    [Serializable] public class CogCaliperTool : CogImageToolBase { public CogCaliperTool() { } protected CogCaliperTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class CogFindLineTool : CogImageToolBase { public CogFindLineTool() { } protected CogFindLineTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class CogFindCircleTool : CogImageToolBase { public CogFindCircleTool() { } protected CogFindCircleTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class CogFindEllipseTool : CogImageToolBase { public CogFindEllipseTool() { } protected CogFindEllipseTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
}

namespace Cognex.VisionPro.Blob
{
    [Serializable] public class CogBlobTool : CogImageToolBase { public CogBlobTool() { } protected CogBlobTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
}

namespace Cognex.VisionPro.ID
{
    [Serializable] public class CogIDTool : CogImageToolBase { public CogIDTool() { } protected CogIDTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
}

namespace Cognex.VisionPro.ImageProcessing
{
    [Serializable] public class CogImageConvertTool : CogImageToolBase { public CogImageConvertTool() { } protected CogImageConvertTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class CogHistogramTool : CogImageToolBase { public CogHistogramTool() { } protected CogHistogramTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class CogIPOneImageTool : CogImageToolBase { public CogIPOneImageTool() { } protected CogIPOneImageTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
}

namespace Cognex.VisionPro.CalibFix
{
    [Serializable] public class CogFixtureTool : CogImageToolBase { public CogFixtureTool() { } protected CogFixtureTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
}

namespace Cognex.VisionPro.LineMax
{
    [Serializable] public class CogLineMaxTool : CogImageToolBase { public CogLineMaxTool() { } protected CogLineMaxTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
}

namespace Cognex.VisionPro.ColorSegmenter
{
    [Serializable] public class CogColorSegmenterTool : CogImageToolBase { public CogColorSegmenterTool() { } protected CogColorSegmenterTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
}

namespace Cognex.VisionPro3D
{
    /// <summary>
    /// The real VisionPro 3D tools take 3D or range-image input and compute geometry from it. These
    /// stubs use the same 2D InputImage check as the rest.
    /// </summary>
    [Serializable] public class Cog3DPatMaxTool : CogImageToolBase { public Cog3DPatMaxTool() { } protected Cog3DPatMaxTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class Cog3DRangeImagePlaneEstimatorTool : CogImageToolBase { public Cog3DRangeImagePlaneEstimatorTool() { } protected Cog3DRangeImagePlaneEstimatorTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class Cog3DRangeImageHeightCalculatorTool : CogImageToolBase { public Cog3DRangeImageHeightCalculatorTool() { } protected Cog3DRangeImageHeightCalculatorTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class Cog3DRangeImageVolumeCalculatorTool : CogImageToolBase { public Cog3DRangeImageVolumeCalculatorTool() { } protected Cog3DRangeImageVolumeCalculatorTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
    [Serializable] public class Cog3DVisionDataRerenderTool : CogImageToolBase { public Cog3DVisionDataRerenderTool() { } protected Cog3DVisionDataRerenderTool(SerializationInfo info, StreamingContext context) : base(info, context) { } }
}
