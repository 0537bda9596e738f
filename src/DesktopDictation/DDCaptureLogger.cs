using System;
using System.IO;
using log4net;

namespace DesktopDictation
{
    public class DDCaptureLogger
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DDCaptureLogger));

        /// <summary>
        /// The file appender in the program's .config names this property, so it has to be set
        /// before log4net is configured.
        /// </summary>
        public void setLogFile()
        {
            GlobalContext.Properties["LogFile"] = Path.Combine(Path.GetTempPath(), "DDCapture.log");
        }

        public void writeLine(string line)
        {
            log.Info(line);
        }

        public void writeLine(string line, Exception ex)
        {
            log.Error(line, ex);
        }
    }
}
