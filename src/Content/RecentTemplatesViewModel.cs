/*
 * Keeps one shared list of recently used template names and opens a chosen one in the template
 * viewer. The single instance is created on first read of Instance. Its constructor subscribes to
 * the RecentFilesUpdate message, which reloads Templates from RecentOptimizerTemplates and
 * notifies bindings. Clicking a name resolves its file path, stores the path on the main view
 * model and sends the navigation message.
 */
using System;
using System.Collections.ObjectModel;
using LormeRia.AppConfiguration;
using LormeRia.Models;
using LormeRia.Pages;
using LormeRia.ViewModel;
using System.Windows;
using LormeRia.Utilities;

namespace LormeRia.Content
{
    public class RecentTemplatesViewModel : ViewModelBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="RecentTemplatesViewModel" /> class
        /// </summary>
        private RecentTemplatesViewModel()
        {
            // The message parameter is ignored, and any update message triggers a full reload of
            // the display names.
            Messenger.Instance.Register<String>("RecentFilesUpdate", parameter =>
            {
                Templates = new ObservableCollection<string>(RecentOptimizerTemplates.Instance.GetDisplayNames());
            });
        }

        public static RecentTemplatesViewModel Instance
        {
            // Nested's static field is initialised only when Nested is first touched, so the
            // instance and its message subscription are created on first access. The private
            // constructor prevents other instances.
            get { return Nested.mInstance; }
        }

        private ObservableCollection<string> _templates = null;

        public ObservableCollection<string> Templates
        {
            get
            {
                // Loaded lazily on first read. Later changes arrive through the setter, which
                // raises the notification.
                if (_templates == null)
                {
                    _templates = new ObservableCollection<string>(RecentOptimizerTemplates.Instance.GetDisplayNames());
                }

                return _templates;
            }
            set
            {
                _templates = value;
                RaisePropertyChanged("Templates");

            }
        }

        public RelayCommand TemplateClickedCommand
        {
            get
            {
                return new RelayCommand(delegate (String displayName)
                {
                    try
                    {
                        string template = RecentOptimizerTemplates.Instance.GetTemplateFilePath(displayName);
                        ViewModelLocator vml = new ViewModelLocator();
                        vml.Main.XmlFile = template;

                        // Navigation happens only if AppConfig.TplFile is non-empty after XmlFile
                        // has been assigned; otherwise an error is logged and nothing opens.
                        if (!String.IsNullOrEmpty(AppConfig.TplFile))
                        {
                            Messenger.Instance.Send<string>("MainPageSourceChanged", "Pages/TemplateViewerPage.xaml");
                            Logger.TraceVerbose("Navigating to 'Pages/TemplateViewerPage.xaml'");
                        }
                        else
                        {
                            Logger.TraceError("AppConfig.TplFile is undefined");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure is logged and shown to the user instead of propagating out
                        // of the command.
                        Logger.TraceException(ex);
                        StaticMethods.ShowMessageBox(ex.Message, StaticMethods.MessageTypeEnum.ERROR);
                    }
                });
            }
        }

        private class Nested
        {
            internal static readonly RecentTemplatesViewModel mInstance = new RecentTemplatesViewModel();
        }
    }
}
