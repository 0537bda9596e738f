/*
 * Static front for the program's logger: Logger must be assigned before any writeLine call, or
 * that call throws a NullReferenceException.
 */
using System;

namespace DesktopDictation
{
    public static class Logging
    {
        public static DDCaptureLogger Logger { get; set; }

        public static void writeLine(string line)
        {
            Logger.writeLine(line);
        }

        public static void writeLine(string line, Exception ex)
        {
            Logger.writeLine(line, ex);
        }
    }
}
