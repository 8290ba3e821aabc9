/*
 * Contract for log sinks that receive formatted messages and exceptions.
 */
using System;

namespace ValneRex.PEM.SharePoint.WSS3TemplatesTool
{
    interface ILog
    {
        void Message(string message, params object[] args);
        void Exception(Exception e);
    }
}
