/*
 * Builds the text for the wizard's final page from a fresh snapshot of the session's progress.
 * Each public Set method first calls Recalculate, so the counts come from the progress at the
 * moment of the call. It then fills Header, Caption and Description from resource strings. The
 * completed, interrupted and paused outcomes list completed tracks, selected streams and files,
 * and bytes processed, while the cancelled outcome shows a fixed message. Header, Caption and
 * Description stay null until one of these methods has run.
 */
using System;
using System.Linq;

using Garvanex.Controls.UiGlobals;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Utililities;

namespace Garvanex.ArchiveBackupWizard
{
    public class CompletedViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Snapshot owned by this page and refilled on every Set call; it is separate from the
        /// progress page's own Data instance.
        /// </summary>
        private readonly Data _data;
        /// <summary>
        /// Gives access to Session, whose Progress is read when the snapshot is refilled.
        /// </summary>
        private readonly ArchiveBackupViewModel _wizard;

        public CompletedViewModel(ArchiveBackupViewModel wizard)
        {
            Validation = ValidationType.All;

            _wizard = wizard;
            _data = new Data();
        }

        /// <summary>
        /// Assigned only by the Set methods below; the binding attribute is passed false here.
        /// </summary>
        [NotifyPropertyChanged(false)]
        public string Description { get; set; }

        [NotifyPropertyChanged(false)]
        public string Caption { get; set; }

        [NotifyPropertyChanged(false)]
        public string Header { get; set; }

        /// <summary>
        /// Runs Reset, then Update with the session's current progress, then Recalcualte, in that
        /// order, so that Objects and ProcessedSize read afterwards reflect this call's progress.
        /// </summary>
        private void Recalculate()
        {
            _data.Reset();
            _data.Update(_wizard.Session.Progress);
            _data.Recalcualte();
        }

        public void SetCompeted()
        {
            Recalculate();

            Header = Properties.Resources.CompletedViewModel_BackupCompleted;
            Caption = Properties.Resources.CompletedViewModel_Backup_created_successfully;
            // Joins four lines with Environment.NewLine. Tracks are counted whether or not they
            // are selected, but streams and files count only selected ones. For example, 3
            // selected files of which 2 are completed pass 2 and 3 to the files format string.
            // Bytes go through the binary-bytes formatter.
            Description = String.Join(Environment.NewLine,
                String.Format(Properties.Resources.CompletedViewModel_TracksCompleted_Format,
                    _data.Objects.OfType<Track>().Count(x => x.IsCompleted),
                    _data.Objects.OfType<Track>().Count()),
                String.Format(Properties.Resources.CompletedViewModel_StreamsCompleted_Format,
                    _data.Objects.OfType<Stream>().Count(x => x.IsSelected && x.IsCompleted),
                    _data.Objects.OfType<Stream>().Count(x => x.IsSelected)),
                String.Format(Properties.Resources.CompletedViewModel_FilesCompleted_Format,
                    _data.Objects.OfType<File>().Count(x => x.IsSelected && x.IsCompleted),
                    _data.Objects.OfType<File>().Count(x => x.IsSelected)),
                String.Format(Properties.Resources.CompletedViewModel_ByetsCopied_Format,
                    _data.ProcessedSize.FormatWith(FormaterCollection.BinaryBytesFormatter)));
        }

        public void SetCancelled()
        {
            Recalculate();

            // Header and Caption use the same cancelled string, and the description carries no
            // counts.
            Header = Properties.Resources.CompletedViewModel_Backup_cancelled;
            Caption = Properties.Resources.CompletedViewModel_Backup_cancelled;
            Description = Properties.Resources.CompletedViewModel_No_data_copied;
        }

        public void SetSaved()
        {
            Recalculate();

            // Uses the interrupted heading with the same four-line summary as SetCompeted.
            Header = Properties.Resources.CompletedViewModel_Backup_interrupted;
            Caption = Properties.Resources.CompletedViewModel_Backup_interrupted;
            Description = String.Join(Environment.NewLine,
                String.Format(Properties.Resources.CompletedViewModel_TracksCompleted_Format,
                    _data.Objects.OfType<Track>().Count(x => x.IsCompleted),
                    _data.Objects.OfType<Track>().Count()),
                String.Format(Properties.Resources.CompletedViewModel_StreamsCompleted_Format,
                    _data.Objects.OfType<Stream>().Count(x => x.IsSelected && x.IsCompleted),
                    _data.Objects.OfType<Stream>().Count(x => x.IsSelected)),
                String.Format(Properties.Resources.CompletedViewModel_FilesCompleted_Format,
                    _data.Objects.OfType<File>().Count(x => x.IsSelected && x.IsCompleted),
                    _data.Objects.OfType<File>().Count(x => x.IsSelected)),
                String.Format(Properties.Resources.CompletedViewModel_ByetsCopied_Format,
                    _data.ProcessedSize.FormatWith(FormaterCollection.BinaryBytesFormatter)));
        }

        public void SetSavedWithProgress()
        {
            Recalculate();

            Header = Properties.Resources.CompletedViewMode_Backup_paused;
            Caption = Properties.Resources.CompletedViewMode_Backup_paused;
            // Same summary as SetSaved under the paused heading, plus a fifth line stating that
            // the backup task is saved.
            Description = String.Join(Environment.NewLine,
                String.Format(Properties.Resources.CompletedViewModel_TracksCompleted_Format,
                    _data.Objects.OfType<Track>().Count(x => x.IsCompleted),
                    _data.Objects.OfType<Track>().Count()),
                String.Format(Properties.Resources.CompletedViewModel_StreamsCompleted_Format,
                    _data.Objects.OfType<Stream>().Count(x => x.IsSelected && x.IsCompleted),
                    _data.Objects.OfType<Stream>().Count(x => x.IsSelected)),
                String.Format(Properties.Resources.CompletedViewModel_FilesCompleted_Format,
                    _data.Objects.OfType<File>().Count(x => x.IsSelected && x.IsCompleted),
                    _data.Objects.OfType<File>().Count(x => x.IsSelected)),
                String.Format(Properties.Resources.CompletedViewModel_ByetsCopied_Format,
                    _data.ProcessedSize.FormatWith(FormaterCollection.BinaryBytesFormatter)),
                Properties.Resources.CompletedViewModel_Backup_task_is_saved);
        }
    }
}
