/*
 * Supplies the application-information tab with the entry assembly's version and title, the
 * thread's culture name and localized support texts, and opens links or a mail client on request.
 */
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using sydavia.common.ui.Properties;
using GalaSoft.MvvmLight.CommandWpf;

namespace sydavia.common.ui.ViewModel
{
    public class ApplicationInformationViewModel : NavigableViewModel
    {
        private ICommand _supportHyperLinkCommand;
        private ICommand _emailHyperLinkCommand;

        public string SoftwareVersion
        {
            get
            {
                var version = Assembly.GetEntryAssembly().GetName().Version;
                return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
            }
        }

        /// <summary>
        /// Uses the calling thread's formatting culture, shown by its display name.
        /// </summary>
        public string CurrentCulture => Thread.CurrentThread.CurrentCulture.DisplayName;

        public string ApplicationName => AssemblyInfoReader.AssemblyTitle;

        public ICommand SupportHyperLinkCommand =>
            _supportHyperLinkCommand ??= new RelayCommand<string>(OnHyperlinkClicked);

        public ICommand EmailHyperLinkCommand =>
            _emailHyperLinkCommand ??= new RelayCommand<string>(OnEmailClicked);

        public string PhoneValue => Resources.AboutView_ui_Phone_Value;

        public string FaxValue => Resources.AboutView_ui_fax_Value;

        public string EmailValue => Resources.AboutView_ui_email_Value;

        public string SupportTitle => Resources.AboutView_ui_support_title;

        public string SupportValue => Resources.AboutView_ui_support_Value;

        public void OnHyperlinkClicked(string hyperlinkAddress)
        {
            // Hands the address to the shell, which opens it with the default program.
            Process.Start(hyperlinkAddress);
        }

        public void OnEmailClicked(string emailAddress)
        {
            // Prefixing mailto: makes the shell open the default mail client addressed to the
            // given address.
            Process.Start("mailto:" + emailAddress);
        }
    }
}
