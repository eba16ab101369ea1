namespace Garvanex.ArchiveBackupWizard.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Garvanex.ArchiveBackupWizard.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Another task is already running.
        /// </summary>
        internal static string ArchiveBackupSession_RunAndWaitTaskAsync_Another_task_is_already_running_ {
            get {
                return ResourceManager.GetString("ArchiveBackupSession_RunAndWaitTaskAsync_Another_task_is_already_running_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to [ProductName] Archive Backup.
        /// </summary>
        internal static string ArchiveBackupViewModel_Caption {
            get {
                return ResourceManager.GetString("ArchiveBackupViewModel_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The operation failed.
        /// </summary>
        internal static string ArchiveBackupViewModel_Fail_Unknown {
            get {
                return ResourceManager.GetString("ArchiveBackupViewModel_Fail_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The end of the range must come after its start.
        /// </summary>
        internal static string ChannelSelectionViewModel_Range_Error {
            get {
                return ResourceManager.GetString("ChannelSelectionViewModel_Range_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Channels and time range.
        /// </summary>
        internal static string ChannelSelectionView_Caption {
            get {
                return ResourceManager.GetString("ChannelSelectionView_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From.
        /// </summary>
        internal static string ChannelSelectionView_From {
            get {
                return ResourceManager.GetString("ChannelSelectionView_From", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to to.
        /// </summary>
        internal static string ChannelSelectionView_To {
            get {
                return ResourceManager.GetString("ChannelSelectionView_To", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup paused.
        /// </summary>
        internal static string CompletedViewMode_Backup_paused {
            get {
                return ResourceManager.GetString("CompletedViewMode_Backup_paused", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup completed.
        /// </summary>
        internal static string CompletedViewModel_BackupCompleted {
            get {
                return ResourceManager.GetString("CompletedViewModel_BackupCompleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup cancelled.
        /// </summary>
        internal static string CompletedViewModel_Backup_cancelled {
            get {
                return ResourceManager.GetString("CompletedViewModel_Backup_cancelled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The backup was created successfully.
        /// </summary>
        internal static string CompletedViewModel_Backup_created_successfully {
            get {
                return ResourceManager.GetString("CompletedViewModel_Backup_created_successfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup interrupted.
        /// </summary>
        internal static string CompletedViewModel_Backup_interrupted {
            get {
                return ResourceManager.GetString("CompletedViewModel_Backup_interrupted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The backup task is saved: the wizard offers to resume it when it opens again.
        /// </summary>
        internal static string CompletedViewModel_Backup_task_is_saved {
            get {
                return ResourceManager.GetString("CompletedViewModel_Backup_task_is_saved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copied: {0}.
        /// </summary>
        internal static string CompletedViewModel_ByetsCopied_Format {
            get {
                return ResourceManager.GetString("CompletedViewModel_ByetsCopied_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Files completed: {0} of {1}.
        /// </summary>
        internal static string CompletedViewModel_FilesCompleted_Format {
            get {
                return ResourceManager.GetString("CompletedViewModel_FilesCompleted_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No data was copied.
        /// </summary>
        internal static string CompletedViewModel_No_data_copied {
            get {
                return ResourceManager.GetString("CompletedViewModel_No_data_copied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Streams completed: {0} of {1}.
        /// </summary>
        internal static string CompletedViewModel_StreamsCompleted_Format {
            get {
                return ResourceManager.GetString("CompletedViewModel_StreamsCompleted_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tracks completed: {0} of {1}.
        /// </summary>
        internal static string CompletedViewModel_TracksCompleted_Format {
            get {
                return ResourceManager.GetString("CompletedViewModel_TracksCompleted_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Summary.
        /// </summary>
        internal static string CompletedView_Caption {
            get {
                return ResourceManager.GetString("CompletedView_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copying the portable player files.
        /// </summary>
        internal static string DownloadProgressViewModel_ProgressText_Copying_portable_player_files {
            get {
                return ResourceManager.GetString("DownloadProgressViewModel_ProgressText_Copying_portable_player_files", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creating files: {0} of {1} ({2:P0}).
        /// </summary>
        internal static string DownloadProgressViewModel_ProgressText_Creating_files_Format {
            get {
                return ResourceManager.GetString("DownloadProgressViewModel_ProgressText_Creating_files_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloading: {0} of {1} ({2:P0}).
        /// </summary>
        internal static string DownloadProgressViewModel_ProgressText_Downloading_files_Format {
            get {
                return ResourceManager.GetString("DownloadProgressViewModel_ProgressText_Downloading_files_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stopped.
        /// </summary>
        internal static string DownloadProgressViewModel_ProgressText_Stopped {
            get {
                return ResourceManager.GetString("DownloadProgressViewModel_ProgressText_Stopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stopping.
        /// </summary>
        internal static string DownloadProgressViewModel_ProgressText_Stopping {
            get {
                return ResourceManager.GetString("DownloadProgressViewModel_ProgressText_Stopping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Working.
        /// </summary>
        internal static string DownloadProgressViewModel_ProgressText_Working {
            get {
                return ResourceManager.GetString("DownloadProgressViewModel_ProgressText_Working", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Download.
        /// </summary>
        internal static string DownloadProgressView_Caption {
            get {
                return ResourceManager.GetString("DownloadProgressView_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The download is stopped.
        /// </summary>
        internal static string FinishOptionView_Caption {
            get {
                return ResourceManager.GetString("FinishOptionView_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clean up: delete the files downloaded so far.
        /// </summary>
        internal static string FinishOptionView_Cleanup {
            get {
                return ResourceManager.GetString("FinishOptionView_Cleanup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Continue the download.
        /// </summary>
        internal static string FinishOptionView_Continue {
            get {
                return ResourceManager.GetString("FinishOptionView_Continue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save files: keep the files downloaded so far, without resuming later.
        /// </summary>
        internal static string FinishOptionView_SaveFiles {
            get {
                return ResourceManager.GetString("FinishOptionView_SaveFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save session: keep the files and resume the backup later.
        /// </summary>
        internal static string FinishOptionView_SaveSession {
            get {
                return ResourceManager.GetString("FinishOptionView_SaveSession", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The path is not valid.
        /// </summary>
        internal static string GenericValidation_Field_NotValidPath_ErrorFormat {
            get {
                return ResourceManager.GetString("GenericValidation_Field_NotValidPath_ErrorFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        internal static string ItemTableView_Name_Column {
            get {
                return ResourceManager.GetString("ItemTableView_Name_Column", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Progress.
        /// </summary>
        internal static string ItemTableView_Progress_Column {
            get {
                return ResourceManager.GetString("ItemTableView_Progress_Column", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server.
        /// </summary>
        internal static string ItemTableView_Server_Column {
            get {
                return ResourceManager.GetString("ItemTableView_Server_Column", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Size.
        /// </summary>
        internal static string ItemTableView_Size_Column {
            get {
                return ResourceManager.GetString("ItemTableView_Size_Column", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Status.
        /// </summary>
        internal static string ItemTableView_Status_Column {
            get {
                return ResourceManager.GetString("ItemTableView_Status_Column", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reconnecting.
        /// </summary>
        internal static string ReconnectingViewModel_Caption {
            get {
                return ResourceManager.GetString("ReconnectingViewModel_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retrieving the streams of the tracks: {0} of {1} done.
        /// </summary>
        internal static string StatisticProgressViewModel_ProgressText_Retrieving_streams_Format {
            get {
                return ResourceManager.GetString("StatisticProgressViewModel_ProgressText_Retrieving_streams_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Streams of {0} of {1} tracks retrieved.
        /// </summary>
        internal static string StatisticProgressViewModel_ProgressText_Stopped_Format {
            get {
                return ResourceManager.GetString("StatisticProgressViewModel_ProgressText_Stopped_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start.
        /// </summary>
        internal static string StatisticProgressViewModel_Start {
            get {
                return ResourceManager.GetString("StatisticProgressViewModel_Start", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop.
        /// </summary>
        internal static string StatisticProgressViewModel_Stop {
            get {
                return ResourceManager.GetString("StatisticProgressViewModel_Stop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Archive statistics.
        /// </summary>
        internal static string StatisticProgressView_Caption {
            get {
                return ResourceManager.GetString("StatisticProgressView_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The folder {0} is not empty.
        /// </summary>
        internal static string TrackSelectionPageView_Directory_is_not_empty_format {
            get {
                return ResourceManager.GetString("TrackSelectionPageView_Directory_is_not_empty_format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatic.
        /// </summary>
        internal static string TrackSelectionView_Automatic {
            get {
                return ResourceManager.GetString("TrackSelectionView_Automatic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tracks and location.
        /// </summary>
        internal static string TrackSelectionView_Caption {
            get {
                return ResourceManager.GetString("TrackSelectionView_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Destination.
        /// </summary>
        internal static string TrackSelectionView_Destination {
            get {
                return ResourceManager.GetString("TrackSelectionView_Destination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Protect with a password.
        /// </summary>
        internal static string TrackSelectionView_Encrypt {
            get {
                return ResourceManager.GetString("TrackSelectionView_Encrypt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Folder name.
        /// </summary>
        internal static string TrackSelectionView_Folder_name {
            get {
                return ResourceManager.GetString("TrackSelectionView_Folder_name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Backup location.
        /// </summary>
        internal static string TrackSelectionView_Location {
            get {
                return ResourceManager.GetString("TrackSelectionView_Location", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include the portable player ({0}).
        /// </summary>
        internal static string TrackSelectionView_Player_Format {
            get {
                return ResourceManager.GetString("TrackSelectionView_Player_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Selected: {0}.
        /// </summary>
        internal static string TrackSelectionView_Selected_Format {
            get {
                return ResourceManager.GetString("TrackSelectionView_Selected_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Step {0} of {1}: {2}.
        /// </summary>
        internal static string WizardPageView_GetIndexedCaption_Format {
            get {
                return ResourceManager.GetString("WizardPageView_GetIndexedCaption_Format", resourceCulture);
            }
        }
    }
}
