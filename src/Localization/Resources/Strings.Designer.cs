namespace GameLauncher.Localization.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GameLauncher.Localization.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Desktop_Common_Cancel {
            get {
                return ResourceManager.GetString("Desktop_Common_Cancel", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Pause {
            get {
                return ResourceManager.GetString("Desktop_Common_Pause", resourceCulture);
            }
        }
        
        public static string Desktop_Common_PAUSED {
            get {
                return ResourceManager.GetString("Desktop_Common_PAUSED", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Resume {
            get {
                return ResourceManager.GetString("Desktop_Common_Resume", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Minimize {
            get {
                return ResourceManager.GetString("Desktop_Common_Minimize", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Error {
            get {
                return ResourceManager.GetString("Desktop_Common_Error", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Success {
            get {
                return ResourceManager.GetString("Desktop_Common_Success", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Settings {
            get {
                return ResourceManager.GetString("Desktop_Common_Settings", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Playing {
            get {
                return ResourceManager.GetString("Desktop_Common_Playing", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Installed {
            get {
                return ResourceManager.GetString("Desktop_Common_Installed", resourceCulture);
            }
        }
        
        public static string Desktop_Common_NotInstalled {
            get {
                return ResourceManager.GetString("Desktop_Common_NotInstalled", resourceCulture);
            }
        }
        
        public static string Desktop_Common_MyAccount {
            get {
                return ResourceManager.GetString("Desktop_Common_MyAccount", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Website {
            get {
                return ResourceManager.GetString("Desktop_Common_Website", resourceCulture);
            }
        }
        
        public static string Desktop_Common_PatchNotes {
            get {
                return ResourceManager.GetString("Desktop_Common_PatchNotes", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Support {
            get {
                return ResourceManager.GetString("Desktop_Common_Support", resourceCulture);
            }
        }
        
        public static string Desktop_Common_ReportBug {
            get {
                return ResourceManager.GetString("Desktop_Common_ReportBug", resourceCulture);
            }
        }
        
        public static string Desktop_Common_ReportABug {
            get {
                return ResourceManager.GetString("Desktop_Common_ReportABug", resourceCulture);
            }
        }
        
        public static string Desktop_Common_UpdateAvailable {
            get {
                return ResourceManager.GetString("Desktop_Common_UpdateAvailable", resourceCulture);
            }
        }
        
        public static string Desktop_Common_DownloadPaused {
            get {
                return ResourceManager.GetString("Desktop_Common_DownloadPaused", resourceCulture);
            }
        }
        
        public static string Desktop_Common_DownloadFailed {
            get {
                return ResourceManager.GetString("Desktop_Common_DownloadFailed", resourceCulture);
            }
        }
        
        public static string Desktop_Common_DownloadCancelled {
            get {
                return ResourceManager.GetString("Desktop_Common_DownloadCancelled", resourceCulture);
            }
        }
        
        public static string Desktop_Common_GameSettings {
            get {
                return ResourceManager.GetString("Desktop_Common_GameSettings", resourceCulture);
            }
        }
        
        public static string Desktop_Common_LauncherSettings {
            get {
                return ResourceManager.GetString("Desktop_Common_LauncherSettings", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Environment {
            get {
                return ResourceManager.GetString("Desktop_Common_Environment", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Apply {
            get {
                return ResourceManager.GetString("Desktop_Common_Apply", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Done {
            get {
                return ResourceManager.GetString("Desktop_Common_Done", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Retry {
            get {
                return ResourceManager.GetString("Desktop_Common_Retry", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Refresh {
            get {
                return ResourceManager.GetString("Desktop_Common_Refresh", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Yes {
            get {
                return ResourceManager.GetString("Desktop_Common_Yes", resourceCulture);
            }
        }
        
        public static string Desktop_Common_No {
            get {
                return ResourceManager.GetString("Desktop_Common_No", resourceCulture);
            }
        }
        
        public static string Desktop_Common_OK {
            get {
                return ResourceManager.GetString("Desktop_Common_OK", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Confirm {
            get {
                return ResourceManager.GetString("Desktop_Common_Confirm", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Continue {
            get {
                return ResourceManager.GetString("Desktop_Common_Continue", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Back {
            get {
                return ResourceManager.GetString("Desktop_Common_Back", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Next {
            get {
                return ResourceManager.GetString("Desktop_Common_Next", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Previous {
            get {
                return ResourceManager.GetString("Desktop_Common_Previous", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Save {
            get {
                return ResourceManager.GetString("Desktop_Common_Save", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Delete {
            get {
                return ResourceManager.GetString("Desktop_Common_Delete", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Remove {
            get {
                return ResourceManager.GetString("Desktop_Common_Remove", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Add {
            get {
                return ResourceManager.GetString("Desktop_Common_Add", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Edit {
            get {
                return ResourceManager.GetString("Desktop_Common_Edit", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Create {
            get {
                return ResourceManager.GetString("Desktop_Common_Create", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Update {
            get {
                return ResourceManager.GetString("Desktop_Common_Update", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Updating {
            get {
                return ResourceManager.GetString("Desktop_Common_Updating", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Loading {
            get {
                return ResourceManager.GetString("Desktop_Common_Loading", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Loading_Ellipsis {
            get {
                return ResourceManager.GetString("Desktop_Common_Loading_Ellipsis", resourceCulture);
            }
        }
        
        public static string Desktop_Common_PleaseWait {
            get {
                return ResourceManager.GetString("Desktop_Common_PleaseWait", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Checking {
            get {
                return ResourceManager.GetString("Desktop_Common_Checking", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Checking_Ellipsis {
            get {
                return ResourceManager.GetString("Desktop_Common_Checking_Ellipsis", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Patching {
            get {
                return ResourceManager.GetString("Desktop_Common_Patching", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Finalizing {
            get {
                return ResourceManager.GetString("Desktop_Common_Finalizing", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Completed {
            get {
                return ResourceManager.GetString("Desktop_Common_Completed", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Failed {
            get {
                return ResourceManager.GetString("Desktop_Common_Failed", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Cancelled {
            get {
                return ResourceManager.GetString("Desktop_Common_Cancelled", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Warning {
            get {
                return ResourceManager.GetString("Desktop_Common_Warning", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Information {
            get {
                return ResourceManager.GetString("Desktop_Common_Information", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Account {
            get {
                return ResourceManager.GetString("Desktop_Common_Account", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Login {
            get {
                return ResourceManager.GetString("Desktop_Common_Login", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Logout {
            get {
                return ResourceManager.GetString("Desktop_Common_Logout", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Register {
            get {
                return ResourceManager.GetString("Desktop_Common_Register", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Email {
            get {
                return ResourceManager.GetString("Desktop_Common_Email", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Password {
            get {
                return ResourceManager.GetString("Desktop_Common_Password", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Username {
            get {
                return ResourceManager.GetString("Desktop_Common_Username", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Name {
            get {
                return ResourceManager.GetString("Desktop_Common_Name", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Description {
            get {
                return ResourceManager.GetString("Desktop_Common_Description", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Title {
            get {
                return ResourceManager.GetString("Desktop_Common_Title", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Version {
            get {
                return ResourceManager.GetString("Desktop_Common_Version", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Build {
            get {
                return ResourceManager.GetString("Desktop_Common_Build", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Status {
            get {
                return ResourceManager.GetString("Desktop_Common_Status", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Online {
            get {
                return ResourceManager.GetString("Desktop_Common_Online", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Offline {
            get {
                return ResourceManager.GetString("Desktop_Common_Offline", resourceCulture);
            }
        }
        
        public static string Desktop_Common_OfflineSubtitle {
            get {
                return ResourceManager.GetString("Desktop_Common_OfflineSubtitle", resourceCulture);
            }
        }
        
        public static string Desktop_Common_NoInternetConnection {
            get {
                return ResourceManager.GetString("Desktop_Common_NoInternetConnection", resourceCulture);
            }
        }
        
        public static string Desktop_Common_ServerError_Format {
            get {
                return ResourceManager.GetString("Desktop_Common_ServerError_Format", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Connected {
            get {
                return ResourceManager.GetString("Desktop_Common_Connected", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Disconnected {
            get {
                return ResourceManager.GetString("Desktop_Common_Disconnected", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Available {
            get {
                return ResourceManager.GetString("Desktop_Common_Available", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Unavailable {
            get {
                return ResourceManager.GetString("Desktop_Common_Unavailable", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Enabled {
            get {
                return ResourceManager.GetString("Desktop_Common_Enabled", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Disabled {
            get {
                return ResourceManager.GetString("Desktop_Common_Disabled", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Active {
            get {
                return ResourceManager.GetString("Desktop_Common_Active", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Inactive {
            get {
                return ResourceManager.GetString("Desktop_Common_Inactive", resourceCulture);
            }
        }
        
        public static string Desktop_Common_About {
            get {
                return ResourceManager.GetString("Desktop_Common_About", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Help {
            get {
                return ResourceManager.GetString("Desktop_Common_Help", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Privacy {
            get {
                return ResourceManager.GetString("Desktop_Common_Privacy", resourceCulture);
            }
        }
        
        public static string Desktop_Common_PrivacyPolicy {
            get {
                return ResourceManager.GetString("Desktop_Common_PrivacyPolicy", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Terms {
            get {
                return ResourceManager.GetString("Desktop_Common_Terms", resourceCulture);
            }
        }
        
        public static string Desktop_Common_TermsOfService {
            get {
                return ResourceManager.GetString("Desktop_Common_TermsOfService", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Store {
            get {
                return ResourceManager.GetString("Desktop_Common_Store", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Download {
            get {
                return ResourceManager.GetString("Desktop_Common_Download", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Install {
            get {
                return ResourceManager.GetString("Desktop_Common_Install", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Downloads {
            get {
                return ResourceManager.GetString("Desktop_Common_Downloads", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Upload {
            get {
                return ResourceManager.GetString("Desktop_Common_Upload", resourceCulture);
            }
        }
        
        public static string Desktop_Common_ChangeLocation {
            get {
                return ResourceManager.GetString("Desktop_Common_ChangeLocation", resourceCulture);
            }
        }
        
        public static string Desktop_Common_VerifyCode {
            get {
                return ResourceManager.GetString("Desktop_Common_VerifyCode", resourceCulture);
            }
        }
        
        public static string Desktop_Common_InstallLocation {
            get {
                return ResourceManager.GetString("Desktop_Common_InstallLocation", resourceCulture);
            }
        }
        
        public static string Desktop_Common_EnableAutomaticUpdates {
            get {
                return ResourceManager.GetString("Desktop_Common_EnableAutomaticUpdates", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Reconnecting {
            get {
                return ResourceManager.GetString("Desktop_Common_Reconnecting", resourceCulture);
            }
        }
        
        public static string Desktop_Common_ConnectionLost {
            get {
                return ResourceManager.GetString("Desktop_Common_ConnectionLost", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Downloading_Ellipsis {
            get {
                return ResourceManager.GetString("Desktop_Common_Downloading_Ellipsis", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Maintenance {
            get {
                return ResourceManager.GetString("Desktop_Common_Maintenance", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Directory {
            get {
                return ResourceManager.GetString("Desktop_Common_Directory", resourceCulture);
            }
        }
        
        public static string Desktop_Common_File {
            get {
                return ResourceManager.GetString("Desktop_Common_File", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Folder {
            get {
                return ResourceManager.GetString("Desktop_Common_Folder", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Size {
            get {
                return ResourceManager.GetString("Desktop_Common_Size", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Type {
            get {
                return ResourceManager.GetString("Desktop_Common_Type", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Details {
            get {
                return ResourceManager.GetString("Desktop_Common_Details", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Select {
            get {
                return ResourceManager.GetString("Desktop_Common_Select", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Clear {
            get {
                return ResourceManager.GetString("Desktop_Common_Clear", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Reset {
            get {
                return ResourceManager.GetString("Desktop_Common_Reset", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Default {
            get {
                return ResourceManager.GetString("Desktop_Common_Default", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Custom {
            get {
                return ResourceManager.GetString("Desktop_Common_Custom", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Language {
            get {
                return ResourceManager.GetString("Desktop_Common_Language", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Theme {
            get {
                return ResourceManager.GetString("Desktop_Common_Theme", resourceCulture);
            }
        }
        
        public static string Desktop_Common_General {
            get {
                return ResourceManager.GetString("Desktop_Common_General", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Advanced {
            get {
                return ResourceManager.GetString("Desktop_Common_Advanced", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Path {
            get {
                return ResourceManager.GetString("Desktop_Common_Path", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Location {
            get {
                return ResourceManager.GetString("Desktop_Common_Location", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Browse {
            get {
                return ResourceManager.GetString("Desktop_Common_Browse", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Change {
            get {
                return ResourceManager.GetString("Desktop_Common_Change", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Open {
            get {
                return ResourceManager.GetString("Desktop_Common_Open", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Copy {
            get {
                return ResourceManager.GetString("Desktop_Common_Copy", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Cut {
            get {
                return ResourceManager.GetString("Desktop_Common_Cut", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Paste {
            get {
                return ResourceManager.GetString("Desktop_Common_Paste", resourceCulture);
            }
        }
        
        public static string Desktop_Common_SearchDotDotDot {
            get {
                return ResourceManager.GetString("Desktop_Common_SearchDotDotDot", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Filter {
            get {
                return ResourceManager.GetString("Desktop_Common_Filter", resourceCulture);
            }
        }
        
        public static string Desktop_Common_Sort {
            get {
                return ResourceManager.GetString("Desktop_Common_Sort", resourceCulture);
            }
        }
        
        public static string Desktop_Common_View {
            get {
                return ResourceManager.GetString("Desktop_Common_View", resourceCulture);
            }
        }
        
        public static string Desktop_Window_Title {
            get {
                return ResourceManager.GetString("Desktop_Window_Title", resourceCulture);
            }
        }
        
        public static string Desktop_Window_Maximize {
            get {
                return ResourceManager.GetString("Desktop_Window_Maximize", resourceCulture);
            }
        }
        
        public static string Desktop_Downloads_ActiveDownloads {
            get {
                return ResourceManager.GetString("Desktop_Downloads_ActiveDownloads", resourceCulture);
            }
        }
        
        public static string Desktop_Downloads_CompletedDownloads {
            get {
                return ResourceManager.GetString("Desktop_Downloads_CompletedDownloads", resourceCulture);
            }
        }
        
        public static string Desktop_Downloads_PausedDownloads {
            get {
                return ResourceManager.GetString("Desktop_Downloads_PausedDownloads", resourceCulture);
            }
        }
        
        public static string Desktop_Downloads_NoActiveDownloads {
            get {
                return ResourceManager.GetString("Desktop_Downloads_NoActiveDownloads", resourceCulture);
            }
        }
        
        public static string Desktop_Downloads_Speed {
            get {
                return ResourceManager.GetString("Desktop_Downloads_Speed", resourceCulture);
            }
        }
        
        public static string Desktop_Downloads_TimeRemaining {
            get {
                return ResourceManager.GetString("Desktop_Downloads_TimeRemaining", resourceCulture);
            }
        }
        
        public static string Desktop_Downloads_BytesDownloaded {
            get {
                return ResourceManager.GetString("Desktop_Downloads_BytesDownloaded", resourceCulture);
            }
        }
        
        public static string Desktop_Downloads_TotalSize {
            get {
                return ResourceManager.GetString("Desktop_Downloads_TotalSize", resourceCulture);
            }
        }
        
        public static string Desktop_Downloads_OpenFolder {
            get {
                return ResourceManager.GetString("Desktop_Downloads_OpenFolder", resourceCulture);
            }
        }
        
        public static string Desktop_Update_Installing {
            get {
                return ResourceManager.GetString("Desktop_Update_Installing", resourceCulture);
            }
        }
        
        public static string Desktop_Update_ReadyToRestart {
            get {
                return ResourceManager.GetString("Desktop_Update_ReadyToRestart", resourceCulture);
            }
        }
        
        public static string Desktop_Update_CheckingForUpdates {
            get {
                return ResourceManager.GetString("Desktop_Update_CheckingForUpdates", resourceCulture);
            }
        }
        
        public static string Desktop_Update_DownloadNow {
            get {
                return ResourceManager.GetString("Desktop_Update_DownloadNow", resourceCulture);
            }
        }
        
        public static string Desktop_Update_InstallNow {
            get {
                return ResourceManager.GetString("Desktop_Update_InstallNow", resourceCulture);
            }
        }
        
        public static string Desktop_Update_RestartNow {
            get {
                return ResourceManager.GetString("Desktop_Update_RestartNow", resourceCulture);
            }
        }
        
        public static string Desktop_Update_Dismiss {
            get {
                return ResourceManager.GetString("Desktop_Update_Dismiss", resourceCulture);
            }
        }
        
        public static string Desktop_Update_DownloadingLauncherUpdate {
            get {
                return ResourceManager.GetString("Desktop_Update_DownloadingLauncherUpdate", resourceCulture);
            }
        }
        
        public static string Desktop_Update_LauncherUpdateAvailable {
            get {
                return ResourceManager.GetString("Desktop_Update_LauncherUpdateAvailable", resourceCulture);
            }
        }
        
        public static string Desktop_Update_ReadyToInstall {
            get {
                return ResourceManager.GetString("Desktop_Update_ReadyToInstall", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_NotInstalledDescription {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_NotInstalledDescription", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_ReadyToPlay {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_ReadyToPlay", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_ReadyToPlayDescription {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_ReadyToPlayDescription", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_NeedUpdateDescription {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_NeedUpdateDescription", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_UpdatedRecently {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_UpdatedRecently", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_Updated {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_Updated", resourceCulture);
            }
        }
        
        public static string Desktop_TimeAgo_LessThanMinute {
            get {
                return ResourceManager.GetString("Desktop_TimeAgo_LessThanMinute", resourceCulture);
            }
        }
        
        public static string Desktop_TimeAgo_Minutes {
            get {
                return ResourceManager.GetString("Desktop_TimeAgo_Minutes", resourceCulture);
            }
        }
        
        public static string Desktop_TimeAgo_Hours {
            get {
                return ResourceManager.GetString("Desktop_TimeAgo_Hours", resourceCulture);
            }
        }
        
        public static string Desktop_TimeAgo_Days {
            get {
                return ResourceManager.GetString("Desktop_TimeAgo_Days", resourceCulture);
            }
        }
        
        public static string Desktop_TimeAgo_Weeks {
            get {
                return ResourceManager.GetString("Desktop_TimeAgo_Weeks", resourceCulture);
            }
        }
        
        public static string Desktop_TimeAgo_Months {
            get {
                return ResourceManager.GetString("Desktop_TimeAgo_Months", resourceCulture);
            }
        }
        
        public static string Desktop_TimeAgo_Years {
            get {
                return ResourceManager.GetString("Desktop_TimeAgo_Years", resourceCulture);
            }
        }
        
        public static string Desktop_Status_Updated {
            get {
                return ResourceManager.GetString("Desktop_Status_Updated", resourceCulture);
            }
        }
        
        public static string Desktop_Status_NeedUpdate {
            get {
                return ResourceManager.GetString("Desktop_Status_NeedUpdate", resourceCulture);
            }
        }
        
        public static string Desktop_Progress_AnalyzingFiles {
            get {
                return ResourceManager.GetString("Desktop_Progress_AnalyzingFiles", resourceCulture);
            }
        }
        
        public static string Desktop_Progress_VerifyingIntegrity {
            get {
                return ResourceManager.GetString("Desktop_Progress_VerifyingIntegrity", resourceCulture);
            }
        }
        
        public static string Desktop_Progress_DownloadingData {
            get {
                return ResourceManager.GetString("Desktop_Progress_DownloadingData", resourceCulture);
            }
        }
        
        public static string Desktop_Progress_InstallingFiles {
            get {
                return ResourceManager.GetString("Desktop_Progress_InstallingFiles", resourceCulture);
            }
        }
        
        public static string Desktop_Progress_FinalizingInstallation {
            get {
                return ResourceManager.GetString("Desktop_Progress_FinalizingInstallation", resourceCulture);
            }
        }
        
        public static string Desktop_Progress_ApplyingChanges {
            get {
                return ResourceManager.GetString("Desktop_Progress_ApplyingChanges", resourceCulture);
            }
        }
        
        public static string Desktop_Progress_VerifyingFiles {
            get {
                return ResourceManager.GetString("Desktop_Progress_VerifyingFiles", resourceCulture);
            }
        }
        
        public static string Desktop_Progress_CheckingIntegrity {
            get {
                return ResourceManager.GetString("Desktop_Progress_CheckingIntegrity", resourceCulture);
            }
        }
        
        public static string Desktop_Progress_DownloadCompleted {
            get {
                return ResourceManager.GetString("Desktop_Progress_DownloadCompleted", resourceCulture);
            }
        }
        
        public static string Desktop_Progress_InstallationCompleted {
            get {
                return ResourceManager.GetString("Desktop_Progress_InstallationCompleted", resourceCulture);
            }
        }
        
        public static string Desktop_Progress_InstallationPaused {
            get {
                return ResourceManager.GetString("Desktop_Progress_InstallationPaused", resourceCulture);
            }
        }
        
        public static string Desktop_Progress_PreparingInstallation {
            get {
                return ResourceManager.GetString("Desktop_Progress_PreparingInstallation", resourceCulture);
            }
        }
        
        public static string Desktop_Progress_FilesAnalyzed {
            get {
                return ResourceManager.GetString("Desktop_Progress_FilesAnalyzed", resourceCulture);
            }
        }
        
        public static string Desktop_Patcher_DisabledMessage {
            get {
                return ResourceManager.GetString("Desktop_Patcher_DisabledMessage", resourceCulture);
            }
        }
        
        public static string Desktop_Patcher_MaintenanceMessage {
            get {
                return ResourceManager.GetString("Desktop_Patcher_MaintenanceMessage", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_Play {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_Play", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_Install {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_Install", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_ReadyToUpdate {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_ReadyToUpdate", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_Downloading {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_Downloading", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_Verifying {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_Verifying", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_IsLinkOnly {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_IsLinkOnly", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_Retry {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_Retry", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_Checking {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_Checking", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_Patching {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_Patching", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_Disabled {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_Disabled", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_Maintenance {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_Maintenance", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_Playing {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_Playing", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_Resume {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_Resume", resourceCulture);
            }
        }
        
        public static string Desktop_Navigation_Home {
            get {
                return ResourceManager.GetString("Desktop_Navigation_Home", resourceCulture);
            }
        }
        
        public static string Desktop_LauncherUpdate_ClickToUpdate {
            get {
                return ResourceManager.GetString("Desktop_LauncherUpdate_ClickToUpdate", resourceCulture);
            }
        }
        
        public static string Desktop_LauncherUpdate_ConfirmMessage {
            get {
                return ResourceManager.GetString("Desktop_LauncherUpdate_ConfirmMessage", resourceCulture);
            }
        }
        
        public static string Desktop_LauncherUpdate_ConfirmTitle {
            get {
                return ResourceManager.GetString("Desktop_LauncherUpdate_ConfirmTitle", resourceCulture);
            }
        }
        
        public static string Desktop_LauncherUpdate_ErrorMessage {
            get {
                return ResourceManager.GetString("Desktop_LauncherUpdate_ErrorMessage", resourceCulture);
            }
        }
        
        public static string Desktop_LauncherUpdate_ErrorTitle {
            get {
                return ResourceManager.GetString("Desktop_LauncherUpdate_ErrorTitle", resourceCulture);
            }
        }
        
        public static string Desktop_LauncherUpdate_InstallUpdate {
            get {
                return ResourceManager.GetString("Desktop_LauncherUpdate_InstallUpdate", resourceCulture);
            }
        }
        
        public static string Desktop_LauncherUpdate_DownloadUpdate {
            get {
                return ResourceManager.GetString("Desktop_LauncherUpdate_DownloadUpdate", resourceCulture);
            }
        }
        
        public static string Desktop_LauncherUpdate_ApplyingUpdate {
            get {
                return ResourceManager.GetString("Desktop_LauncherUpdate_ApplyingUpdate", resourceCulture);
            }
        }
        
        public static string Desktop_LauncherUpdate_RetryUpdate {
            get {
                return ResourceManager.GetString("Desktop_LauncherUpdate_RetryUpdate", resourceCulture);
            }
        }
        
        public static string Desktop_LauncherUpdate_CriticalUpdateRequired_Title {
            get {
                return ResourceManager.GetString("Desktop_LauncherUpdate_CriticalUpdateRequired_Title", resourceCulture);
            }
        }
        
        public static string Desktop_LauncherUpdate_CriticalUpdateRequired_Message {
            get {
                return ResourceManager.GetString("Desktop_LauncherUpdate_CriticalUpdateRequired_Message", resourceCulture);
            }
        }
        
        public static string Desktop_LauncherUpdate_SectionTitle {
            get {
                return ResourceManager.GetString("Desktop_LauncherUpdate_SectionTitle", resourceCulture);
            }
        }
        
        public static string Desktop_LauncherUpdate_UpToDate {
            get {
                return ResourceManager.GetString("Desktop_LauncherUpdate_UpToDate", resourceCulture);
            }
        }
        
        public static string Desktop_Generic_Game {
            get {
                return ResourceManager.GetString("Desktop_Generic_Game", resourceCulture);
            }
        }
        
        public static string Desktop_Generic_Platforms {
            get {
                return ResourceManager.GetString("Desktop_Generic_Platforms", resourceCulture);
            }
        }
        
        public static string Desktop_Install_Title {
            get {
                return ResourceManager.GetString("Desktop_Install_Title", resourceCulture);
            }
        }
        
        public static string Desktop_Install_CreateDesktopIcon {
            get {
                return ResourceManager.GetString("Desktop_Install_CreateDesktopIcon", resourceCulture);
            }
        }
        
        public static string Desktop_Install_ObtainingDiskSpace {
            get {
                return ResourceManager.GetString("Desktop_Install_ObtainingDiskSpace", resourceCulture);
            }
        }
        
        public static string Desktop_Install_BuildNotAvailable {
            get {
                return ResourceManager.GetString("Desktop_Install_BuildNotAvailable", resourceCulture);
            }
        }
        
        public static string Desktop_Install_NoActiveBuild {
            get {
                return ResourceManager.GetString("Desktop_Install_NoActiveBuild", resourceCulture);
            }
        }
        
        public static string Desktop_Install_CannotFetchBuildInfo {
            get {
                return ResourceManager.GetString("Desktop_Install_CannotFetchBuildInfo", resourceCulture);
            }
        }
        
        public static string Desktop_Install_NotEnoughDiskSpace {
            get {
                return ResourceManager.GetString("Desktop_Install_NotEnoughDiskSpace", resourceCulture);
            }
        }
        
        public static string Desktop_Install_Required {
            get {
                return ResourceManager.GetString("Desktop_Install_Required", resourceCulture);
            }
        }
        
        public static string Desktop_Install_InstallationError {
            get {
                return ResourceManager.GetString("Desktop_Install_InstallationError", resourceCulture);
            }
        }
        
        public static string Desktop_Install_FailedToStart {
            get {
                return ResourceManager.GetString("Desktop_Install_FailedToStart", resourceCulture);
            }
        }
        
        public static string Desktop_Install_AdminCancelled {
            get {
                return ResourceManager.GetString("Desktop_Install_AdminCancelled", resourceCulture);
            }
        }
        
        public static string Desktop_Install_AdminCancelledMessage {
            get {
                return ResourceManager.GetString("Desktop_Install_AdminCancelledMessage", resourceCulture);
            }
        }
        
        public static string Desktop_Install_ProtectedPath {
            get {
                return ResourceManager.GetString("Desktop_Install_ProtectedPath", resourceCulture);
            }
        }
        
        public static string Desktop_Install_InvalidPath {
            get {
                return ResourceManager.GetString("Desktop_Install_InvalidPath", resourceCulture);
            }
        }
        
        public static string Desktop_Install_PathAlreadyInUse {
            get {
                return ResourceManager.GetString("Desktop_Install_PathAlreadyInUse", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_Network {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_Network", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_PeakSpeed {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_PeakSpeed", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_DiskUsage {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_DiskUsage", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_NoGameSelected {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_NoGameSelected", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_SelectGame {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_SelectGame", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_NextInQueue {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_NextInQueue", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_ClearAll {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_ClearAll", resourceCulture);
            }
        }
        
        public static string Desktop_DownloadsPage_NoCompletedYet {
            get {
                return ResourceManager.GetString("Desktop_DownloadsPage_NoCompletedYet", resourceCulture);
            }
        }
        
        public static string Desktop_LeftPanel_AlreadyInstalled {
            get {
                return ResourceManager.GetString("Desktop_LeftPanel_AlreadyInstalled", resourceCulture);
            }
        }
        
        public static string Desktop_LeftPanel_LocateTheGame {
            get {
                return ResourceManager.GetString("Desktop_LeftPanel_LocateTheGame", resourceCulture);
            }
        }
        
        public static string Desktop_Uninstall_Title {
            get {
                return ResourceManager.GetString("Desktop_Uninstall_Title", resourceCulture);
            }
        }
        
        public static string Desktop_Uninstall_WarningMessage {
            get {
                return ResourceManager.GetString("Desktop_Uninstall_WarningMessage", resourceCulture);
            }
        }
        
        public static string Desktop_Uninstall_UninstallButton {
            get {
                return ResourceManager.GetString("Desktop_Uninstall_UninstallButton", resourceCulture);
            }
        }
        
        public static string Desktop_Uninstall_UninstallText {
            get {
                return ResourceManager.GetString("Desktop_Uninstall_UninstallText", resourceCulture);
            }
        }
        
        public static string Desktop_Uninstall_ProgressMessage {
            get {
                return ResourceManager.GetString("Desktop_Uninstall_ProgressMessage", resourceCulture);
            }
        }
        
        public static string Desktop_Uninstall_SuccessMessage {
            get {
                return ResourceManager.GetString("Desktop_Uninstall_SuccessMessage", resourceCulture);
            }
        }
        
        public static string Desktop_Uninstall_ErrorMessage {
            get {
                return ResourceManager.GetString("Desktop_Uninstall_ErrorMessage", resourceCulture);
            }
        }
        
        public static string Desktop_Uninstall_EnvironmentWarning {
            get {
                return ResourceManager.GetString("Desktop_Uninstall_EnvironmentWarning", resourceCulture);
            }
        }
        
        public static string Desktop_Uninstall_CalculatingFiles {
            get {
                return ResourceManager.GetString("Desktop_Uninstall_CalculatingFiles", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_Subtitle {
            get {
                return ResourceManager.GetString("Desktop_Settings_Subtitle", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_MainOptions_Launcher {
            get {
                return ResourceManager.GetString("Desktop_Settings_MainOptions_Launcher", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_UILanguage {
            get {
                return ResourceManager.GetString("Desktop_Settings_UILanguage", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_OnAppLaunch {
            get {
                return ResourceManager.GetString("Desktop_Settings_OnAppLaunch", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_OnAppLaunchDropdown_Open {
            get {
                return ResourceManager.GetString("Desktop_Settings_OnAppLaunchDropdown_Open", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_OnAppLaunchDropdown_Minimize {
            get {
                return ResourceManager.GetString("Desktop_Settings_OnAppLaunchDropdown_Minimize", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_OnAppLaunchDropdown_Hide {
            get {
                return ResourceManager.GetString("Desktop_Settings_OnAppLaunchDropdown_Hide", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_OnAppLaunchDropdown_Close {
            get {
                return ResourceManager.GetString("Desktop_Settings_OnAppLaunchDropdown_Close", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_DownloadsSettingsTitle {
            get {
                return ResourceManager.GetString("Desktop_Settings_DownloadsSettingsTitle", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_GetGameLauncher {
            get {
                return ResourceManager.GetString("Desktop_Settings_GetGameLauncher", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_AccountSettingsTitle {
            get {
                return ResourceManager.GetString("Desktop_Settings_AccountSettingsTitle", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_LoginMethod {
            get {
                return ResourceManager.GetString("Desktop_Settings_LoginMethod", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_EmailStatus {
            get {
                return ResourceManager.GetString("Desktop_Settings_EmailStatus", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_Verified {
            get {
                return ResourceManager.GetString("Desktop_Settings_Verified", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_NotVerified {
            get {
                return ResourceManager.GetString("Desktop_Settings_NotVerified", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_AccountCreated {
            get {
                return ResourceManager.GetString("Desktop_Settings_AccountCreated", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_GuestMode {
            get {
                return ResourceManager.GetString("Desktop_Settings_GuestMode", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_GuestModeDescription {
            get {
                return ResourceManager.GetString("Desktop_Settings_GuestModeDescription", resourceCulture);
            }
        }
        
        public static string Desktop_GameSettings_UseAdditionalLaunchParameters {
            get {
                return ResourceManager.GetString("Desktop_GameSettings_UseAdditionalLaunchParameters", resourceCulture);
            }
        }
        
        public static string Desktop_GameSettings_PrivateBetas {
            get {
                return ResourceManager.GetString("Desktop_GameSettings_PrivateBetas", resourceCulture);
            }
        }
        
        public static string Desktop_GameSettings_PrivateBetasDescription {
            get {
                return ResourceManager.GetString("Desktop_GameSettings_PrivateBetasDescription", resourceCulture);
            }
        }
        
        public static string Desktop_GameSettings_EnterAccessCode {
            get {
                return ResourceManager.GetString("Desktop_GameSettings_EnterAccessCode", resourceCulture);
            }
        }
        
        public static string Desktop_GameSettings_AccessGranted {
            get {
                return ResourceManager.GetString("Desktop_GameSettings_AccessGranted", resourceCulture);
            }
        }
        
        public static string Desktop_GameSettings_InvalidAccessCode {
            get {
                return ResourceManager.GetString("Desktop_GameSettings_InvalidAccessCode", resourceCulture);
            }
        }
        
        public static string Desktop_GameSettings_InvalidPathTitle {
            get {
                return ResourceManager.GetString("Desktop_GameSettings_InvalidPathTitle", resourceCulture);
            }
        }
        
        public static string Desktop_GameSettings_InvalidPathMessage {
            get {
                return ResourceManager.GetString("Desktop_GameSettings_InvalidPathMessage", resourceCulture);
            }
        }
        
        public static string Desktop_SearchBar_Placeholder {
            get {
                return ResourceManager.GetString("Desktop_SearchBar_Placeholder", resourceCulture);
            }
        }
        
        public static string Desktop_Library_Library {
            get {
                return ResourceManager.GetString("Desktop_Library_Library", resourceCulture);
            }
        }
        
        public static string Desktop_Library_FreeToPlay {
            get {
                return ResourceManager.GetString("Desktop_Library_FreeToPlay", resourceCulture);
            }
        }
        
        public static string Desktop_Library_Multiplayer {
            get {
                return ResourceManager.GetString("Desktop_Library_Multiplayer", resourceCulture);
            }
        }
        
        public static string Desktop_Library_MacOS {
            get {
                return ResourceManager.GetString("Desktop_Library_MacOS", resourceCulture);
            }
        }
        
        public static string Desktop_Library_Mobile {
            get {
                return ResourceManager.GetString("Desktop_Library_Mobile", resourceCulture);
            }
        }
        
        public static string Desktop_Library_Favorites {
            get {
                return ResourceManager.GetString("Desktop_Library_Favorites", resourceCulture);
            }
        }
        
        public static string Desktop_AppSettingsDropdown_Repair {
            get {
                return ResourceManager.GetString("Desktop_AppSettingsDropdown_Repair", resourceCulture);
            }
        }
        
        public static string Desktop_AppSettingsDropdown_ShowInExplorer {
            get {
                return ResourceManager.GetString("Desktop_AppSettingsDropdown_ShowInExplorer", resourceCulture);
            }
        }
        
        public static string Desktop_AppSettingsDropdown_ManageDlc {
            get {
                return ResourceManager.GetString("Desktop_AppSettingsDropdown_ManageDlc", resourceCulture);
            }
        }
        
        public static string Desktop_AppSettingsDropdown_Uninstall {
            get {
                return ResourceManager.GetString("Desktop_AppSettingsDropdown_Uninstall", resourceCulture);
            }
        }
        
        public static string Desktop_Favorites_RemoveFromFavorites {
            get {
                return ResourceManager.GetString("Desktop_Favorites_RemoveFromFavorites", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_CheckingForUpdates {
            get {
                return ResourceManager.GetString("Desktop_MainUI_CheckingForUpdates", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_VerifyingFiles {
            get {
                return ResourceManager.GetString("Desktop_MainUI_VerifyingFiles", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_Forum {
            get {
                return ResourceManager.GetString("Desktop_MainUI_Forum", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_ErrorAtGetNews {
            get {
                return ResourceManager.GetString("Desktop_MainUI_ErrorAtGetNews", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_Version {
            get {
                return ResourceManager.GetString("Desktop_MainUI_Version", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_RegionVersion {
            get {
                return ResourceManager.GetString("Desktop_MainUI_RegionVersion", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_Build {
            get {
                return ResourceManager.GetString("Desktop_MainUI_Build", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_RegionBuild {
            get {
                return ResourceManager.GetString("Desktop_MainUI_RegionBuild", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_NoNewsAtTheMoment {
            get {
                return ResourceManager.GetString("Desktop_MainUI_NoNewsAtTheMoment", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_Cancelling {
            get {
                return ResourceManager.GetString("Desktop_MainUI_Cancelling", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_CancellingProcess {
            get {
                return ResourceManager.GetString("Desktop_MainUI_CancellingProcess", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_ErrorFileDoesNotExist {
            get {
                return ResourceManager.GetString("Desktop_MainUI_ErrorFileDoesNotExist", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_CheckingGameFiles {
            get {
                return ResourceManager.GetString("Desktop_MainUI_CheckingGameFiles", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_InitializingDownload {
            get {
                return ResourceManager.GetString("Desktop_MainUI_InitializingDownload", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_AnalyzingFiles {
            get {
                return ResourceManager.GetString("Desktop_MainUI_AnalyzingFiles", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_AnalyzingFilesWithCount {
            get {
                return ResourceManager.GetString("Desktop_MainUI_AnalyzingFilesWithCount", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_PlanningDownload {
            get {
                return ResourceManager.GetString("Desktop_MainUI_PlanningDownload", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_DownloadingFiles {
            get {
                return ResourceManager.GetString("Desktop_MainUI_DownloadingFiles", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_InstallationComplete {
            get {
                return ResourceManager.GetString("Desktop_MainUI_InstallationComplete", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_InvalidURL {
            get {
                return ResourceManager.GetString("Desktop_MainUI_InvalidURL", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_Error {
            get {
                return ResourceManager.GetString("Desktop_MainUI_Error", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_FilesDownloaded {
            get {
                return ResourceManager.GetString("Desktop_MainUI_FilesDownloaded", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_FilesProcessed {
            get {
                return ResourceManager.GetString("Desktop_MainUI_FilesProcessed", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_NoValidEnvironment {
            get {
                return ResourceManager.GetString("Desktop_MainUI_NoValidEnvironment", resourceCulture);
            }
        }
        
        public static string Desktop_MainUI_NoValidBuild {
            get {
                return ResourceManager.GetString("Desktop_MainUI_NoValidBuild", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_BackToNews {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_BackToNews", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_CommunityDiscussion {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_CommunityDiscussion", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_CommunityDiscussionSubtitle {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_CommunityDiscussionSubtitle", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_CommentFeatureComingSoon {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_CommentFeatureComingSoon", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_CommentFeatureComingSoonDescription {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_CommentFeatureComingSoonDescription", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_CommentPlaceholder {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_CommentPlaceholder", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_PostComment {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_PostComment", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_Reply {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_Reply", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_Like {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_Like", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_Likes {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_Likes", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_Comment {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_Comment", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_Comments {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_Comments", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_View {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_View", resourceCulture);
            }
        }
        
        public static string Desktop_NewsDetail_Views {
            get {
                return ResourceManager.GetString("Desktop_NewsDetail_Views", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_ResetSettings {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_ResetSettings", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_ApplySpeedLimit {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_ApplySpeedLimit", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_LauncherBuildID {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_LauncherBuildID", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_ReturnToHome {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_ReturnToHome", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_ViewDownloads {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_ViewDownloads", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_OpenExternalLink {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_OpenExternalLink", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_ActualProcess {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_ActualProcess", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_CurrentStatus {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_CurrentStatus", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_FilesDownloaded {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_FilesDownloaded", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_FilesProcessed {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_FilesProcessed", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_Discord {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_Discord", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_Facebook {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_Facebook", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_TwitterX {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_TwitterX", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_Instagram {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_Instagram", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_YouTube {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_YouTube", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_Twitch {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_Twitch", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_TikTok {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_TikTok", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_Patreon {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_Patreon", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_Kickstarter {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_Kickstarter", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_CustomLink {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_CustomLink", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_Reddit {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_Reddit", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_Telegram {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_Telegram", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_Threads {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_Threads", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_Bluesky {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_Bluesky", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_RefreshNews {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_RefreshNews", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_VisitWebsite {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_VisitWebsite", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_ViewPatchNotes {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_ViewPatchNotes", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_GetSupport {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_GetSupport", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_OverallProgress {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_OverallProgress", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_SingleProcessProgress {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_SingleProcessProgress", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_PlayPauseSlideshow {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_PlayPauseSlideshow", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_LikeNews {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_LikeNews", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_ViewComments {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_ViewComments", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_LikeComment {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_LikeComment", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_ReplyToComment {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_ReplyToComment", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_RegionGameVersion {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_RegionGameVersion", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_AppSettings {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_AppSettings", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_AddGame {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_AddGame", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_ServerStatus {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_ServerStatus", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_SelectEnvironment {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_SelectEnvironment", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_OfflineRefresh {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_OfflineRefresh", resourceCulture);
            }
        }
        
        public static string Desktop_Tooltip_SlowDownloadWarning {
            get {
                return ResourceManager.GetString("Desktop_Tooltip_SlowDownloadWarning", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_WindowSize {
            get {
                return ResourceManager.GetString("Desktop_Settings_WindowSize", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_LauncherDataFolder {
            get {
                return ResourceManager.GetString("Desktop_Settings_LauncherDataFolder", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_LauncherDataFolderDescription {
            get {
                return ResourceManager.GetString("Desktop_Settings_LauncherDataFolderDescription", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_OpenDataFolder {
            get {
                return ResourceManager.GetString("Desktop_Settings_OpenDataFolder", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_DownloadSpeedLimit {
            get {
                return ResourceManager.GetString("Desktop_Settings_DownloadSpeedLimit", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_DownloadSpeedLimitDescription {
            get {
                return ResourceManager.GetString("Desktop_Settings_DownloadSpeedLimitDescription", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_EnableSpeedLimit {
            get {
                return ResourceManager.GetString("Desktop_Settings_EnableSpeedLimit", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_MBps {
            get {
                return ResourceManager.GetString("Desktop_Settings_MBps", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_LauncherInformation {
            get {
                return ResourceManager.GetString("Desktop_Settings_LauncherInformation", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_BuildId {
            get {
                return ResourceManager.GetString("Desktop_Settings_BuildId", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_BuildTimestamp {
            get {
                return ResourceManager.GetString("Desktop_Settings_BuildTimestamp", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_CommitId {
            get {
                return ResourceManager.GetString("Desktop_Settings_CommitId", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_CommitTimestamp {
            get {
                return ResourceManager.GetString("Desktop_Settings_CommitTimestamp", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_CreatedWith {
            get {
                return ResourceManager.GetString("Desktop_Settings_CreatedWith", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_GameLauncherCloud {
            get {
                return ResourceManager.GetString("Desktop_Settings_GameLauncherCloud", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_FastestWay {
            get {
                return ResourceManager.GetString("Desktop_Settings_FastestWay", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_VisitGameLauncherCloud {
            get {
                return ResourceManager.GetString("Desktop_Settings_VisitGameLauncherCloud", resourceCulture);
            }
        }
        
        public static string Desktop_Menu_Forums {
            get {
                return ResourceManager.GetString("Desktop_Menu_Forums", resourceCulture);
            }
        }
        
        public static string Desktop_Menu_Exit {
            get {
                return ResourceManager.GetString("Desktop_Menu_Exit", resourceCulture);
            }
        }
        
        public static string Desktop_Install_EnvironmentLabel {
            get {
                return ResourceManager.GetString("Desktop_Install_EnvironmentLabel", resourceCulture);
            }
        }
        
        public static string Desktop_Install_StorageRequirements {
            get {
                return ResourceManager.GetString("Desktop_Install_StorageRequirements", resourceCulture);
            }
        }
        
        public static string Desktop_Install_AutomaticallyCheckForUpdates {
            get {
                return ResourceManager.GetString("Desktop_Install_AutomaticallyCheckForUpdates", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_Title {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_Title", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_Header {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_Header", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_Description {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_Description", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_IncludesAllEnvironments {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_IncludesAllEnvironments", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_From {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_From", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_To {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_To", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_MoveButton {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_MoveButton", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_Moving {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_Moving", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_CheckingSpace {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_CheckingSpace", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_MovingFiles {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_MovingFiles", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_MovingProgress {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_MovingProgress", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_Success {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_Success", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_ErrorInsufficientSpace {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_ErrorInsufficientSpace", resourceCulture);
            }
        }
        
        public static string Desktop_MoveFiles_ErrorGeneral {
            get {
                return ResourceManager.GetString("Desktop_MoveFiles_ErrorGeneral", resourceCulture);
            }
        }
        
        public static string Desktop_Firewall_BlockDetected {
            get {
                return ResourceManager.GetString("Desktop_Firewall_BlockDetected", resourceCulture);
            }
        }
        
        public static string Desktop_Firewall_BlockDetectedMessage {
            get {
                return ResourceManager.GetString("Desktop_Firewall_BlockDetectedMessage", resourceCulture);
            }
        }
        
        public static string Desktop_Firewall_FixAutomatically {
            get {
                return ResourceManager.GetString("Desktop_Firewall_FixAutomatically", resourceCulture);
            }
        }
        
        public static string Desktop_Firewall_OpenSettings {
            get {
                return ResourceManager.GetString("Desktop_Firewall_OpenSettings", resourceCulture);
            }
        }
        
        public static string Desktop_Uninstall_Uninstalling {
            get {
                return ResourceManager.GetString("Desktop_Uninstall_Uninstalling", resourceCulture);
            }
        }
        
        public static string Desktop_Uninstall_Success {
            get {
                return ResourceManager.GetString("Desktop_Uninstall_Success", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_Title {
            get {
                return ResourceManager.GetString("Desktop_SignIn_Title", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ConfirmPassword {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ConfirmPassword", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_KeepMeLoggedIn {
            get {
                return ResourceManager.GetString("Desktop_SignIn_KeepMeLoggedIn", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ContinueAsGuest {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ContinueAsGuest", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_CreateAccount {
            get {
                return ResourceManager.GetString("Desktop_SignIn_CreateAccount", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_AlreadyHaveAccount {
            get {
                return ResourceManager.GetString("Desktop_SignIn_AlreadyHaveAccount", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ForgotPassword {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ForgotPassword", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_LoginWith {
            get {
                return ResourceManager.GetString("Desktop_SignIn_LoginWith", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_OrLoginWith {
            get {
                return ResourceManager.GetString("Desktop_SignIn_OrLoginWith", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_RegisterWith {
            get {
                return ResourceManager.GetString("Desktop_SignIn_RegisterWith", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_OrRegisterWith {
            get {
                return ResourceManager.GetString("Desktop_SignIn_OrRegisterWith", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_AcceptTermsAndConditions {
            get {
                return ResourceManager.GetString("Desktop_SignIn_AcceptTermsAndConditions", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_EnterYourEmail {
            get {
                return ResourceManager.GetString("Desktop_SignIn_EnterYourEmail", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_EnterYourPassword {
            get {
                return ResourceManager.GetString("Desktop_SignIn_EnterYourPassword", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ConfirmYourPassword {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ConfirmYourPassword", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_SendResetLink {
            get {
                return ResourceManager.GetString("Desktop_SignIn_SendResetLink", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ChangePassword {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ChangePassword", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_NewPassword {
            get {
                return ResourceManager.GetString("Desktop_SignIn_NewPassword", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_EnterNewPassword {
            get {
                return ResourceManager.GetString("Desktop_SignIn_EnterNewPassword", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ConfirmNewPassword {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ConfirmNewPassword", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_RecoveryCode {
            get {
                return ResourceManager.GetString("Desktop_SignIn_RecoveryCode", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_EnterCodeFromEmail {
            get {
                return ResourceManager.GetString("Desktop_SignIn_EnterCodeFromEmail", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_RecoveryCodeHint {
            get {
                return ResourceManager.GetString("Desktop_SignIn_RecoveryCodeHint", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ResetInfoTitle {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ResetInfoTitle", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ResetInfoSteps {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ResetInfoSteps", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_AccountBanned {
            get {
                return ResourceManager.GetString("Desktop_SignIn_AccountBanned", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_WaitingForAuthFormat {
            get {
                return ResourceManager.GetString("Desktop_SignIn_WaitingForAuthFormat", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_CompleteSignInBrowser {
            get {
                return ResourceManager.GetString("Desktop_SignIn_CompleteSignInBrowser", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_SigningIn {
            get {
                return ResourceManager.GetString("Desktop_SignIn_SigningIn", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_CreatingAccount {
            get {
                return ResourceManager.GetString("Desktop_SignIn_CreatingAccount", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_SigningInWithProvider {
            get {
                return ResourceManager.GetString("Desktop_SignIn_SigningInWithProvider", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_PleaseWait {
            get {
                return ResourceManager.GetString("Desktop_SignIn_PleaseWait", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_MustAcceptTerms {
            get {
                return ResourceManager.GetString("Desktop_SignIn_MustAcceptTerms", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ReadyToSend {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ReadyToSend", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ResendInSeconds {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ResendInSeconds", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_EnterValidEmail {
            get {
                return ResourceManager.GetString("Desktop_SignIn_EnterValidEmail", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_PasswordMinLength {
            get {
                return ResourceManager.GetString("Desktop_SignIn_PasswordMinLength", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_InvalidEmailOrPassword {
            get {
                return ResourceManager.GetString("Desktop_SignIn_InvalidEmailOrPassword", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_EnterEmailAddress {
            get {
                return ResourceManager.GetString("Desktop_SignIn_EnterEmailAddress", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ConfirmPasswordRequired {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ConfirmPasswordRequired", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_PasswordsDoNotMatch {
            get {
                return ResourceManager.GetString("Desktop_SignIn_PasswordsDoNotMatch", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_CodeVerifiedEnterNewPassword {
            get {
                return ResourceManager.GetString("Desktop_SignIn_CodeVerifiedEnterNewPassword", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_NewPasswordMinLength {
            get {
                return ResourceManager.GetString("Desktop_SignIn_NewPasswordMinLength", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_NewPasswordsDoNotMatch {
            get {
                return ResourceManager.GetString("Desktop_SignIn_NewPasswordsDoNotMatch", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_RecoverySessionExpired {
            get {
                return ResourceManager.GetString("Desktop_SignIn_RecoverySessionExpired", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_FailedToChangePassword {
            get {
                return ResourceManager.GetString("Desktop_SignIn_FailedToChangePassword", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_InvalidRecoveryCode {
            get {
                return ResourceManager.GetString("Desktop_SignIn_InvalidRecoveryCode", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ConfirmationEmailSent {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ConfirmationEmailSent", resourceCulture);
            }
        }

        public static string Desktop_SignIn_EmailNotRegisteredConfirmationSent {
            get {
                return ResourceManager.GetString("Desktop_SignIn_EmailNotRegisteredConfirmationSent", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_RegistrationFailed {
            get {
                return ResourceManager.GetString("Desktop_SignIn_RegistrationFailed", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_SignInWithApple {
            get {
                return ResourceManager.GetString("Desktop_SignIn_SignInWithApple", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_SignInWithGoogle {
            get {
                return ResourceManager.GetString("Desktop_SignIn_SignInWithGoogle", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_SignInWithDiscord {
            get {
                return ResourceManager.GetString("Desktop_SignIn_SignInWithDiscord", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_SignInWithFacebook {
            get {
                return ResourceManager.GetString("Desktop_SignIn_SignInWithFacebook", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_SignInWithPatreon {
            get {
                return ResourceManager.GetString("Desktop_SignIn_SignInWithPatreon", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_PasswordRecoveryNotConfigured {
            get {
                return ResourceManager.GetString("Desktop_SignIn_PasswordRecoveryNotConfigured", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_AccessDenied_EmailNotWhitelisted {
            get {
                return ResourceManager.GetString("Desktop_SignIn_AccessDenied_EmailNotWhitelisted", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_UnableToVerifyAccess {
            get {
                return ResourceManager.GetString("Desktop_SignIn_UnableToVerifyAccess", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_UnableToVerifyAccessTryAgain {
            get {
                return ResourceManager.GetString("Desktop_SignIn_UnableToVerifyAccessTryAgain", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_EmailNotAuthorizedContactAdmin {
            get {
                return ResourceManager.GetString("Desktop_SignIn_EmailNotAuthorizedContactAdmin", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_AccountBannedContactSupport {
            get {
                return ResourceManager.GetString("Desktop_SignIn_AccountBannedContactSupport", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ErrorDuringSignIn {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ErrorDuringSignIn", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_InvalidCredentials {
            get {
                return ResourceManager.GetString("Desktop_SignIn_InvalidCredentials", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_RegistrationFailedGeneric {
            get {
                return ResourceManager.GetString("Desktop_SignIn_RegistrationFailedGeneric", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_EmailAlreadyRegisteredPasswordReset {
            get {
                return ResourceManager.GetString("Desktop_SignIn_EmailAlreadyRegisteredPasswordReset", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_AccessRevokedDuringRegistration {
            get {
                return ResourceManager.GetString("Desktop_SignIn_AccessRevokedDuringRegistration", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_EmailAlreadyRegisteredUseReset {
            get {
                return ResourceManager.GetString("Desktop_SignIn_EmailAlreadyRegisteredUseReset", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_UnexpectedError {
            get {
                return ResourceManager.GetString("Desktop_SignIn_UnexpectedError", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_AccessDeniedEmailNotApproved {
            get {
                return ResourceManager.GetString("Desktop_SignIn_AccessDeniedEmailNotApproved", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_AuthenticationFailed {
            get {
                return ResourceManager.GetString("Desktop_SignIn_AuthenticationFailed", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_FailedToGetUserInfo {
            get {
                return ResourceManager.GetString("Desktop_SignIn_FailedToGetUserInfo", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_FailedToParseUserData {
            get {
                return ResourceManager.GetString("Desktop_SignIn_FailedToParseUserData", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_MissingAuthorizationCode {
            get {
                return ResourceManager.GetString("Desktop_SignIn_MissingAuthorizationCode", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ConfigurationErrorMissingUrl {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ConfigurationErrorMissingUrl", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_NoSessionToRefresh {
            get {
                return ResourceManager.GetString("Desktop_SignIn_NoSessionToRefresh", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_FailedToRefreshSession {
            get {
                return ResourceManager.GetString("Desktop_SignIn_FailedToRefreshSession", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_FailedToGetUserInfoAfterExchange {
            get {
                return ResourceManager.GetString("Desktop_SignIn_FailedToGetUserInfoAfterExchange", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_InvalidResponseMissingAccessToken {
            get {
                return ResourceManager.GetString("Desktop_SignIn_InvalidResponseMissingAccessToken", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_FailedToExchangeAuthCode {
            get {
                return ResourceManager.GetString("Desktop_SignIn_FailedToExchangeAuthCode", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_OAuthExchangeFailed {
            get {
                return ResourceManager.GetString("Desktop_SignIn_OAuthExchangeFailed", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_InvalidRecoveryCodeGeneric {
            get {
                return ResourceManager.GetString("Desktop_SignIn_InvalidRecoveryCodeGeneric", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_InvalidOrExpiredRecoveryCode {
            get {
                return ResourceManager.GetString("Desktop_SignIn_InvalidOrExpiredRecoveryCode", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_InvalidResponseFromServer {
            get {
                return ResourceManager.GetString("Desktop_SignIn_InvalidResponseFromServer", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_ConnectionError {
            get {
                return ResourceManager.GetString("Desktop_SignIn_ConnectionError", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_AuthenticationFailedGeneric {
            get {
                return ResourceManager.GetString("Desktop_SignIn_AuthenticationFailedGeneric", resourceCulture);
            }
        }
        
        public static string Desktop_SignIn_RateLimitExceeded {
            get {
                return ResourceManager.GetString("Desktop_SignIn_RateLimitExceeded", resourceCulture);
            }
        }
        
        public static string Desktop_Account_CustomUsernameTitle {
            get {
                return ResourceManager.GetString("Desktop_Account_CustomUsernameTitle", resourceCulture);
            }
        }
        
        public static string Desktop_Account_CustomUsernameDescription {
            get {
                return ResourceManager.GetString("Desktop_Account_CustomUsernameDescription", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameWatermark {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameWatermark", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameCooldown {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameCooldown", resourceCulture);
            }
        }
        
        public static string Desktop_Account_EditUsernameTooltip {
            get {
                return ResourceManager.GetString("Desktop_Account_EditUsernameTooltip", resourceCulture);
            }
        }
        
        public static string Desktop_Account_SaveUsernameTooltip {
            get {
                return ResourceManager.GetString("Desktop_Account_SaveUsernameTooltip", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameUpdateFailed {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameUpdateFailed", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameTaken {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameTaken", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameCooldownRestriction {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameCooldownRestriction", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameInvalidCharacters {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameInvalidCharacters", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameInvalidLength {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameInvalidLength", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameSessionExpired {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameSessionExpired", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameProfileNotFound {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameProfileNotFound", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameCannotBeEmpty {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameCannotBeEmpty", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameMinLength {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameMinLength", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameMaxLength {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameMaxLength", resourceCulture);
            }
        }

        public static string Desktop_Account_UsernameUpdateSuccess {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameUpdateSuccess", resourceCulture);
            }
        }

        public static string Desktop_Account_UsernameConnectionError {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameConnectionError", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameTimeout {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameTimeout", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameUnexpectedError {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameUnexpectedError", resourceCulture);
            }
        }
        
        public static string Desktop_Account_UsernameAuthServiceUnavailable {
            get {
                return ResourceManager.GetString("Desktop_Account_UsernameAuthServiceUnavailable", resourceCulture);
            }
        }
        
        public static string Desktop_OptimizedMode_Title {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_Title", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_Subtitle {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_Subtitle", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_CloseButton_Format {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_CloseButton_Format", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_LaunchButton_Format {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_LaunchButton_Format", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_Closing_Ellipsis {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_Closing_Ellipsis", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_ConfirmClose_Title {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_ConfirmClose_Title", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_ConfirmClose_Message {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_ConfirmClose_Message", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_LaunchFailed {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_LaunchFailed", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_Primary {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_Primary", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_Secondary {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_Secondary", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_LaunchAnother_Format {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_LaunchAnother_Format", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_CloseAll_Format {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_CloseAll_Format", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_InstanceCount_Format {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_InstanceCount_Format", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_MaxInstancesReached {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_MaxInstancesReached", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_OtherGames_Title {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_OtherGames_Title", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_OtherGames_Launch {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_OtherGames_Launch", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_OtherGames_Launching {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_OtherGames_Launching", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_OtherGames_SelectEnvironment {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_OtherGames_SelectEnvironment", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_OtherGames_Running {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_OtherGames_Running", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_OtherGames_LaunchAnother {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_OtherGames_LaunchAnother", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_OtherGames_CloseAll {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_OtherGames_CloseAll", resourceCulture);
            }
        }

        public static string Desktop_OptimizedMode_OtherGames_Closing {
            get {
                return ResourceManager.GetString("Desktop_OptimizedMode_OtherGames_Closing", resourceCulture);
            }
        }
        
        public static string Desktop_Home_NoAppsAssignedTitle {
            get {
                return ResourceManager.GetString("Desktop_Home_NoAppsAssignedTitle", resourceCulture);
            }
        }
        
        public static string Desktop_Home_NoAppsAssignedMessage {
            get {
                return ResourceManager.GetString("Desktop_Home_NoAppsAssignedMessage", resourceCulture);
            }
        }
        
        public static string Desktop_Home_ConnectionErrorTitle {
            get {
                return ResourceManager.GetString("Desktop_Home_ConnectionErrorTitle", resourceCulture);
            }
        }
        
        public static string Desktop_Home_ConnectionErrorMessage {
            get {
                return ResourceManager.GetString("Desktop_Home_ConnectionErrorMessage", resourceCulture);
            }
        }
        
        public static string Desktop_Home_ConnectionErrorStep1 {
            get {
                return ResourceManager.GetString("Desktop_Home_ConnectionErrorStep1", resourceCulture);
            }
        }
        
        public static string Desktop_Home_ConnectionErrorStep2 {
            get {
                return ResourceManager.GetString("Desktop_Home_ConnectionErrorStep2", resourceCulture);
            }
        }
        
        public static string Desktop_Home_ConnectionErrorStep3 {
            get {
                return ResourceManager.GetString("Desktop_Home_ConnectionErrorStep3", resourceCulture);
            }
        }
        
        public static string Desktop_Home_ConnectionErrorStep4 {
            get {
                return ResourceManager.GetString("Desktop_Home_ConnectionErrorStep4", resourceCulture);
            }
        }
        
        public static string Desktop_Home_ConnectionErrorStep5 {
            get {
                return ResourceManager.GetString("Desktop_Home_ConnectionErrorStep5", resourceCulture);
            }
        }
        
        public static string Desktop_Home_ConnectionErrorRetryButton {
            get {
                return ResourceManager.GetString("Desktop_Home_ConnectionErrorRetryButton", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_Open {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_Open", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_OpenLink {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_OpenLink", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_VisitWebsite {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_VisitWebsite", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_Download {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_Download", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_Play {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_Play", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_GetOnSteam {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_GetOnSteam", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_AddToWishlist {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_AddToWishlist", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_LearnMore {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_LearnMore", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_SeeMore {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_SeeMore", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_WatchTrailer {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_WatchTrailer", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_ComingSoon {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_ComingSoon", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_JoinBeta {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_JoinBeta", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_JoinDiscord {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_JoinDiscord", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_Status_GameInDev {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_Status_GameInDev", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_Status_ExternalPlatform {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_Status_ExternalPlatform", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_Status_VisitOfficial {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_Status_VisitOfficial", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_Status_DownloadExternally {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_Status_DownloadExternally", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_Status_ComingSoonWishlist {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_Status_ComingSoonWishlist", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_Status_BetaAccess {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_Status_BetaAccess", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_Status_JoinCommunity {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_Status_JoinCommunity", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_Status_WatchTrailer {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_Status_WatchTrailer", resourceCulture);
            }
        }
        
        public static string Desktop_LinkOnly_Status_FreeToPlay {
            get {
                return ResourceManager.GetString("Desktop_LinkOnly_Status_FreeToPlay", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_WindowTitle {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_WindowTitle", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_Close {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_Close", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_Title {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_Title", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_RunningDescription {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_RunningDescription", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_AllChecksPassed {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_AllChecksPassed", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_AllChecksPassedDescription {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_AllChecksPassedDescription", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_StillExperiencingIssues {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_StillExperiencingIssues", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_VPNStep {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_VPNStep", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_VPNRegionNote {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_VPNRegionNote", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_FixFirewallRules {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_FixFirewallRules", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_Header {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_Header", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_Copy {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_Copy", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_Copied {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_Copied", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_RunningStatus {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_RunningStatus", resourceCulture);
            }
        }
        
        public static string Desktop_Diagnostics_RunningStatusAttempt {
            get {
                return ResourceManager.GetString("Desktop_Diagnostics_RunningStatusAttempt", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_ConnectionDiagnostics {
            get {
                return ResourceManager.GetString("Desktop_Settings_ConnectionDiagnostics", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_ConnectionDiagnosticsDescription {
            get {
                return ResourceManager.GetString("Desktop_Settings_ConnectionDiagnosticsDescription", resourceCulture);
            }
        }
        
        public static string Desktop_Settings_RunDiagnostics {
            get {
                return ResourceManager.GetString("Desktop_Settings_RunDiagnostics", resourceCulture);
            }
        }

        public static string Desktop_DlcManager_Title {
            get {
                return ResourceManager.GetString("Desktop_DlcManager_Title", resourceCulture);
            }
        }

        public static string Desktop_DlcManager_NoContentAvailable {
            get {
                return ResourceManager.GetString("Desktop_DlcManager_NoContentAvailable", resourceCulture);
            }
        }

        public static string Desktop_DlcManager_Loading {
            get {
                return ResourceManager.GetString("Desktop_DlcManager_Loading", resourceCulture);
            }
        }

        public static string Desktop_DlcManager_FooterHint {
            get {
                return ResourceManager.GetString("Desktop_DlcManager_FooterHint", resourceCulture);
            }
        }

        public static string Desktop_DlcManager_Close {
            get {
                return ResourceManager.GetString("Desktop_DlcManager_Close", resourceCulture);
            }
        }

        public static string Desktop_DlcManager_ShowDescription {
            get {
                return ResourceManager.GetString("Desktop_DlcManager_ShowDescription", resourceCulture);
            }
        }

        public static string Desktop_Mods_TabTitle {
            get {
                return ResourceManager.GetString("Desktop_Mods_TabTitle", resourceCulture);
            }
        }

        public static string Desktop_Mods_InstallStarted {
            get {
                return ResourceManager.GetString("Desktop_Mods_InstallStarted", resourceCulture);
            }
        }

        public static string Desktop_Mods_Installing {
            get {
                return ResourceManager.GetString("Desktop_Mods_Installing", resourceCulture);
            }
        }

        public static string Desktop_Mods_InstallCompleted {
            get {
                return ResourceManager.GetString("Desktop_Mods_InstallCompleted", resourceCulture);
            }
        }

        public static string Desktop_Mods_InstallFailed {
            get {
                return ResourceManager.GetString("Desktop_Mods_InstallFailed", resourceCulture);
            }
        }

        public static string Desktop_Mods_Uninstalled {
            get {
                return ResourceManager.GetString("Desktop_Mods_Uninstalled", resourceCulture);
            }
        }

        public static string Desktop_Mods_UpdateAvailable {
            get {
                return ResourceManager.GetString("Desktop_Mods_UpdateAvailable", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_TierLocked {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_TierLocked", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_TierLockedHint {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_TierLockedHint", resourceCulture);
            }
        }
        
        public static string Desktop_Update_TierGatedHint {
            get {
                return ResourceManager.GetString("Desktop_Update_TierGatedHint", resourceCulture);
            }
        }
        
        public static string Desktop_Update_TierGatedSignIn {
            get {
                return ResourceManager.GetString("Desktop_Update_TierGatedSignIn", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_RedeemKey {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_RedeemKey", resourceCulture);
            }
        }
        
        public static string Desktop_PlayButton_LockedHint {
            get {
                return ResourceManager.GetString("Desktop_PlayButton_LockedHint", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_Title {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_Title", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_Prompt {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_Prompt", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_Placeholder {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_Placeholder", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_Redeem {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_Redeem", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_Redeeming {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_Redeeming", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_Success {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_Success", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_SignInRequired {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_SignInRequired", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_Error_Invalid {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_Error_Invalid", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_Error_AlreadyRedeemed {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_Error_AlreadyRedeemed", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_Error_Expired {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_Error_Expired", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_Error_Revoked {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_Error_Revoked", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_Error_AlreadyOwned {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_Error_AlreadyOwned", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_Error_NotOnLauncher {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_Error_NotOnLauncher", resourceCulture);
            }
        }
        
        public static string Desktop_RedeemDialog_Error_Network {
            get {
                return ResourceManager.GetString("Desktop_RedeemDialog_Error_Network", resourceCulture);
            }
        }
        
        public static string Desktop_AppLocked_VisitStore {
            get {
                return ResourceManager.GetString("Desktop_AppLocked_VisitStore", resourceCulture);
            }
        }
        
        public static string Desktop_DlcManager_Locked {
            get {
                return ResourceManager.GetString("Desktop_DlcManager_Locked", resourceCulture);
            }
        }
        
        public static string Desktop_DlcManager_RedeemToUnlock {
            get {
                return ResourceManager.GetString("Desktop_DlcManager_RedeemToUnlock", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_MenuLabel {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_MenuLabel", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_Title {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Title", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_LastSync {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_LastSync", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_Never {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Never", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_SyncOnThisMachine {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_SyncOnThisMachine", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_QuotaFormat {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_QuotaFormat", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_Versions {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Versions", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_NoVersions {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_NoVersions", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_Current {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Current", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_Restore {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Restore", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_RestoreConfirm {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_RestoreConfirm", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_SyncNow {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_SyncNow", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_Syncing {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Syncing", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_LoadFailed {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_LoadFailed", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_NotAvailable {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_NotAvailable", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_Unknown {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Unknown", resourceCulture);
            }
        }
        
        public static string Desktop_CloudSaves_VersionFormat {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_VersionFormat", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_SyncingStatus {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_SyncingStatus", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_UploadingStatus {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_UploadingStatus", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Conflict_Title {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Conflict_Title", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Conflict_PreLaunchSubtitle {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Conflict_PreLaunchSubtitle", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Conflict_PostExitSubtitle {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Conflict_PostExitSubtitle", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Conflict_LocalCard {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Conflict_LocalCard", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Conflict_CloudCard {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Conflict_CloudCard", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Conflict_LastModified {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Conflict_LastModified", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Conflict_Device {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Conflict_Device", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Conflict_UseCloud {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Conflict_UseCloud", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Conflict_UseLocal {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Conflict_UseLocal", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Conflict_CancelLaunch {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Conflict_CancelLaunch", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Conflict_UploadMine {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Conflict_UploadMine", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Conflict_KeepCloud {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Conflict_KeepCloud", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_GlobalToggle {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_GlobalToggle", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_GlobalToggleDescription {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_GlobalToggleDescription", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_PerAppHint {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_PerAppHint", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_GameSettingsDescription {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_GameSettingsDescription", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_OpenPanel {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_OpenPanel", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Error_Title {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Error_Title", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Error_QuotaExceeded {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Error_QuotaExceeded", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Error_PoolExceeded {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Error_PoolExceeded", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Error_Unavailable {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Error_Unavailable", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Error_Generic {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Error_Generic", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Error_LastAttempt {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Error_LastAttempt", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Error_Dismiss {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Error_Dismiss", resourceCulture);
            }
        }

        public static string Desktop_CloudSaves_Inactive {
            get {
                return ResourceManager.GetString("Desktop_CloudSaves_Inactive", resourceCulture);
            }
        }
    }
}
