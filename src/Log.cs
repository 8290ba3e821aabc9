/*
 * Static fan-out logger: every Message or Exception call goes to each sink in Logs, in the order
 * the sinks were added. With no sinks registered, output is dropped.
 */
using System;
using System.Collections.Generic;

namespace ValneRex.PEM.SharePoint.WSS3TemplatesTool
{
    class Log
    {
        public static readonly List<ILog> Logs = new List<ILog>();

        public static void Message(string message, params object[] args)
        {
            foreach (ILog log in Logs)
                log.Message(message, args);
        }

        public static void Exception(Exception e)
        {
            foreach (ILog log in Logs)
                log.Exception(e);
        }
    }
}
