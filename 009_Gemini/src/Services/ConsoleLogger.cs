/*
 * Writes every log call to the console. The overloads that take a format and arguments use
 * Console.WriteLine composite formatting. The single-string Warning, Info and Debug add a prefix;
 * Error(msg) adds none.
 */
using System;

namespace Gemini.Services
{
    public class ConsoleLogger:ILogger
    {
        public void Verbose(String format, params Object[] args)
        {
            Console.WriteLine(format, args);
        }

        public void Info(String format, params Object[] args)
        {
            Console.WriteLine(format, args);
        }

        public void Error(String format, params Object[] args)
        {
            Console.WriteLine(format, args);
        }

        public void Exception(String msg, Exception ex)
        {
            // ex is passed as a format argument, so it appears only if msg contains a {0}
            // placeholder.
            Console.WriteLine("Exception:" + msg, ex);
        }

        public void Debug(String format, params Object[] args)
        {
            Console.WriteLine(format, args);
        }

        public void Warning(String message)
        {
            Console.WriteLine("Warning:" + message);
        }

        public void Error(String msg)
        {
            Console.WriteLine(msg);
        }

        public void Info(String msg)
        {
            Console.WriteLine("Info:" + msg);
        }

        public void Debug(String msg)
        {
            Console.WriteLine("Debug:" + msg);
        }
    }
}
