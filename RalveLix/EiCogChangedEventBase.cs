/*
 * Counts nested suspensions of the Changed event; while any suspension is open, each change's
 * flags are ORed into one pending mask, and that mask is raised as a single event when the last
 * suspension is resumed.
 */
using System;
using System.ComponentModel;
using Cognex.VisionPro;

namespace RalveLix
{
    [Serializable]
    public abstract class EiCogChangedEventBase : ICogChangedEvent
    {
        [Browsable(false)]
        public int ChangedEventSuspended { get => changedEventSuspendedCounter_; private set => changedEventSuspendedCounter_ = value; }
        
        [NonSerialized]
        protected StateFlagsCollection stateFlags = new StateFlagsCollection(typeof(EiCogChangedEventBase));
        [NonSerialized]
        protected const Int64 SfNextSf = 0x1L;

        public StateFlagsCollection StateFlags { get { return this.stateFlags; } }

        public event CogChangedEventHandler Changed;

        /// <summary>
        /// Only the resume that brings the count to zero raises the event, carrying every flag
        /// gathered since the first suspend. A resume with nothing suspended does nothing.
        /// </summary>
        public void ResumeAndRaiseChangedEvent()
        {
            if (ChangedEventSuspended > 0)
            {
                ChangedEventSuspended--;
                if (ChangedEventSuspended == 0)
                {
                    Changed?.Invoke(this, new CogChangedEventArgs(suspendedFlags_));
                    suspendedFlags_ = 0;
                }
            }
        }

        /// <summary>
        /// Flags gathered so far are not cleared here, so they are reported by the next resume that
        /// does raise the event.
        /// </summary>
        public void ResumeAndDoNotRaiseChangedEvent()
        {
            if (ChangedEventSuspended > 0)
            {
                ChangedEventSuspended--;
            }
        }

        public void SuspendChangedEvent()
        {
            ChangedEventSuspended++;
        }

        protected void OnChanged(Int64 flags)
        {
            if (ChangedEventSuspended > 0)
                suspendedFlags_ |= flags;
            else
                Changed?.Invoke(this, new CogChangedEventArgs(flags));
        }

        [NonSerialized]
        private int changedEventSuspendedCounter_;
        [NonSerialized]
        private Int64 suspendedFlags_;
    }
}
