/*
 * Progress callback shape; handlers receive the NotifyObject directly rather than an EventArgs.
 */
using System;

namespace QUAVOVEX.DigitalSignature
{
    public delegate void EventNotifyDelegate(Object sender,NotifyObject e);
}
