using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Garvanex.ArchiveBackupWizard.Properties;
using Garvanex.Controls;
using Garvanex.Data;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Views.Wizards;
using Trace = Ralsavel.Diagnostics.Trace;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>
    /// The archive backup wizard: channels and time range, statistics, tracks and location,
    /// download, and after a stop the finish options; the summary at the end. A restored session
    /// starts at the download. When the connection drops, the reconnecting dialog shows; cancelling
    /// it gives up and closes the wizard.
    /// </summary>
    public class ArchiveBackupViewModel : WizardViewModelBase
    {
        private readonly Dictionary<ArchiveBackupStepKind, WizardStep> _allSteps = new Dictionary<ArchiveBackupStepKind, WizardStep>();
        private readonly GarvanexConnection _connection;
        private readonly SynchronizationContext _synchronizationContext;
        private bool _isReconnecting;

        public ArchiveBackupViewModel(ArchiveBackupSession session, GarvanexConnection connection)
        {
            Session = session;
            _connection = connection;
            _synchronizationContext = SynchronizationContext.Current;
            Caption = Resources.ArchiveBackupViewModel_Caption;

            ChannelSelection = new ChannelSelectionViewModel(this);
            StatisticProgress = new StatisticProgressViewModel(this);
            TrackSelection = new TrackSelectionViewModel(this);
            DownloadProgress = new DownloadProgressViewModel(this);
            FinishOption = new FinishOptionViewModel(this);
            Completed = new CompletedViewModel(this);
            // A page's changes (progress, selection) decide what the navigation commands allow.
            foreach (var page in new ValidatableViewModel[] { ChannelSelection, StatisticProgress, DownloadProgress, FinishOption, Completed })
                page.Updating += (sender, e) => UpdateState();

            AddStep(new WizardStep
            {
                ViewKind = ArchiveBackupStepKind.ChannelSelection,
                IsIndexed = true,
                IndexGroup = 1,
                CanExecuteNextStepDelegate = ChannelSelection.CanGoForward,
                // The range goes to the session before the statistics start with it.
                LeaveDelegate = next => ChannelSelection.Save(),
                Commands = Commands.Next | Commands.Cancel
            });
            AddStep(new WizardStep
            {
                ViewKind = ArchiveBackupStepKind.StatisticProgress,
                IsIndexed = true,
                IndexGroup = 2,
                CanExecuteNextStepDelegate = StatisticProgress.CanGoForward,
                EnterDelegate = previous => StatisticProgress.Enter(),
                LeaveDelegate = next => StatisticProgress.Exit(),
                Commands = Commands.Previous | Commands.Next | Commands.Cancel
            });
            AddStep(new WizardStep
            {
                ViewKind = ArchiveBackupStepKind.TrackSelection,
                IsIndexed = true,
                IndexGroup = 3,
                CanExecuteNextStepDelegate = TrackSelection.CanGoForward,
                EnterDelegate = previous => TrackSelection.Enter(),
                LeaveDelegate = next => TrackSelection.Exit(),
                NextDelegate = () =>
                {
                    if (TrackSelection.Save())
                        GoToStep(Steps.IndexOf(_allSteps[ArchiveBackupStepKind.DownloadProgress]));
                },
                Commands = Commands.Previous | Commands.Next | Commands.Cancel
            });
            AddStep(new WizardStep
            {
                ViewKind = ArchiveBackupStepKind.DownloadProgress,
                IsIndexed = true,
                IndexGroup = 4,
                CanExecuteCancelDelegate = () => DownloadProgress.CanCancel,
                // Coming from the track selection the download starts anew; back from the finish
                // options, or for a restored session, it goes on with what is left.
                EnterDelegate = previous =>
                {
                    DownloadProgress.Enter();
                    if (previous == _allSteps[ArchiveBackupStepKind.TrackSelection])
                        DownloadProgress.Start();
                    else
                        DownloadProgress.Continue();
                },
                LeaveDelegate = next => DownloadProgress.Exit(),
                CancelDelegate = Stop,
                Commands = Commands.Cancel
            });
            AddStep(new WizardStep
            {
                ViewKind = ArchiveBackupStepKind.FinishOption,
                OkDelegate = () => FinishOption.OkCommand.Execute(null),
                Commands = Commands.Ok
            });
            AddStep(new WizardStep
            {
                ViewKind = ArchiveBackupStepKind.Completed,
                Commands = Commands.Ok
            });

            CreateNavigationCommands(Commands.Next | Commands.Previous | Commands.Cancel | Commands.Ok);
            StepError += ArchiveBackupViewModel_StepError;
            Closing += ArchiveBackupViewModel_Closing;
            Closed += ArchiveBackupViewModel_Closed;
            if (_connection != null)
                _connection.StateChanged += Connection_StateChanged;

            SetFlow(Session.Restored ? ArchiveBackupFlowKind.Resume : ArchiveBackupFlowKind.Backup);
        }

        public ArchiveBackupSession Session { get; private set; }

        public ChannelSelectionViewModel ChannelSelection { get; private set; }

        public StatisticProgressViewModel StatisticProgress { get; private set; }

        public TrackSelectionViewModel TrackSelection { get; private set; }

        public DownloadProgressViewModel DownloadProgress { get; private set; }

        public FinishOptionViewModel FinishOption { get; private set; }

        public CompletedViewModel Completed { get; private set; }

        /// <summary>Goes to the first page of the flow.</summary>
        public void SetFlow(ArchiveBackupFlowKind flow)
        {
            switch (flow)
            {
                case ArchiveBackupFlowKind.Backup:
                    GoToStep(Steps.IndexOf(_allSteps[ArchiveBackupStepKind.ChannelSelection]));
                    break;
                case ArchiveBackupFlowKind.Resume:
                    GoToStep(Steps.IndexOf(_allSteps[ArchiveBackupStepKind.DownloadProgress]));
                    break;
                case ArchiveBackupFlowKind.Completed:
                    GoToStep(Steps.IndexOf(_allSteps[ArchiveBackupStepKind.Completed]));
                    break;
            }
        }

        /// <summary>Saves the task so that the backup can resume later; false when it could not be written.</summary>
        public bool SaveSession()
        {
            return Session.SaveTask();
        }

        /// <summary>Tells the user why an operation failed; a failed download stops at the finish options.</summary>
        public void Fail(Exception exception)
        {
            Trace.Write(string.Format("Archive backup failed: {0}", exception));
            DialogUtils.ShowError(exception.Message);
            if (CurrentStep == _allSteps[ArchiveBackupStepKind.DownloadProgress])
                GoToStep(Steps.IndexOf(_allSteps[ArchiveBackupStepKind.FinishOption]));
        }

        /// <summary>Fails with the platform's message for the code; where it gives none, the wizard's own text and the code.</summary>
        public void Fail(int hResult)
        {
            var exception = Marshal.GetExceptionForHR(hResult);
            if (exception == null || string.IsNullOrEmpty(exception.Message))
                exception = new InvalidOperationException(string.Format("{0} (0x{1:X8})", Resources.ArchiveBackupViewModel_Fail_Unknown, hResult));
            Fail(exception);
        }

        /// <summary>Cleans up: deletes the files downloaded so far and the task, and shows the backup as cancelled.</summary>
        public void UserCancel()
        {
            if (System.IO.Directory.Exists(Session.ExportFolder))
                Utils.CleanupFolder(Session.ExportFolder);
            ArchiveBackupSession.RemoveTask();
            Completed.SetCancelled();
            SetFlow(ArchiveBackupFlowKind.Completed);
        }

        private void AddStep(WizardStep step)
        {
            _allSteps.Add((ArchiveBackupStepKind)step.ViewKind, step);
            _steps.Add(step);
        }

        /// <summary>Stops the download and offers the finish options.</summary>
        private void Stop()
        {
            DownloadProgress.Stop();
            GoToStep(Steps.IndexOf(_allSteps[ArchiveBackupStepKind.FinishOption]));
        }

        private void ArchiveBackupViewModel_StepError(object sender, StepErrorEventArgs e)
        {
            Fail(e.Exception);
        }

        /// <summary>Closing the window while the download runs stops it and offers the finish options instead.</summary>
        private void ArchiveBackupViewModel_Closing(object sender, ClosingEventArgs e)
        {
            if (CurrentStep != _allSteps[ArchiveBackupStepKind.DownloadProgress])
                return;
            e.Cancel = true;
            if (DownloadProgress.CanCancel)
                Stop();
        }

        private void ArchiveBackupViewModel_Closed(object sender, ClosedEventArgs e)
        {
            if (_connection != null)
                _connection.StateChanged -= Connection_StateChanged;
            if (Session.IsBusy)
                Session.Stop(false);
        }

        private void Connection_StateChanged(object sender, EventArgs e)
        {
            _synchronizationContext?.Post(x => Reconnect(), null);
        }

        private void Reconnect()
        {
            if (_connection.IsConnected || _isReconnecting)
                return;
            _isReconnecting = true;
            var result = DialogUtils.ShowDialogView(new ReconnectingView { ViewModel = new ReconnectingViewModel(_connection) }, null);
            _isReconnecting = false;
            if (result.IsSuccess)
                return;
            if (CurrentStep == _allSteps[ArchiveBackupStepKind.DownloadProgress] && DownloadProgress.CanCancel)
                DownloadProgress.Stop();
            Close(false);
        }
    }
}
