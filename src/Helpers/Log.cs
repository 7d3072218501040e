/*
 * Buffers log entries in one process-wide queue and writes them to text files from a single
 * background thread. All state except lastRemoveLogsDay is static, so the first Log constructed
 * fixes the base directory and rotation frequency and starts the writer thread, and later
 * instances only share that queue. WriteLog enqueues under a lock on the queue. The writer thread
 * dequeues under the same lock, opens the file for the entry's type and current period, appends
 * one line and closes the file again. Each instance also starts a thread, at most once per
 * calendar day, that deletes Info and Error files older than 30 days.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace OpcUaGateway.Helpers
{

    /// <summary>
    /// 日志条目类
    /// </summary>
    class LogEntry
    {

        /// <summary>
        /// Each entry keeps its own timestamp, and the writer thread prints this time rather than
        /// the moment the line reaches the file, so queued entries keep the time they were logged.
        /// </summary>
        private DateTime logTime;
        private string logMessage;
        private LogType logType;

        /// <summary>
        /// 日志条目类-文本方式
        /// </summary>
        public LogEntry() : this(a.bs.aov(), LogType.Info) { }

        /// <summary>
        /// 日志条目类-文本方式
        /// </summary>
        /// <param name="strLog"></param>
        /// <param name="sourceType"></param>
        public LogEntry(string strLog, LogType sourceType) : this(DateTime.Now, strLog, sourceType) { }

        /// <summary>
        /// 日志条目类
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="strLog"></param>
        /// <param name="sourceType"></param>
        public LogEntry(DateTime eventTime, string strLog, LogType sourceType)
        {
            this.logTime = eventTime;
            this.logType = sourceType;
            this.logMessage = strLog;
        }

        /// <summary>
        /// 日志时间
        /// </summary>
        public DateTime LogTime { get => this.logTime; set => this.logTime = value; }

        /// <summary>
        /// 日志内容
        /// </summary>
        public string LogMessage { get => this.logMessage; set => this.logMessage = value; }

        /// <summary>
        /// 日志类型
        /// </summary>
        public LogType LogsType { get => this.logType; set => this.logType = value; }

        /// <summary>
        /// 得到完整的日志字符串信息
        /// </summary>
        /// <returns>完整的日志字符串信息</returns>
        public string GetFullLogString()
        {
            // The writer thread builds its file line separately from LogTime and LogMessage, so
            // changing this string does not change what goes into the log files.
            return LogTime.ToString(a.bs.cga()) + a.bs.cgb() + logMessage + a.bs.cgc();
        }

    }

    /// <summary>
    /// 通用的日志实用类文本形式。
    /// </summary>
    class Log : IDisposable
    {
        #region 成员属性
        /// <summary>
        /// These fields are static and shared by every Log instance and the one writer thread;
        /// instance constructors never reset them once logQueue exists.
        /// </summary>
        static Queue<LogEntry> logQueue;
        static string logBaseDir;
        static bool isKeepWrite;
        static LogFrequency logFrequency;
        static DateTime logFrequencyStagePerTime;
        //文本方式-私有成员
        static StreamWriter logStream;
        static bool isDispose;

        /// <summary>
        /// Per instance and initially DateTime.MinValue, so the first WriteLog on each new instance
        /// starts a cleanup thread even if another instance already ran one today.
        /// </summary>
        private DateTime lastRemoveLogsDay;

        #endregion

        /// <summary>
        /// 默认构造
        /// </summary>
        public Log() : this(a.bs.cgd(), LogFrequency.Daily) { isDispose = false; }

        /// <summary>
        /// 构造对象
        /// </summary>
        /// <param name="logFrequency"></param>
        public Log(LogFrequency logFrequency) : this(a.bs.cgd(), logFrequency) { }

        /// <summary>
        /// 构造对象
        /// </summary>
        /// <param name="logDir"></param>
        /// <param name="logFrequency"></param>
        public Log(string logDir, LogFrequency logFrequency)
        {
            // A null queue means no Log has been built yet, so only the first constructor sets the
            // directory and frequency and starts the writer. Arguments passed to later
            // constructors are ignored.
            if (logQueue == null)
            {
                isKeepWrite = true;

                logBaseDir = logDir;
                Log.logFrequency = logFrequency;

                logQueue = new Queue<LogEntry>();

                Thread outputLogThread = new Thread(writeLogs);
                // A background thread, so it does not keep the process alive.
                outputLogThread.IsBackground = true;
                outputLogThread.Start();
            }
        }

        #region 私有辅助方法

        /// <summary>
        /// Polls the queue instead of waiting on a signal, sleeping 1 ms whenever it is empty. Only
        /// this thread dequeues, so an entry counted here is still present when the lock is taken.
        /// </summary>
        private void writeLogs()
        {
            while (!isDispose)
            {
                if (logQueue.Count > 0)
                {
                    LogEntry logEntry = null;

                    lock (logQueue)
                    {
                        logEntry = logQueue.Dequeue();
                    }

                    if (logEntry != null)
                    {
                        writeLogs(logEntry);
                    }
                }
                else
                {
                    // After Dispose the stream is closed once the queue drains; the loop still waits
                    // for entries written later, and only isDispose stops it.
                    if (!isKeepWrite)
                    {
                        CloseStream();
                        Thread.Sleep(1);
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the file name by formatting the current time, not the entry's time, with a
        /// pattern chosen by logFrequency. Daily and Weekly use the same pattern. For an unlisted
        /// frequency the initial pattern from aov() is used.
        /// </summary>
        private string getLogFileName()
        {
            DateTime eventTime = DateTime.Now;
            string logFileTemplateFormat = a.bs.aov();

            switch (logFrequency)
            {
                case LogFrequency.Daily:
                    // The stage time is midnight of today plus 1 day for Daily or plus 7 days for
                    // Weekly, the first of next month for Monthly, and January 1 of next year for
                    // Yearly.
                    logFrequencyStagePerTime = new DateTime(eventTime.Year, eventTime.Month, eventTime.Day);
                    logFrequencyStagePerTime = logFrequencyStagePerTime.AddDays(1);
                    logFileTemplateFormat = a.bs.cge();
                    break;
                case LogFrequency.Weekly:
                    logFrequencyStagePerTime = new DateTime(eventTime.Year, eventTime.Month, eventTime.Day);
                    logFrequencyStagePerTime = logFrequencyStagePerTime.AddDays(7);
                    logFileTemplateFormat = a.bs.cge();
                    break;
                case LogFrequency.Monthly:
                    logFrequencyStagePerTime = new DateTime(eventTime.Year, eventTime.Month, 1);
                    logFrequencyStagePerTime = logFrequencyStagePerTime.AddMonths(1);
                    logFileTemplateFormat = a.bs.cgf();
                    break;
                case LogFrequency.Yearly:
                    logFrequencyStagePerTime = new DateTime(eventTime.Year, 1, 1);
                    logFrequencyStagePerTime = logFrequencyStagePerTime.AddYears(1);
                    logFileTemplateFormat = a.bs.cgg();
                    break;
                default: break;
            }
            return eventTime.ToString(logFileTemplateFormat);
        }

        #endregion

        /// <summary>
        /// 输出日志信息
        /// </summary>
        /// <param name="logEntry">日志条目</param>  
        private void writeLogs(LogEntry logEntry)
        {
            // The base directory, the enum name of the entry's type and the suffix are joined by
            // plain concatenation, so each log type gets its own folder.
            string dirPath = logBaseDir + logEntry.LogsType.ToString() + a.bs.cgh();

            try
            {
                DirectoryInfo di = new DirectoryInfo(dirPath);
                if (!di.Exists)
                {
                    Directory.CreateDirectory(dirPath);
                }

                // Opens the file in append mode for each entry and closes it right after, so the
                // file name is recomputed on every write and a new period's file is picked up
                // without extra state.
                CreateStream(dirPath);
                logStream.Write(logEntry.LogTime.ToString(a.bs.cgi()));
                logStream.Write(a.bs.cgj());
                logStream.WriteLine(logEntry.LogMessage);
                logStream.Flush();
                CloseStream();
            }
            catch (Exception ex) 
            {
                // A failure to create the folder or write the file is printed to the console, and
                // the entry is lost, not requeued.
                Console.Out.Write(ex);
            }

        }

        private void CreateStream(string dirPath)
        {
            logStream = new StreamWriter(dirPath + getLogFileName(), true, Encoding.UTF8);
        }

        /// <summary>
        /// 移除指定类型的日志文件
        /// </summary>
        /// <param name="sourceLevel"></param>
        /// <param name="days"></param>
        public void RemoveLogFile(LogType sourceLevel, int days)
        {
            // Every error, including a missing folder, is swallowed, so cleanup never affects
            // logging.
            try
            {
                string dirPath = logBaseDir + sourceLevel.ToString() + a.bs.cgh();
                DirectoryInfo dir = new DirectoryInfo(dirPath);
                FileInfo[] files = dir.GetFiles(a.bs.cgk());
                foreach (FileInfo file in files)
                {
                    // Compares against midnight today. With days = 30, a file last written 31 days
                    // ago gives yesterday and is deleted. One last written 30 days ago at 10:00
                    // gives today 10:00 and is kept.
                    if (file.LastWriteTime.AddDays(days) < DateTime.Today)
                    {
                        file.Delete();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The null check makes repeated calls harmless, which matters because after Dispose the
        /// writer thread calls this on every idle pass.
        /// </summary>
        private void CloseStream()
        {
            if (logStream != null)
            {
                logStream.Flush();
                logStream.Close();
                logStream.Dispose();

                logStream = null;
            }
        }

        /// <summary>
        /// 写入运行LOG文件
        /// </summary>
        /// <param name="logInfo">日志条目</param>
        public void WriteLog(LogEntry logInfo)
        {
            // Null entries are dropped silently instead of being queued.
            if (logInfo == null)
            {
                return;
            }
            lock (logQueue)
            {
                logQueue.Enqueue(logInfo);
            }

            // Starts cleanup at most once per calendar day per instance. The date is updated after
            // the thread starts, so cleanup runs without holding up the caller.
            if (this.lastRemoveLogsDay < DateTime.Today)
            {
                Thread removeLogThread = new Thread(removeLogs);
                removeLogThread.Start();

                this.lastRemoveLogsDay = DateTime.Today;
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="strLog"></param>
        /// <param name="logType"></param>
        public void WriteLog(string strLog, LogType logType = LogType.Info)
        {
            WriteLog(new LogEntry(strLog, logType));
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="strLog"></param>
        /// <param name="logType"></param>
        public void WriteLog(DateTime eventTime, string strLog, LogType logType)
        {
            WriteLog(new LogEntry(eventTime, strLog, logType));
        }

        /// <summary>
        /// 记录消息
        /// </summary>
        /// <param name="strLog"></param>
        public void Info(string strLog)
        {
            WriteLog(new LogEntry(strLog, LogType.Info));
        }

        /// <summary>
        /// 记录错误
        /// </summary>
        /// <param name="strLog"></param>
        public void Error(string strLog)
        {
            WriteLog(new LogEntry(strLog, LogType.Error));
        }

        /// <summary>
        /// 写入异常日志
        /// </summary>
        /// <param name="error"></param>
        /// <param name="logType"></param>
        public void WriteLog(Exception error, LogType logType)
        {
            // Only the exception's Message is logged; the stack trace and inner exceptions are
            // not.
            WriteLog(new LogEntry(error.Message, logType));
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // Closes the file once the queue is empty; the writer thread keeps writing later entries.
            isKeepWrite = false;
        }

        /// <summary>
        /// Both log types use a fixed 30-day retention, measured by each file's last write time.
        /// </summary>
        private void removeLogs()
        {
            RemoveLogFile(LogType.Info, 30);
            RemoveLogFile(LogType.Error, 30);
        }
    }
}
