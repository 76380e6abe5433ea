namespace sydavia.asdu.ui.View
{
    /// <summary>
    /// Interaction logic for ConfigurationPage.xaml
    /// </summary>
    public partial class ConfigurationPage
    {
        /// <summary>
        /// Settings content is hosted in the SettingsContainer frame declared in the markup.
        /// </summary>
        public ConfigurationPage()
        {
            InitializeComponent();
        }
    }
}
