/*
 * Static logging shared by the whole process. Log passes any message whose level does not exceed
 * Level to the optional callback func, and when Path is set it also appends a timestamped line to
 * that file. Trace logs at level 100 and is also gated by per-filter flags, and MultiThread puts a
 * mutex around file writes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace Common
{
    public class Logger
    {
        public static string Path
        {
            get { return path_; }
            set
            {
                // For a path that does not exist yet, its directory is created so the first append
                // can create the file. The value must be a non-null path.
                if (!File.Exists(value))
                {
                    FileInfo info = new FileInfo(value);
                    Directory.CreateDirectory(info.DirectoryName);
                }
                path_ = value;
            }
        }

        public static bool MultiThread
        {
            get { return mut_ != null; }
            set
            {
                if (value)
                {
                    // Each enable creates a new unnamed mutex, which is local to this process.
                    mut_ = new Mutex();
                }
                else
                {
                    mut_ = null;
                }
            }
        }

        /// <summary>
        /// Trace logs a non-negative filter only when that filter's entry here is true.
        /// </summary>
        static public Dictionary<int, bool> Flags = new Dictionary<int, bool>();
        static public Dictionary<int, bool> Filter = new Dictionary<int, bool>();

        static string path_ = null;
        static Mutex mut_ = null;

        static public void FileLog(string s, string path)
        {
            if (mut_ != null)
                mut_.WaitOne();

            try
            {
                // Each line is the date, the time, a tab and the message, ended by CRLF.
                string st = string.Format("{0} {1}\t{2}\r\n", DTime.ToMMddyyyy(DateTime.Now.Date, "/"), DTime.ToPM_AM_Time(DateTime.Now.TimeOfDay), s);
                File.AppendAllText(path, st);
            }
            finally
            {
                // The mutex is released in finally, so a failed append does not leave other
                // threads blocked.
                if (mut_ != null)
                    mut_.ReleaseMutex();
            }
        }

        public static void Trace(string s)
        {
            Trace(s, -1);
        }

        public static void Trace(string s, int filter)
        {
            bool toLog = false;
            if (filter < 0 || (Flags.ContainsKey(filter) && Flags[filter]))
            {
                toLog = true;
            }
            if (toLog)
            {
                // Level 100 means a trace appears only when Level is at least 100. With the
                // default Level of 0, even a flagged trace is dropped.
                Log(s, 100);
            }
        }

        public static void Log(string s)
        {
            Log(s, 0);
        }

        public static void Log(string s, int level)
        {
            // A smaller level is more important, and a message is kept when its level does not
            // exceed Level. Example: with Level 0, Log(s) is kept but Log(s, 1) is dropped.
            if (level <= Level)
            {
                if (func != null)
                {
                    // The callback gets the bare message, without the timestamp that the file line
                    // has.
                    func(s);
                }
                if (Path != null)
                {
                    FileLog(s, Path);
                }
            }
        }

        public delegate void LogFunc(string s);
        static public LogFunc func = null;
        static public int Level = 0;
    }
}
