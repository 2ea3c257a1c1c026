using com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.Utils.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;


namespace com.galnoria.jaltelix.FirmwareUpdate
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // add handler for unhandled exceptions
            AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;

            base.OnStartup(e);
            ApplicationHelper.ApplicationFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            CompositionRootExecute();

            IQ2LoggerConfiguration loggerConfiguration = new IQ2LoggerConfiguration
            {
                IsFileLog = true
            };
            ApplicationHelper.InitializeUiApplication(Application.Current.MainWindow, Assembly.GetExecutingAssembly().GetName().Name, loggerConfiguration);
            Application.Current.MainWindow.Show();
        }

        private void CompositionRootExecute()
        {
            Application.Current.MainWindow = new FirmwareUpdateMainWindow();
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThread]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            System.Collections.Generic.Dictionary<string, Assembly> assembliesDictionary = new Dictionary<string, Assembly>();

            Assembly assembly = Assembly.GetExecutingAssembly();

            //firstly we fill dictionary with resource dll (unfortunately resources must be names .dll and not .dIL because PBT command is not allowing that)
            foreach (var resourceName in assembly.GetManifestResourceNames().Where(resource => resource.EndsWith(".dll")))
            {
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        continue;
                    }

                    byte[] assemblyData = new Byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);

                    try
                    {
                        assembliesDictionary.Add(resourceName, Assembly.Load(assemblyData));
                    }
                    catch (Exception)
                    {
                        //When resource is not managed assembly or other exception occured 
                    }
                }
            }

            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                AssemblyName assemblyName = new AssemblyName(e.Name);
                string resourceName = $"{assemblyName.Name}.dll"; //again resource must have extension '.dll in purpose to deliver this to PBT Command

                if (assembliesDictionary.ContainsKey(resourceName))
                {
                    return assembliesDictionary[resourceName];
                }

                return null;
            };

            FirmwareUpdate.App app = new FirmwareUpdate.App();
            app.InitializeComponent();
            app.Run();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception ex = args.ExceptionObject as Exception ?? new Exception("Application crashed with empty exception");
            string errorMessage = ex.Message;
            if (ex.StackTrace?.IndexOf("ProgressAsBackgroundWorker") != -1 && ex.InnerException != null)
            {
                errorMessage += "\r\n" + ex.InnerException.StackTrace;
            }
            else
            {
                errorMessage += "\r\n" + ex.StackTrace;
            }

            try
            {
                DateTime now = DateTime.Now;
                string fileName = $"iqTool.FirmwareUpdate_{now.Year}{now.Month:D2}{now.Day:D2}_{now.Hour:D2}{now.Minute:D2}{now.Second:D2}.exception";

                using (StreamWriter streamWriter = new StreamWriter(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName), true))
                {
                    streamWriter.Write(errorMessage);
                }
            }
            catch (Exception)
            {
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageBox.Show(this.MainWindow, errorMessage, "Unhandled exception", MessageBoxButton.OK, MessageBoxImage.Stop);
            });

            Environment.Exit(-1);
        }
    }
}
