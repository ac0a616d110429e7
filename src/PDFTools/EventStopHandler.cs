/*
 * Defines a delegate type for handlers that receive a sender object and a Boolean stop flag.
 */
using System;

namespace PDFTools
{
    public delegate void EventStopHandler(Object sender, Boolean stop);
}
