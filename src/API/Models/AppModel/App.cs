/*
 * Defines the shape of an app record: identity and text fields with validation limits, one nested
 * settings object per feature area, a list of environments, and audit and concurrency fields.
 * Every member has an initializer, so a freshly constructed AppDto already holds non-null settings
 * objects, an empty environment list, and timestamps taken at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GameLauncher.Models.App;

namespace GameLauncher.API.Models.AppModel
{
    public class AppDto
    {
        /// <summary>
        /// [Key] makes Id the primary key; the -1 initializer stays in place whenever nothing
        /// assigns an Id.
        /// </summary>
        [Key]
        public long Id { get; set; } = -1;
        /// <summary>
        /// [ForeignKey("User")] ties this key to a navigation named User; the initializer gives an
        /// empty string rather than null.
        /// </summary>
        [ForeignKey("User")]
        public string UserId { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to true, so a new app starts active unless something clears the flag.
        /// </summary>
        public bool IsActiveBySystem { get; set; } = true;
        
        /// <summary>
        /// [Required] and the 50-character cap apply during validation; the non-empty default text
        /// already satisfies both.
        /// </summary>
        [Required]
        [MaxLength(50)]
        public string Title { get; set; } = "Untitled App";
        
        /// <summary>
        /// Required and limited to 100 characters.
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string SubTitle { get; set; } = "";

        /// <summary>
        /// Optional, up to 500 characters.
        /// </summary>
        [MaxLength(500)]
        public string Description { get; set; } = "";

        public int VersionFormat { get; set; } = 1;

        public AppControlPanelSettings ControlPanelSettings = new AppControlPanelSettings();
        /// <summary>
        /// Each settings group is created eagerly, so nested flags can be read without null checks.
        /// </summary>
        public AppPlatformsSettings PlatformsSettings { get; set; } = new AppPlatformsSettings();
        public AppAdvancedSettings AdvancedSettings { get; set; } = new AppAdvancedSettings();
        public AppAddonServicesSettings AddonServicesSettings { get; set; } = new AppAddonServicesSettings();
        public AppCloudSaveSettings CloudSaveSettings { get; set; } = new AppCloudSaveSettings();
        public AppIntegrationsSettings IntegrationsSettings { get; set; } = new AppIntegrationsSettings();
        public AppCategoriesSettings CategoriesSettings { get; set; } = new AppCategoriesSettings();
        public AppAppearanceSettings AppearanceSettings { get; set; } = new AppAppearanceSettings();
        public AppURLSettings URLSettings { get; set; } = new AppURLSettings();
        public AppMonetizationSettings MonetizationSettings { get; set; } = new AppMonetizationSettings();
        public AppWebhooksSettings WebhooksSettings { get; set; } = new AppWebhooksSettings();
        /// <summary>
        /// Starts as an empty list, never null, for a new instance.
        /// </summary>
        public List<AppEnvironmentDto> Environments { get; set; } = new List<AppEnvironmentDto>();
        /// <summary>
        /// Both dates read the UTC clock separately at construction, so they can differ by a few
        /// ticks.
        /// </summary>
        public DateTimeOffset CreatedDate { get; set; } = DateTimeOffset.UtcNow;
        public DateTimeOffset UpdatedDate { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// [Timestamp] marks RowVersion as the concurrency token; it stays null until the store
        /// assigns one.
        /// </summary>
        [Timestamp]
        public byte[]? RowVersion { get; set; }
    }

    /// <summary>
    /// A new app is enabled, out of maintenance, and has no alert text; the alert is capped at 500
    /// characters.
    /// </summary>
    public class AppControlPanelSettings
    {
        public bool IsEnabled { get; set; } = true;
        public bool MaintenanceMode { get; set; } = false;

        [MaxLength(500)]
        public string AlertMessage { get; set; } = string.Empty;
    }

    /// <summary>
    /// Only Windows is set by default; every other category starts false.
    /// </summary>
    public class AppCategoriesSettings
    {
        public bool Windows { get; set; } = true;
        public bool MacOS { get; set; } = false;
        public bool Linux { get; set; } = false;
        public bool Mobile { get; set; } = false;
        public bool Multiplayer { get; set; } = false;
        public bool SinglePlayer { get; set; } = false;
        public bool FreeToPlay { get; set; } = false;
    }

    /// <summary>
    /// Buy-to-play starts off.
    /// </summary>
    public class AppMonetizationSettings
    {
        public bool IsBuyToPlay { get; set; } = false;
    }

    /// <summary>
    /// Every add-on service starts disabled.
    /// </summary>
    public class AppAddonServicesSettings
    {
        public bool LoginSystemEnabled { get; set; } = false;
        public bool AntiCheatSystemEnabled { get; set; } = false;
        public bool AIChatSupportEnabled { get; set; } = false;
        public bool MarketplaceEnabled { get; set; } = false;
        public bool CloudSavesEnabled { get; set; } = false;
    }

    public class AppCloudSaveSettings
    {
        /// <summary>Per-player quota in bytes. Default 200 MB.</summary>
        public long PerPlayerQuotaBytes { get; set; } = 209715200; // 200 MB
        /// <summary>
        /// Number of most-recent cloud-save versions kept. Default 5.
        /// </summary>
        public int MaxVersionsToKeep { get; set; } = 5;
        /// <summary>
        /// Windows, Linux and Mac each get their own instance, so editing one platform's paths
        /// leaves the others unchanged.
        /// </summary>
        public AppCloudSavePlatformPathSettings Windows { get; set; } = new AppCloudSavePlatformPathSettings();
        public AppCloudSavePlatformPathSettings Linux { get; set; } = new AppCloudSavePlatformPathSettings();
        public AppCloudSavePlatformPathSettings Mac { get; set; } = new AppCloudSavePlatformPathSettings();
    }
}
