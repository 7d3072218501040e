/*
 * Implements ILogger by putting messages on a static queue that one background thread drains into
 * per-level daily files. The first Logger built creates the queue and starts WriteLoop, and later
 * instances share that queue, directory and writer. Every Write overload leads into Write(Msg),
 * which enqueues under a lock on the queue. At most once per day per instance, it also starts a
 * thread that deletes files older than thirty days.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace OpcUaGateway.Common
{
    public class Logger:ILogger, IDisposable
	{
		/// <summary>
		/// Stays null until the first constructor runs; the constructor's null check on it is what
		/// keeps later instances from starting another writer thread.
		/// </summary>
		private static Queue<Msg> logQueue = null;
		private static string logDir;
		private static bool writeMark = false;
		private static DateTime dayFlag = DateTime.Now;
		private static StreamWriter streamWriter = null;
		private static bool isExit = false;	
		#region ILogger 实现
		public IDisposable BeginScope<TState>(TState state)
		{
			return null;
		}

		public bool IsEnabled(LogLevel logLevel)
		{		
			return true;
		}

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
		{
			// The formatter is not used. With no exception the text starts with a line break,
			// because a null message concatenates as empty.
			Write(DateTime.Now,exception?.Message +"\r\n"+ state.ToString(),logLevel);
		}
		public void Dispose()
		{
			// Clearing writeMark makes WriteLoop close the writer whenever the queue is empty,
			// instead of only sleeping.
			writeMark = false;
		}
		#endregion

		
		
		#region 日志写入线程
		/// <summary>
		/// 初始化Logger log日志组件   
		/// </summary>
		public Logger():this("log/")
		{
			isExit = false;
		}
		/// <summary>
		/// 供采集节点使用：与无参构造相同，日志按级别写入同一目录，logType 不使用
		/// </summary>
		internal Logger(LogType logType):this()
		{
		}
		/// <summary>
		/// 设置日志目录并启动写文件线程  
		/// </summary>
		/// <param name="logDir"></param>
		private Logger(string logDir)
		{
			if(Logger.logQueue == null)
			{
				Logger.writeMark = true;
				Logger.logDir = logDir;		
				Logger.logQueue = new Queue<Msg>();
				Thread t = new Thread(new ThreadStart(WriteLoop));
				t.IsBackground = true;//后台线程，不阻止进程退出
				t.Start();
			}
		}
		/// <summary>
		/// 写文件线程函数  
		/// </summary>
		private void WriteLoop()
		{
			while(!isExit)//一直保持日志启动状态
			{
				if(Logger.logQueue.Count>0)
				{
					Msg msg=null;
					lock(Logger.logQueue)
					{
						msg = Logger.logQueue.Dequeue();
					}
					if(msg!=null)
						WriteToFile(msg);
				}
				else if(Logger.writeMark == true)
				{
					// Sleeping one millisecond keeps the idle loop from spinning a core while it
					// waits for messages.
					Thread.Sleep(1);//Thread.Sleep()会让线程让出cpu
				}
				else
				{
					CloseFileStream();
					Thread.Sleep(1);
				}
			}
		}

		private string GetFileName()
		{
			DateTime now = DateTime.Now;
			dayFlag = new System.DateTime(now.Year, now.Month, now.Day);
			dayFlag = dayFlag.AddDays(1);
			return now.ToString("/yyyy-MM-dd'.log'");
		}

		private void WriteToFile(Msg msg)
		{
			// Each LogLevel gets its own folder named after the enum value; for example "log/"
			// with LogLevel.Error gives "log/Error/", and the file inside is named by the day in
			// yyyy-MM-dd.log form.
			string logDir = Logger.logDir + msg.Type + "/";
			try
			{
				DirectoryInfo dir = new DirectoryInfo(logDir);// 判断日志文件夹是否存在  
				if(!dir.Exists)
				{
					Directory.CreateDirectory(logDir);// 如果日志文件夹不存在，就创建该文件夹  
				}
				CreateFileStream(logDir);
				streamWriter.Write(msg.Datetime.ToString("yyyy-MM-dd HH:mm:ss") );
				streamWriter.Write(" | ");
				streamWriter.WriteLine(msg.Text);// 将要写日志的文件内容
				streamWriter.Flush();//流写入之后要清流，保证内容要到文件，而不是全部到了内存  
				// Because the file is closed after every message, each entry reaches disk and no
				// handle stays open while the queue is idle.
				CloseFileStream();
			}
			catch(Exception ex)
			{
				// A failed write goes only to the console; that message is dropped and the loop
				// continues.
				Console.Out.Write(ex);
			}
		}

		private void CreateFileStream(string logDir)
		{
			streamWriter = new StreamWriter(logDir + GetFileName(),append:true,Encoding.UTF8);
		}
		private void CloseFileStream()
		{
			if(streamWriter!=null)
			{
				streamWriter.Flush();//流写入之后要清流，保证内容要到文件，而不是全部到了内存 
				streamWriter.Close();
				streamWriter.Dispose();
				streamWriter = null;
			}
		}
		#endregion
		#region  向静态队列添加日志内容和删除日志文件
		/// <summary>
		/// 向文件写入一个消息 
		/// </summary>
		/// <param name="msg"></param>
		public void Write(Msg msg)
		{
			if(msg!=null)
			{
				// Locking the shared queue keeps enqueues from concurrent callers and the writer
				// thread's dequeue from interleaving.
				lock(Logger.logQueue)
				{
					logQueue.Enqueue(msg);//把需要写入文件的文本加入队列，等待线程处理（异步输入）
				}
				// _LastClearLogTime starts one day before construction, which is always earlier
				// than today's midnight. So the first Write of each instance starts a cleanup, and
				// after that at most one runs per calendar day.
				if(_LastClearLogTime < DateTime.Today)
				{
					Thread t = new Thread(new ThreadStart(Clear));
					t.Start();
					_LastClearLogTime = DateTime.Today;
				}
			}
		}

		public void Write(string text,LogLevel type=LogLevel.Information)
		{		
			Write(new Msg(text, type));
		}


		public void Write(DateTime dt,string text, LogLevel type)
		{
			Write(new Msg(dt,text, type));
		}
		public void Write(Exception e, LogLevel type)
		{
			// Only the exception message is logged; the stack trace and inner exceptions are
			// dropped.
			Write(new Msg(e.Message, type));
		}
		public void DeleteExpiredFiles(LogLevel msgType ,int days)
		{
			try
			{
				DirectoryInfo dir = new DirectoryInfo(logDir+ msgType + "/");
				FileInfo[] file = dir.GetFiles("*.log");
				foreach(var item in file)
				{
					// With days = 30, a file whose last write plus thirty days falls before
					// today's midnight is deleted. A missing folder or an access error is caught
					// and ignored.
					if(item.LastWriteTime.AddDays(days)<System.DateTime.Today)
					{
						item.Delete();//删除文件    
					}
				}
			}
			catch(Exception)
			{
			}
		}
		DateTime _LastClearLogTime = DateTime.Now.AddDays(-1);
		private void Clear()
		{
			// Six LogLevel folders are cleaned; LogLevel.None is not among them.
			DeleteExpiredFiles(LogLevel.Debug, 30);
			DeleteExpiredFiles(LogLevel.Error, 30);
			DeleteExpiredFiles(LogLevel.Information, 30);
			DeleteExpiredFiles(LogLevel.Warning, 30);
			DeleteExpiredFiles(LogLevel.Trace, 30);
			DeleteExpiredFiles(LogLevel.Critical, 30);
		}
		#endregion
	}

	/// <summary>
	/// Timestamped text with a level. The writer thread uses Type to choose the folder the entry
	/// goes into.
	/// </summary>
	public class Msg
	{
		private DateTime createTime;
		private string text;
		private LogLevel type;
		public Msg():this(string.Empty, LogLevel.Information)
		{
		}
		public Msg(string t, LogLevel p):this(DateTime.Now,t,p)
		{
		}


		public Msg(DateTime dt, string t, LogLevel p)
		{
			createTime = dt;
			type = p;
			text = t;
		}


		public DateTime Datetime 
		{
			get
			{
				return createTime;
			}
			set
			{
				createTime=value;
			}
		}
		public string Text 
		{
			get
			{
				return text;
			}
			set
			{
				text=value;
			}
		}

		public LogLevel Type 
		{
			get
			{
				return type;
			}
			set
			{
				type=value;
			}
		}

		public string ToString()
		{
			// Uses the sortable "s" date format. The writer thread formats entries with its own
			// pattern and does not call this.
			return createTime.ToString("s") + " | " + text + "\n";
		}
	}
}
