/*
 * Builds the command-line arguments used to launch an app, and substitutes the instance number and
 * optional sign-in values into them. The arguments are joined in a fixed order: the platform
 * arguments or a per-instance override, then the global custom arguments, then the app's
 * additional arguments. Each part is separated by one space. ResolveInstanceLaunchArguments is the
 * full path; it uses BuildBaseLaunchArguments when there is no override, then ReplacePlaceholders.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using GameLauncher.API.Models.AppModel;
using GameLauncher.Models.App;
using GameLauncher.Models.Patcher;

namespace GameLauncher.Helpers
{
    internal static class LaunchArgumentsHelper
    {
        private const string InstanceIdPlaceholder = "{{instance_id}}";
        private const string AuthTokenPlaceholder = "{{auth_token}}";
        private const string UserIdPlaceholder = "{{user_id}}";
        private const string UserEmailPlaceholder = "{{user_email}}";
        private const string UserDisplayNamePlaceholder = "{{user_display_name}}";

        /// <summary>
        /// The match ignores case, so "{{INSTANCE_ID}}" also counts; null or empty input gives
        /// false.
        /// </summary>
        public static bool ContainsInstancePlaceholder(string launchArgs) =>
            !string.IsNullOrEmpty(launchArgs) &&
            launchArgs.Contains(InstanceIdPlaceholder, StringComparison.OrdinalIgnoreCase);

        public static bool ContainsAuthPlaceholders(string launchArgs)
        {
            if (string.IsNullOrEmpty(launchArgs))
            {
                return false;
            }

            return launchArgs.Contains(AuthTokenPlaceholder, StringComparison.OrdinalIgnoreCase) ||
                   launchArgs.Contains(UserIdPlaceholder, StringComparison.OrdinalIgnoreCase) ||
                   launchArgs.Contains(UserEmailPlaceholder, StringComparison.OrdinalIgnoreCase) ||
                   launchArgs.Contains(UserDisplayNamePlaceholder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns null whenever per-instance launches could get arguments that differ from
        /// launchArgs, that is, when the instance placeholder is present or any overrides JSON is
        /// given; otherwise launchArgs is returned unchanged.
        /// </summary>
        public static string GetArgsForProcessMatching(string launchArgs, string instanceOverridesJson = null)
        {
            if (ContainsInstancePlaceholder(launchArgs))
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(instanceOverridesJson))
            {
                return null;
            }

            return launchArgs;
        }

        /// <summary>
        /// Example: platform "-a", global "-b" and additional "-c" give "-a -b -c"; when the
        /// platform part is blank the global part is used alone, so there is no leading space.
        /// Platform arguments count only when their enable flag for the chosen executable is set.
        /// </summary>
        public static string BuildBaseLaunchArguments(AppInfo appInfo, AppPlatformConfiguration platformSettings, bool useSecondaryExecutable)
        {
            string launchArgs = "";

            if (useSecondaryExecutable)
            {
                if (platformSettings.EnableSecondaryLaunchArguments)
                {
                    launchArgs = platformSettings.SecondaryLaunchArguments;
                }
            }
            else
            {
                if (platformSettings.EnableCustomLaunchArguments)
                {
                    launchArgs = platformSettings.LaunchArguments;
                }
            }

            if (!string.IsNullOrWhiteSpace(LauncherConfig.GlobalCustomLaunchArguments))
            {
                launchArgs = string.IsNullOrWhiteSpace(launchArgs)
                    ? LauncherConfig.GlobalCustomLaunchArguments
                    : $"{launchArgs} {LauncherConfig.GlobalCustomLaunchArguments}";
            }

            if (appInfo.UseAdditionalLaunchArgs && !string.IsNullOrWhiteSpace(appInfo.AdditionalLaunchArgs))
            {
                launchArgs = string.IsNullOrWhiteSpace(launchArgs)
                    ? appInfo.AdditionalLaunchArgs
                    : $"{launchArgs} {appInfo.AdditionalLaunchArgs}";
            }

            return launchArgs.Trim();
        }

        /// <summary>
        /// Placeholders are replaced after all parts are joined, so they also work inside the
        /// global and additional arguments.
        /// </summary>
        public static string ResolveInstanceLaunchArguments(
            AppInfo appInfo,
            AppPlatformConfiguration platformSettings,
            bool useSecondaryExecutable,
            int instanceNumber,
            AppLaunchTokenContext? authContext = null)
        {
            // The secondary executable reads its own override map, so the two executables can be
            // overridden separately.
            string? instanceOverride = GetInstanceOverride(
                useSecondaryExecutable ? platformSettings.SecondaryInstanceArgumentOverrides : platformSettings.InstanceArgumentOverrides,
                instanceNumber);

            string launchArgs;
            if (instanceOverride != null)
            {
                // An override replaces only the platform arguments. An empty-string override is
                // still non-null, so {"2": ""} gives instance 2 only the global and additional
                // arguments.
                launchArgs = instanceOverride;

                if (!string.IsNullOrWhiteSpace(LauncherConfig.GlobalCustomLaunchArguments))
                {
                    launchArgs = string.IsNullOrWhiteSpace(launchArgs)
                        ? LauncherConfig.GlobalCustomLaunchArguments
                        : $"{launchArgs} {LauncherConfig.GlobalCustomLaunchArguments}";
                }

                if (appInfo.UseAdditionalLaunchArgs && !string.IsNullOrWhiteSpace(appInfo.AdditionalLaunchArgs))
                {
                    launchArgs = string.IsNullOrWhiteSpace(launchArgs)
                        ? appInfo.AdditionalLaunchArgs
                        : $"{launchArgs} {appInfo.AdditionalLaunchArgs}";
                }
            }
            else
            {
                launchArgs = BuildBaseLaunchArguments(appInfo, platformSettings, useSecondaryExecutable);
            }

            launchArgs = ReplacePlaceholders(launchArgs, instanceNumber, authContext);
            return launchArgs.Trim();
        }

        /// <summary>
        /// The JSON is an object keyed by instance number as a string, e.g.
        /// {"1":"-window","2":"-server"} gives "-server" for instance 2. Keys match exactly, so
        /// "02" does not match 2. Invalid JSON is logged and treated as having no override.
        /// </summary>
        private static string? GetInstanceOverride(string? overridesJson, int instanceNumber)
        {
            if (string.IsNullOrWhiteSpace(overridesJson))
            {
                return null;
            }

            try
            {
                var overrides = JsonSerializer.Deserialize<Dictionary<string, string>>(overridesJson);
                if (overrides != null && overrides.TryGetValue(instanceNumber.ToString(), out string? args))
                {
                    return args;
                }
            }
            catch (JsonException ex)
            {
                App.LogErrorToFile($"[LaunchArgumentsHelper] Failed to parse instance argument overrides: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// The instance placeholder is always replaced. Sign-in placeholders are replaced only when
        /// a context is given, and a null value becomes an empty string; without a context they
        /// stay in the text as written.
        /// </summary>
        private static string ReplacePlaceholders(string launchArgs, int instanceNumber, AppLaunchTokenContext? authContext = null)
        {
            if (string.IsNullOrWhiteSpace(launchArgs))
            {
                return launchArgs;
            }

            launchArgs = launchArgs.Replace(
                InstanceIdPlaceholder,
                instanceNumber.ToString(),
                StringComparison.OrdinalIgnoreCase);

            if (authContext != null)
            {
                launchArgs = launchArgs.Replace(
                    AuthTokenPlaceholder,
                    authContext.Token ?? string.Empty,
                    StringComparison.OrdinalIgnoreCase);

                launchArgs = launchArgs.Replace(
                    UserIdPlaceholder,
                    authContext.UserId ?? string.Empty,
                    StringComparison.OrdinalIgnoreCase);

                launchArgs = launchArgs.Replace(
                    UserEmailPlaceholder,
                    authContext.UserEmail ?? string.Empty,
                    StringComparison.OrdinalIgnoreCase);

                launchArgs = launchArgs.Replace(
                    UserDisplayNamePlaceholder,
                    authContext.UserDisplayName ?? string.Empty,
                    StringComparison.OrdinalIgnoreCase);
            }

            return launchArgs;
        }
    }

    /// <summary>
    /// Holds the sign-in values that ReplacePlaceholders puts in for the four sign-in placeholders.
    /// </summary>
    internal class AppLaunchTokenContext
    {
        public string? Token { get; set; }
        public string? UserId { get; set; }
        public string? UserEmail { get; set; }
        public string? UserDisplayName { get; set; }
    }
}
