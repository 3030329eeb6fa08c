/*
 * Sets up file logging in a static constructor, which runs before Main, then starts the WinForms
 * application with visual styles.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Layout;

namespace ObleNex.IQPhoenix
{
    /// <summary>
    /// Entry point: configures logging to IQmanager.log beside the executable, then runs the
    /// single-instance application, which creates the main form.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Shared by the rest of the program, for example HttpClient, to write to the log.
        /// </summary>
        internal static readonly ILog logger = LogManager.GetLogger(typeof(Program));

        static Program()
        {
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline");
            layout.ActivateOptions();
            FileAppender appender = new FileAppender();
            // Appends to IQmanager.log in the executable's folder, keeping earlier runs. Each line
            // holds the date, the thread, the level padded to five characters, and the message.
            appender.File = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "IQmanager.log");
            appender.AppendToFile = true;
            appender.Layout = layout;
            appender.ActivateOptions();
            log4net.Config.BasicConfigurator.Configure(appender);
        }

        [STAThread]
        static void Main(string[] args)
        {
            logger.Info("IQmanager starting");
            System.Windows.Forms.Application.EnableVisualStyles();
            new SingleInstanceApplication().Run(args);
        }
    }
}
