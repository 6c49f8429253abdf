using Cognex.PLC;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection.Emit;
using System.Xml.Serialization;

namespace Cognex.PLCDirect
{
    public class JobVerificationInfo
    {
        [XmlAttribute, DisplayName("Batch Number")]
        public int BatchNumber { get; set; }
        [XmlAttribute, DisplayName("Camera")]
        public string CameraName { get; set; }
        [XmlAttribute, DisplayName("Job Number")]
        public int JobNumber { get; set; }

        [XmlIgnore, Browsable(false)]
        public System.IO.FileInfo JobFile { get; set; }
        [XmlIgnore, Browsable(false)]
        public JobVerificationState State { get; set; }
        [XmlIgnore, Browsable(false)]
        public List<ImageResultInfo> ShouldPassImages { get; set; }
        [XmlIgnore, Browsable(false)]
        public List<ImageResultInfo> ShouldFailImages { get; set; }
        [XmlIgnore, Browsable(false)]
        public string VerifyFolderBasePath { get; set; }

        [XmlIgnore, DisplayName("Total Images")]
        public int TotalImages
        {
            get
            {
                if (ShouldPassImages == null || ShouldFailImages == null)
                {
                    return -1;
                }

                int total = ShouldPassImages.Count + ShouldFailImages.Count;

                return total;          
            }
        }

        [XmlIgnore, DisplayName("Accepts")]
        public int PassCount
        {
            get
            {
                if (ShouldPassImages == null)
                {
                    return -1;
                }

                return ShouldPassImages.Count(x => x.ImagePath != null && x.CorrectResult == true);
            }
        }

        [XmlIgnore, DisplayName("Rejects")]
        public int FailCount
        {
            get
            {
                if (ShouldFailImages == null)
                {
                    return -1;
                }

                return ShouldFailImages.Count(x => x.ImagePath != null && x.CorrectResult == true);
            }
        }

        [XmlIgnore, DisplayName("False Rejects")]
        public int FalseRejectCount
        {
            get
            {
                if (ShouldPassImages == null)
                {
                    return -1;
                }

                return ShouldPassImages.Count(x => x.ImagePath != null && x.CorrectResult == false);
            }
        }

        [XmlIgnore, DisplayName("False Accepts")]
        public int FalseAcceptCount
        {
            get
            {
                if (ShouldFailImages == null)
                {
                    return -1;
                }

                return ShouldFailImages.Count(x => x.ImagePath != null && x.CorrectResult == false);

            }
        }

        [XmlIgnore]
        public int Progress
        {
            get
            {
                if (ShouldPassImages == null || ShouldFailImages == null)
                {
                    return -1;
                }
                int done = ShouldPassImages.Count(x => x.ImagePath != null && x.CorrectResult != null) + ShouldFailImages.Count(x => x.ImagePath != null && x.CorrectResult != null);

                if (TotalImages == 0)
                {
                    return 0;
                }

                return (int)((double)done / (double)TotalImages * 100.0);
            }
        }
    }
}
