/*
 * Wraps a NotifyObject in EventArgs; the readonly field fixes it at construction.
 */
using System;

namespace QUAVOVEX.DigitalSignature
{
    public class EventNotifyHandlerArgs : EventArgs
    {
        public readonly NotifyObject notifyMessage;

        public EventNotifyHandlerArgs(NotifyObject message)
        {
            this.notifyMessage = message;
        }
    }
}
