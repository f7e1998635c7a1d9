using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ObtaRen.Utils
{
    public static class Logger
    {
        public const string LogsFilePath = "logs.txt";

        private static object syncObj = new object();
        private static int truncCounter = 0;

        public static bool Enabled { get; set; } = true;

        public static IAnalyticsService AnalyticsService;
        public static IFileSystem FileSystem;
        public static Action<Exception> RecordException;
        public static Action<string> RecordLog;

        public static void Error(string message, Exception ex, bool recordToCrashlytics = true,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (ex is null)
            {
                return;
            }

            if (recordToCrashlytics)
            {
                RecordException?.Invoke(ex);
            }

            AnalyticsService?.LogEvent(AnalyticsEvents.Error, new Dictionary<string, string>
            {
                {AnalyticsParameters.Type, ex.GetType().Name},
                {AnalyticsParameters.Message, message},
                {AnalyticsParameters.ExceptionMessage, ex.Message},
            });

            Log($"{message}: {ex}", "ERROR", "❌", memberName, sourceFilePath, sourceLineNumber);
        }

        public static void Error(string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            AnalyticsService?.LogEvent(AnalyticsEvents.Error, AnalyticsParameters.Message, message);
            Log(message, "ERROR", "❌", memberName, sourceFilePath, sourceLineNumber);
        }

        public static void Info(string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            Log(message, "INFO ", "ℹ️", memberName, sourceFilePath, sourceLineNumber);
        }

        public static void Debug(string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
#if DEBUG
            Log(message, "DEBUG", "🐛", memberName, sourceFilePath, sourceLineNumber);
#endif
        }

        private static void Log(string message, string type, string icon, string memberName, string sourceFilePath, int sourceLineNumber)
        {
            var location = "";
            if (!String.IsNullOrEmpty(memberName) && !String.IsNullOrEmpty(sourceFilePath))
            {
                var fileName = Path.GetFileNameWithoutExtension(sourceFilePath);
                location = $"{fileName} | {memberName}:{sourceLineNumber}";
            }

            var time = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            var consoleMessage = $"{icon} {type} | {time} | {location} | {message}";

            WriteToFile(consoleMessage);
            RecordLog?.Invoke($"{location} | {type} | {message}");
        }

        private static void WriteToFile(string message)
        {
            Task.Run(() =>
            {
                lock (syncObj)
                {
                    if (!Enabled) return;

                    try
                    {
                        FileSystem?.AppendToFile(LogsFilePath, message);

                        if (truncCounter++ > 10)
                        {
                            // 1.3 MB trimmed to 800 kB
                            FileSystem?.TruncFile(LogsFilePath, 1331200, 819200);
                            truncCounter = 0;
                        }
                    }
                    catch (Exception) { }
                }
            });
        }
    }
}
