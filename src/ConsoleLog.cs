/*
 * Console sink for the logging interface: each message is formatted with string.Format and written
 * as one line.
 */
using System;

namespace ValneRex.PEM.SharePoint.WSS3TemplatesTool
{
    class ConsoleLog : ILog
    {
        #region ILog members

        public void Message(string message, params object[] args)
        {
            Console.WriteLine(string.Format(message, args));
        }

        public void Exception(Exception e)
        {
            Message("Exception {0}:\n{1}\n{2}", e.GetType(), e.Message, e.StackTrace);
            // Walks the inner-exception chain from outer to inner; only the outermost exception
            // gets its stack trace printed.
            while (e.InnerException != null)
            {
                e = e.InnerException;
                Message("Inner exception {0}:\n{1}", e.GetType(), e.Message);
            }
        }

        #endregion
    }
}
