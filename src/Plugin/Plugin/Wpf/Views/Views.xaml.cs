namespace Plugin.App.Wpf.Views
{
    /// <summary>The DataTemplates that show the plugin's view models in its windows.</summary>
    internal partial class Views
    {
        public Views() => InitializeComponent();
    }
}
