/*
 * Progress message stamped with local time at construction; both values are read-only afterwards.
 */
using System;

namespace QUAVOVEX.DigitalSignature
{
    public class NotifyObject
    {
        public string NotifyDescription { get; }
        public DateTime NotifyTime { get; }
        public NotifyObject(string notifyMessage)
        {
            this.NotifyDescription = notifyMessage;

            this.NotifyTime = DateTime.Now;
        }

    }
}
