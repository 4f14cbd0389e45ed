using System;
using System.IO;
using System.Windows;

namespace AddressableStrings.AddressableStringReader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The program's log, a file under the user's local application data folder.
        /// </summary>
        public static log4net.ILog Log = CreateLog();

        private static log4net.ILog CreateLog()
        {
            var appender = new log4net.Appender.FileAppender
            {
                File = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                    "AddressableStringReader", "AddressableStringReader.log"),
                Layout = new log4net.Layout.PatternLayout("%date %-5level %message%newline")
            };
            appender.ActivateOptions();
            log4net.Config.BasicConfigurator.Configure(appender);
            return log4net.LogManager.GetLogger(typeof(App));
        }
    }
}
