/*
 * Plugin settings persisted as XML. Both accounts start as empty configs, so a missing file still
 * gives non-null accounts, and the plugin's client reads FirstSailPlayAccount.
 */
using Clients.SailPlay.Models;

namespace Plugin.App.Models.Configs
{
    public class SailPlayPluginConfig
    {
        public SailPlayConfig FirstSailPlayAccount { get; set; } = new SailPlayConfig();
        public SailPlayConfig SecondSailPlayAccount { get; set; } = new SailPlayConfig();
        public bool IsBonusesUse { get; set; }
        public bool PrintAdditionalInformation { get; set; }
        public bool AutoShowLoyalty { get; set; }
        public bool DarkMode { get; set; }
    }
}

namespace Plugin.Enums
{
    public enum PrimaryUserEditorMode { CreateGuest, CreateNewCard }
}
