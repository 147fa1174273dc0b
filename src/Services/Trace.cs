using System;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace ElroTro.Services
{
    /// <summary>
    /// The launcher's logger. Writes through NLog to log.txt beside the executable.
    /// </summary>
    internal class Trace
    {
        #region Fields

        private readonly Logger m_logger;

        #endregion

        #region Constructors

        static Trace()
        {
            var configuration = new LoggingConfiguration();
            configuration.AddRuleForAllLevels(new FileTarget("file")
            {
                FileName = "${basedir}/log.txt",
                Layout = "${longdate} ${level:uppercase=true} ${logger}: ${message}${onexception:${newline}${exception:format=tostring}}"
            });
            LogManager.Configuration = configuration;
        }

        /// <summary>
        /// Initializes new instance.
        /// </summary>
        /// <param name="name">Logger name, shown in each line.</param>
        public Trace(string name)
        {
            m_logger = LogManager.GetLogger(name);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Logger of the launcher as a whole.
        /// </summary>
        public static Trace Instance { get; } = new Trace("ElroTro");

        #endregion

        #region Methods

        public void Info(string message) => m_logger.Info(message);

        public void Info(string format, object arg) => m_logger.Info(format, arg);

        public void Info(Exception exception, string message) => m_logger.Info(exception, message);

        public void Warn(Exception exception) => m_logger.Warn(exception, exception?.Message);

        public void Warn(Exception exception, string message) => m_logger.Warn(exception, message);

        public void Error(string message) => m_logger.Error(message);

        public void ErrorException(string message, Exception exception) => m_logger.Error(exception, message);

        /// <summary>
        /// Logs an exception that no code caught.
        /// </summary>
        public void CurrentDomain_UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            m_logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception.");
            LogManager.Flush();
        }

        #endregion
    }
}
