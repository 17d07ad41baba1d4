using System;
using System.IO;

namespace Matador.SpamFighter.Managers
{
	/// <summary>
	/// Helper class to Log MatadorSpamFighter actions
	/// </summary>
	public class LogManager
	{
		private StreamWriter swLogFile;

		/// <summary>
		/// Standard Constructor
		/// </summary>
		/// <param name="logPath"></param>
		public LogManager(string logPath)
		{
			string completeLogPath = Path.Combine(logPath, "MatadorSpamFighter.log");
			if (File.Exists(completeLogPath)==true) {
				swLogFile = File.AppendText(completeLogPath);
			}
			else {
				swLogFile = File.CreateText(completeLogPath);
			}
			// AutoFlush writes each line at once, so entries survive when Close is never called.
			swLogFile.AutoFlush = true;
		}

		/// <summary>
		/// Closes the Log File
		/// </summary>
		public void Close()
		{
			swLogFile.WriteLine (DateTime.Now + " - Closing Log File");
			swLogFile.Close();
		}

		/// <summary>
		/// Writes a given message to the Log File
		/// </summary>
		/// <param name="message">String containing the Message</param>
		public void LogMessage(string message)
		{
			swLogFile.WriteLine (DateTime.Now + " - " + message);
		}
	}
}
