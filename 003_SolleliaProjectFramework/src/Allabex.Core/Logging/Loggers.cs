using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Allabex.Core.Logging
{
    /// <summary>
    /// Журналы комплекса (log4net).
    /// </summary>
    public static class Loggers
    {
        /// <summary>
        /// Уровень журналирования.
        /// </summary>
        public enum LogLevel
        {
            DEBUG,
            INFO,
            WARN,
            ERROR,
            FATAL
        }

        /// <summary>
        /// Основной журнал комплекса.
        /// </summary>
        private static readonly ILog m_main = LogManager.GetLogger(typeof(Loggers));

        /// <summary>
        /// Основной журнал комплекса.
        /// </summary>
        public static ILog Main
        {
            get { return m_main; }
        }

        /// <summary>
        /// Создает журнал по умолчанию: файл Logs/Allabex.log в каталоге приложения с заданным уровнем.
        /// </summary>
        /// <param name="level">Уровень журналирования.</param>
        public static void CreateDefaultLogger(LogLevel level)
        {
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(typeof(Loggers).Assembly);

            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline%exception");
            layout.ActivateOptions();

            FileAppender appender = new FileAppender();
            appender.File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "Allabex.log");
            appender.AppendToFile = true;
            appender.LockingModel = new FileAppender.MinimalLock();
            appender.Layout = layout;
            appender.ActivateOptions();

            hierarchy.Root.RemoveAllAppenders();
            hierarchy.Root.AddAppender(appender);
            hierarchy.Root.Level = hierarchy.LevelMap[level.ToString()];
            hierarchy.Configured = true;
        }
    }
}
