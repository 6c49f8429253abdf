// Stand-in for the inspection camera (a GigE area camera the program acquires from): it hands out the images of
// files, one an acquisition, in turn. Offline it acquires only when asked (Acquire); Online and Live it acquires
// every Interval on its own and raises ImageAcquired (Online the job runs on each image, Live it is only shown).
using Cognex.VisionPro;
using Cognex.VisionPro.ImageFile;
using System;
using System.Collections.Generic;
using System.Threading;

namespace RalveLix
{
    public enum CameraMode
    {
        Offline,
        Online,
        Live
    }

    public class FileCamera
    {
        private readonly Timer timer;
        private CameraMode mode;
        private int next;

        public FileCamera()
        {
            timer = new Timer(_ => ImageAcquired?.Invoke(this, Acquire()));
        }

        public List<string> Files { get; } = new List<string>();
        public int Interval { get; set; } = 1000;

        public event EventHandler<ICogImage> ImageAcquired;

        public CameraMode Mode
        {
            get => mode;
            set
            {
                mode = value;
                timer.Change(mode == CameraMode.Offline ? Timeout.Infinite : Interval, Interval);
            }
        }

        /// <summary>
        /// The next file's image; null without files.
        /// </summary>
        public ICogImage Acquire()
        {
            if (Files.Count == 0)
            {
                return null;
            }
            using (var file = new CogImageFile())
            {
                file.Open(Files[next++ % Files.Count], CogImageFileModeConstants.Read);
                return file[0];
            }
        }
    }
}
