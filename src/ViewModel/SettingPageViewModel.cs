/*
 * View model of the settings page: it runs an update check on request and edits the proxy
 * settings. A status text and four flags tell the view which version message to show. The proxy
 * properties write each change through to AppConfig and apply it as the process-wide
 * WebRequest.DefaultWebProxy when the pair is complete or when the custom proxy is switched off.
 * UpdateProxySetting reads from AppConfig, so each setter stores its value there before calling
 * it.
 */
namespace LormeRia.ViewModel
{
using LormeRia.AppConfiguration;
    using LormeRia.Resources;
    using LormeRia.Utilities;
    using System;
    using System.Net;
    using System.Threading;

    public class SettingPageViewModel : ViewModelBase
    {
        #region Private Properties
        private string versionCheckText;

        private string currentVersion;

        private bool showNoNeedUpdateText;

        private bool showNeedUpdateText;

        private bool showFailToGetVersionText;

        private bool showVersionCheckingText;

        private bool _useCustomProxy;

        private string _proxyAddress;

        private string _proxyPort;

        #endregion

        #region Public Properties

        public string VersionCheckText
        {
            get
            {
                return versionCheckText;
            }

            set
            {
                this.versionCheckText = value;
                RaisePropertyChanged();
            }
        }

        public string CurrentVersion
        {
            get
            {
                return currentVersion;
            }

            set
            {
                currentVersion = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowNoNeedUpdateText
        {
            get
            {
                return showNoNeedUpdateText;
            }

            set
            {
                showNoNeedUpdateText = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowNeedUpdateText
        {
            get
            {
                return showNeedUpdateText;
            }

            set
            {
                showNeedUpdateText = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowFailToGetVersionText
        {
            get
            {
                return showFailToGetVersionText;
            }

            set
            {
                showFailToGetVersionText = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowVersionCheckingText
        {
            get
            {
                return showVersionCheckingText;
            }
            set
            {
                showVersionCheckingText = value;
                RaisePropertyChanged();
            }
        }

        public bool UseCustomProxy
        {
            get { return _useCustomProxy; }
            set
            {
                _useCustomProxy = value;
                AppConfig.UseCustomProxy = _useCustomProxy;
                // Turning the custom proxy off always restores the system proxy. Turning it on
                // applies the proxy only when both address and port are present; otherwise the
                // flag is stored and the current default proxy stays.
                if(_useCustomProxy == false || (_useCustomProxy && !string.IsNullOrEmpty(ProxyAddress) && !string.IsNullOrEmpty(ProxyPort)))
                {
                    UpdateProxySetting();
                }
                RaisePropertyChanged();
            }
        }

        public string ProxyAddress
        {
            get { return _proxyAddress; }
            set
            {
                _proxyAddress = value;
                AppConfig.ProxyAddress = _proxyAddress;
                // Clearing the address while the port is also empty switches the custom proxy off,
                // and that setter then restores the system proxy. The check below then fails
                // because the flag is now false.
                if (UseCustomProxy && string.IsNullOrEmpty(_proxyAddress) && string.IsNullOrEmpty(ProxyPort))
                {
                    UseCustomProxy = false;
                }
                if (UseCustomProxy && !string.IsNullOrEmpty(ProxyAddress) && !string.IsNullOrEmpty(ProxyPort))
                {
                    UpdateProxySetting();
                }
                RaisePropertyChanged();
            }
        }

        public string ProxyPort
        {
            get { return _proxyPort; }
            set
            {
                // A port that is not a number from 0 to 65535 is rejected before it is stored, so
                // neither the proxy nor the saved settings take it.
                int port;
                // Null or empty input skips the check and is stored. "8080" passes, while "abc" or
                // "70000" throws and leaves the old port in place.
                if (!string.IsNullOrEmpty(value) && (!int.TryParse(value, out port) || port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort))
                {
                    throw new ArgumentException("'Port' must be a number from 0 to 65535");
                }
                _proxyPort = value;
                AppConfig.ProxyPort = _proxyPort;
                if (UseCustomProxy && string.IsNullOrEmpty(ProxyAddress) && string.IsNullOrEmpty(_proxyPort))
                {
                    UseCustomProxy = false;
                }
                if (UseCustomProxy && !string.IsNullOrEmpty(ProxyAddress) && !string.IsNullOrEmpty(ProxyPort))
                {
                    UpdateProxySetting();
                }
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Constructor
        public SettingPageViewModel()
        {
            this.VersionCheckText = "";
            this.ShowVersionCheckingText = false;
            this.ShowNoNeedUpdateText = false;
            this.ShowNeedUpdateText = false;
            this.ShowFailToGetVersionText = false;
            this.CurrentVersion = StaticMethods.GetAssemblyFileVersion(System.Reflection.Assembly.GetEntryAssembly(), ".EXE");
            // The values are loaded through the setters, so each is written back to AppConfig and
            // the proxy logic runs. With the flag on, the address and port are still null at this
            // point, so nothing is applied until ProxyPort is set last and the pair is complete.
            // With the flag off, the system proxy is applied at once.
            this.UseCustomProxy = AppConfig.UseCustomProxy;
            // If the flag is on but the stored address and port are both empty, this line switches
            // the flag off and saves that to AppConfig.
            this.ProxyAddress = AppConfig.ProxyAddress;
            this.ProxyPort = AppConfig.ProxyPort;
        }
        #endregion

        #region Commands
        public RelayCommand CommandVersionCheck
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The check runs on its own thread so the UI stays responsive. The thread is
                    // set to STA before Start because it may open a WPF window, and WPF windows
                    // need an STA thread.
                    Thread thread = new Thread(() =>
                    {
                        // All the flags are cleared first, so only the checking message shows
                        // while the request runs.
                        this.VersionCheckText = "Checking for new version ...";
                        this.ShowVersionCheckingText = true;
                        this.ShowNoNeedUpdateText = false;
                        this.ShowNeedUpdateText = false;
                        this.ShowFailToGetVersionText = false;

                        VersionHelper.UpdateData update = null;
                        // UpToDate is only a starting value. An exception from either call is
                        // logged and turns the result into FailToGetVersion.
                        VersionHelper.UpdateStatus status = VersionHelper.UpdateStatus.UpToDate;

                        try
                        {
                            update = VersionHelper.GetUpdateData();
                            status = VersionHelper.CheckForUpdate(update);
                        }
                        catch (System.Exception e)
                        {
                            Tracing.Instance.Logger.TraceException(e);
                            status = VersionHelper.UpdateStatus.FailToGetVersion;
                        }

                        this.ShowVersionCheckingText = false;

                        // Each branch leaves exactly one of the three result flags true. Any
                        // status other than UpToDate and FailToGetVersion counts as a new version.
                        if (VersionHelper.UpdateStatus.UpToDate.Equals(status))
                        {
                            this.VersionCheckText = "Current version is up to date.";
                            this.ShowNoNeedUpdateText = true;
                            this.ShowNeedUpdateText = false;
                            this.ShowFailToGetVersionText = false;
                        }
                        else if (VersionHelper.UpdateStatus.FailToGetVersion.Equals(status))
                        {
                            this.VersionCheckText = "Failed to retrieve information.";
                            this.ShowFailToGetVersionText = true;
                            this.ShowNeedUpdateText = false;
                            this.ShowNoNeedUpdateText = false;
                        }
                        else
                        {
                            this.VersionCheckText = "New version is available.";
                            this.ShowNeedUpdateText = true;
                            this.ShowNoNeedUpdateText = false;
                            this.ShowFailToGetVersionText = false;

                            if (VersionHelper.UpdateStatus.NewVersionWithWindow.Equals(status))
                            {
                                // Reached only when both calls succeeded, so update is set here.
                                // The call runs on this background thread.
                                VersionHelper.OpenUpdateDialogWindow(update);
                            }
                        }
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                });
            }
        }

        private void UpdateProxySetting()
        {
            if (AppConfig.UseCustomProxy)
            {
                var proxyAddress = AppConfig.ProxyAddress;
                // The port string was range-checked by the ProxyPort setter if it was stored
                // through that setter. The new proxy becomes the default for later WebRequest
                // calls that don't set their own proxy.
                var proxyPort = int.Parse(AppConfig.ProxyPort);
                WebProxy myProxy = new WebProxy(proxyAddress, proxyPort);
                
                // set as default web proxy
                WebRequest.DefaultWebProxy = myProxy;
            }
            else
            {
                // With the custom proxy off, the system-configured proxy is restored.
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
            }
        }

        public string FeedbackLink
        {
            // These three link properties pass the text straight through from Message.
            get { return Message.FeedbackLink; }
        }

        public string HelpLink
        {
            get { return Message.HelpLink; }
        }

        public string CheckNewVersionLink
        {
            get { return Message.CheckNewVersionLink; }
        }
        #endregion
    }
}
