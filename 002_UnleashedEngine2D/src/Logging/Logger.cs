namespace UnleashedEngine2D.Logging
{
    using EasyStorage;
    using System;
    using System.IO;

    /// <summary>
    /// Handles writing logs for the engine
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Log container title name
        /// </summary>
        private const string containerName = "Log Container";
        /// <summary>
        /// Not used by any method here; entries stay in the in-memory buffer.
        /// </summary>
        private readonly ISaveDevice saveDevice;
        private TextWriter logBuffer;

        /// <summary>
        /// Constructor
        /// </summary>
        public Logger()
        {
            // Entries are held in memory in a StringWriter, so they last only as long as this
            // instance.
            logBuffer = new StringWriter();
            saveDevice = new SharedSaveDevice();
        }

        /// <summary>
        /// Flushes the file to the log writer
        /// </summary>
        /// <param name="writer">The log writer</param>
        private void FlushFile(Stream writer)
        {
            // flush buffer
            logBuffer.Flush();

            // Write all buffered data to the log
            StreamWriter fileWriter = new StreamWriter(writer);
            // Writing a StringWriter writes its ToString(), which is every entry buffered so far.
            fileWriter.Write(logBuffer);
            fileWriter.Flush();
        }

        /// <summary>
        /// Writes an error to the log
        /// </summary>
        public void LogError(String msg)
        {
            // Tabs become five spaces, so an entry's layout does not depend on the viewer's tab
            // width.
            msg = msg.Replace("\t", "     ");

            // Each line gets a severity tag, (E), (I) or (W), e.g. "(E) - Load failed".
            String fMsg = string.Format(@"{0} - {1}", "(E)", msg);
            logBuffer.WriteLine(fMsg);
        }

        /// <summary>
        /// Writes an info to the log
        /// </summary>
        public void LogInfo(String msg)
        {
            msg = msg.Replace("\t", "     ");

            String fMsg = string.Format(@"{0} - {1}", "(I)", msg);
            logBuffer.WriteLine(fMsg);
        }

        public void FinishLogger()
        {
        }

        /// <summary>
        /// Writes a warning to the log
        /// </summary>
        public void LogWarning(String msg)
        {
            msg = msg.Replace("\t", "     ");

            String fMsg = string.Format(@"{0} - {1}", "(W)", msg);
            logBuffer.WriteLine(fMsg);
        }
    }
}
