/*
 * TagDirection is a flag set, so directions can combine; TagFunction gives each tag role a fixed
 * number from 1 to 30.
 */
using System;

namespace Cognex.PLCDirect
{
    [Flags]
    public enum TagDirection { Input = 0x0001, Output = 0x0002, ApplicationInput = 0x0004, ApplicationOutput = 0x0008 };

    public enum TagFunction
    {
        PLCTrigger = 1, PLCClear = 2, Heartbeat = 3, Status = 4, JobNumber = 5, JobNumberEcho = 6, PartSerialNumber = 7, 
        PartModel = 8, CameraName = 9, SystemIPAddress = 10, ClearImage = 11, AcquisitionID = 12, InspectionID = 13,
        AcquisitionAbort = 14, VerificationStart = 15, VerificationJobBatch = 16, VerificationJobBatchEcho = 17,
        VerificationAck = 18, VerificationResult = 19, VerificationProgress = 20, RefreshCameraStatus = 21, 
        SecondaryMonitorImage = 22, SecondaryMonitorImageEcho = 23, JobFileName = 24, JobProcessingTime = 25,
        /// <summary>
        /// UserLevelEcho and UserName take the implicit values 28 and 29, so Custom = 30 follows
        /// with no gap.
        /// </summary>
        JobAcquisitionTime = 26, UserLevel = 27, UserLevelEcho, UserName, Custom = 30
    }
}
