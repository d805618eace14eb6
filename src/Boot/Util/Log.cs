using System;
using System.IO;
using UnityEngine;
using Stream = System.IO.Stream;

namespace Rebar.Util
{
    /// <summary>Log is meant to replace the <c>android.util.Log</c> class on Android.  As with all 
    /// of the android.util classes, you'll probably want to do a using of this class.  Basic
    /// usage follows:
    /// <code>
    /// using Log = Rebar.Util.Log;
    /// 
    /// Log.TagD("Tag", "Some debug information in a format string: {0}, {1}", value1, value2);
    /// Log.TagW("Tag", "Warning message");
    /// Log.TagE("Tag", "Error message", exception);
    /// </code>
    /// Alternatively, use the methods that don't take a tag as the first parameter:
    /// <code>
    /// Log.D("Some debug information in a format string: {0}, {1}", value1, value2);
    /// Log.W("Warning message");
    /// Log.E("Error message", exception);
    /// </code>
    /// 
    /// Note that all of the methods can be called with no format parameters.  This is safe,
    /// even for format strings that contain their own formatting codes.  A format string
    /// ("Hi there, {0}") with no parameters is perfectly valid until you start to access
    /// those parameters.  It's only when you attempt to insert the non-existent parameters
    /// that an exception is thrown, which is the desired behavior.
    /// </summary>
    public static class Log
    {
        /// <summary>The tag attached to all tagless log messages.</summary>
        private const string CS_LOG = "CSLog";

        /// <summary>
        /// Null means file logging is off. Every read and write of this field happens while holding
        /// lockObject.
        /// </summary>
        private static BinaryWriter logFile;

        /// <summary>The maximum log file size</summary>
        private static int maxLogSize = 16 * 1024;     // 16k seems like a reasonable limit

        /// <summary>Lock object for locking the whole class for writing the log file body</summary>
        private static object lockObject = new object();

        /// <summary>Start logging all logging output to a log file in addition to the standard logging</summary>
        public static void StartLoggingToFile()
        {
            // C# lock is re-entrant on the same thread, so CopyLogFile can call this while already
            // holding the lock.
            lock (lockObject)
            {
                if (logFile == null)
                {
                }
            }
        }

        /// <summary>Stop logging all logging output to a log file in addition to the standard logging</summary>
        public static void StopLoggingToFile()
        {
            // Re-entrant for the same reason as StartLoggingToFile, since CopyLogFile calls this
            // under the lock.
            lock (lockObject)
            {
                if (logFile != null)
                {
                    try
                    {
                        logFile.Close();
                    }
                    catch (IOException)
                    {
                    }
                    // Cleared even when Close throws IOException, so later writes skip the file
                    // and a later start is not blocked.
                    logFile = null;
                }
            }
        }

        /// <summary>Copy the current log file to the given output stream</summary>
        /// <param name="outputStream">The stream to which to copy the log file</param>
        public static void CopyLogFile(Stream outputStream)
        {
            lock (lockObject)
            {
                // Reads maxLogSize at call time, so a SetLogFileMaxSize call affects only later
                // copies.
                CopyLogFile(outputStream, maxLogSize);
            }
        }

        /// <summary>Copy the current log file to the given output stream</summary>
        /// <param name="outputStream">The stream to which to copy the log file</param>
        /// <param name="maxLength">The maximum amount of input to copy from this file</param>
        public static void CopyLogFile(Stream outputStream, int maxLength)
        {
            lock (lockObject)
            {
                // Logging resumes afterwards only if it was on before the copy. Copying while
                // logging is off leaves it off.
                bool restartLogging = (logFile != null);
                if (restartLogging)
                {
                    // Turn off logging while we're copying the log file
                    StopLoggingToFile();
                }
                try
                {
                }
                catch (IOException)
                {
                    // If we can't copy the log for some reason, we can't do much about it.
                }
                finally
                {
                    // Go back to logging if we need to
                    if (restartLogging)
                    {
                        // Placed in finally so logging resumes even when the copy throws something
                        // other than IOException.
                        StartLoggingToFile();
                    }
                }
            }
        }

        /// <summary>Set the maximum size to which the log file can grow</summary>
        /// <param name="maxSize">The max log file size</param>
        public static void SetLogFileMaxSize(int maxSize)
        {
            maxLogSize = maxSize;
        }

        /// <summary>Get the maximum size to which the log file can grow</summary>
        /// <returns>The max log file size</returns>
        public static int GetLogFileMaxSize()
        {
            return maxLogSize;
        }

        /// <summary>Write the message to the log file</summary>
        /// <param name="type">The log type ('d', 'w', 'e')</param>
        /// <param name="tag">The tag to be used</param>
        /// <param name="message">The message to log</param>
        private static void LogToFile(char type, string tag, string message)
        {
            lock (lockObject)
            {
                if (logFile != null)
                {
                    try
                    {
                        // Each record is "type/time/tag:message" plus a newline. BinaryWriter
                        // writes chars as encoded bytes and each string with a length prefix.
                        logFile.Write(type);
                        logFile.Write('/');
                        String timeString = TimeManager.CurrentTimeMillis().ToString();
                        // Drops the first two digits of the millisecond count, e.g.
                        // "1234567890123" becomes "34567890123". Math.Min keeps Substring in
                        // range, so a string of two or fewer characters yields an empty one.
                        logFile.Write(timeString.Substring(Math.Min(2, timeString.Length)));
                        logFile.Write('/');
                        // Tagless calls pass a null tag, so their records have no "tag:" part.
                        if (tag != null)
                        {
                            logFile.Write(tag);
                            logFile.Write(':');
                        }
                        if (message != null)
                        {
                            logFile.Write(message);
                        }
                        logFile.Write('\n');
                        // Flushed per record so the file holds every completed record even if
                        // Close never runs.
                        logFile.Flush();
                    }
                    catch (IOException)
                    {
                        // If we can't log for some reason, we can't do much about it.
                    }
                }
            }
        }

        /// <summary>Write a debug log message</summary>
        /// <param name="message">The message to log</param>
        /// <param name="args">Parameters to the format string</param>
        public static void D(string message, params object[] args)
        {
            // Formatting only happens when arguments are given, so a message containing braces
            // passes through untouched. With arguments present, a null message makes string.Format
            // throw.
            if (args != null && args.Length > 0) message = string.Format(message, args);
            Debug.Log(CS_LOG + ": " + message);
            LogToFile('d', null, message);
        }

        /// <summary>Write a tagged debug log message</summary>
        /// <param name="tag">The tag</param>
        /// <param name="message">The message to log</param>
        /// <param name="args">Parameters to the format string</param>
        public static void TagD(string tag, string message, params object[] args)
        {
            if (args != null && args.Length > 0) message = string.Format(message, args);
            // Console output is "CSLog:tag: message" here and "CSLog: message" for untagged calls.
            // The file gets the tag as a separate field.
            Debug.Log(CS_LOG + ":" + tag + ": " + message);
            LogToFile('d', tag, message);
        }

        /// <summary>Write a warning log message</summary>
        /// <param name="message">The message to log</param>
        /// <param name="args">Parameters to the format string</param>
        public static void W(string message, params object[] args)
        {
            if (args != null && args.Length > 0) message = string.Format(message, args);
            Debug.LogWarning(CS_LOG + ": " + message);
            LogToFile('w', null, message);
        }

        /// <summary>Write a tagged warning log message</summary>
        /// <param name="tag">The tag</param>
        /// <param name="message">The message to log</param>
        /// <param name="args">Parameters to the format string</param>
        public static void TagW(string tag, string message, params object[] args)
        {
            if (args != null && args.Length > 0) message = string.Format(message, args);
            Debug.LogWarning(CS_LOG + ":" + tag + ": " + message);
            LogToFile('w', tag, message);
        }

        /// <summary>Write a error log message and a stack trace</summary>
        /// <param name="message">The message to log</param>
        /// <param name="t">Exception object from which to get the stack trace</param>
        /// <param name="args">Parameters to the format string</param>
        public static void E(string message, Exception t, params object[] args)
        {
            if (args != null && args.Length > 0) message = string.Format(message, args);
            Debug.LogError(CS_LOG + ": " + message);
            // PrintStackTrace runs before LogToFile, so in the file the trace comes before its
            // error record, while on the console it comes after the message.
            if (t != null) PrintStackTrace(t);
            LogToFile('e', null, message);
        }

        /// <summary>Write a tagged error log message with stack trace information</summary>
        /// <param name="tag">The tag</param>
        /// <param name="message">The message to log</param>
        /// <param name="t">Exception object from which to get the stack trace</param>
        /// <param name="args">Parameters to the format string</param>
        public static void TagE(string tag, string message, Exception t, params object[] args)
        {
            if (args != null && args.Length > 0) message = string.Format(message, args);
            Debug.LogError(CS_LOG + ":" + tag + ": " + message);
            if (t != null) PrintStackTrace(t);
            LogToFile('e', tag, message);
        }

        /// <summary>Print a stack trace</summary>
        /// <param name="t">The exception to print the stack trace for</param>
        public static void PrintStackTrace(Exception t)
        {
            // The whole trace is written under the lock so it cannot interleave with another
            // thread's record.
            lock (lockObject)
            {
                // t must be non-null. E and TagE check this before calling.
                Debug.LogError(CS_LOG + ": " + t.StackTrace);
                try
                {
                    if (logFile != null)
                    {
                        // Not flushed here. When called from E or TagE, the LogToFile that follows
                        // flushes it.
                        logFile.Write(t.StackTrace);
                        logFile.Write('\n');
                    }
                }
                catch (IOException)
                {
                    // Ignore this error - there's not much we can do if we can't
                    // write that the exception happened.
                }
            }
        }
    }
}
