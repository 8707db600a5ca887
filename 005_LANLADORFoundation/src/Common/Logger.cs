/*
 * Process-wide logger reached through GetLogger and created lazily once. Log passes text to
 * CustomLogger when one is set. Otherwise, if logging is enabled and a writer was given, it writes
 * a timestamped "[FND]" line. Verbose(format, args) forwards to Log only while verbose mode is on.
 */
using Foundation;
using System;
using System.IO;

namespace LANLADOR.Foundation.Common
{
	public class Logger
	{
		/// <summary>
		/// Lazy&lt;T&gt; built from a factory uses thread-safe creation by default, so concurrent
		/// first calls share one instance.
		/// </summary>
		private static readonly Lazy<Logger> _singleton = new Lazy<Logger>(ValueFactory);

		public IFoundationLogger CustomLogger { get; set; }
		private TextWriter _logWriter;
		private bool _enabled;
		private bool _verboseEnabled;

		private static Logger ValueFactory()
		{
			return new Logger();
		}

		private Logger()
		{
			// Logging starts enabled with verbose off and no writer set, so Log drops its output
			// until SetOutput is called.
			_enabled = true;
		}

		public void SetLogEnabled(bool enabled)
		{
			_enabled = enabled;
		}

		public void SetVerboseEnabled(bool enabled)
		{
			_verboseEnabled = enabled;
		}

		public bool IsVerboseEnabled
		{
			get
			{
				return _verboseEnabled;
			}
		}

		public void SetOutput(TextWriter writer)
		{
			_logWriter = writer;
		}

		public static Logger GetLogger()
		{
			return _singleton.Value;
		}

		public void Error(string format, params object[] args)
		{
			var toLog = String.Format(format, args);

			var finalInfo = String.Format("[FND] {0}: {1}", DateTime.Now, toLog);
		}

		public void Verbose(string format, params object[] args)
		{
			if (!IsVerboseEnabled) return;
			Log(format, args);
		}

		public void Log(string format, params object[] args)
		{
			// A custom logger takes precedence and receives the raw format and arguments, even
			// when logging is disabled.
			if (CustomLogger != null)
			{
				CustomLogger.Log(format, args);
				return;
			}

			if (!_enabled) return;
			
			var toLog = String.Format(format, args);
			// Example: Log("x={0}", 5) writes "[FND] " followed by the current local time, ":
			// x=5".
			var finalInfo = String.Format("[FND] {0}: {1}", DateTime.Now, toLog);

			if (_logWriter != null)
			{
				_logWriter.WriteLine(finalInfo);
			}
		}

		public void Debug(string tag, string format, params object[] args)
		{
			var toLog = String.Format(format, args);

			var finalInfo = String.Format("[D/{0}] {1}: {2}", tag, DateTime.Now, toLog);
		}

		public void Error(string tag, string format, params object[] args)
		{
			var toLog = String.Format(format, args);
			
			var finalInfo = String.Format("[E/{0}] {1}: {2}", tag, DateTime.Now, toLog);
		}

		public void Warn(string tag, string format, params object[] args)
		{
			var toLog = String.Format(format, args);

			var finalInfo = String.Format("[W/{0}] {1}: {2}", tag, DateTime.Now, toLog);
		}

		public void Info(string tag, string format, params object[] args)
		{
			var toLog = String.Format(format, args);

			var finalInfo = String.Format("[I/{0}] {1}: {2}", tag, DateTime.Now, toLog);
		}

		public void Verbose(string tag, string format, params object[] args)
		{
			if (!_verboseEnabled) return;

			var toLog = String.Format(format, args);

			var finalInfo = String.Format("[V/{0}] {1}: {2}", tag, DateTime.Now, toLog);
		}
	}

}
