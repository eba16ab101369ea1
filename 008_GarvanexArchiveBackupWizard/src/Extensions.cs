/*
 * Helpers for the archive-backup service types. One maps TrackProgressStatus to the wizard's
 * TrackStatus. The others format SessionProgress and ClientPogress snapshots as text and write
 * them to the Ralsavel trace, prefixed by the calling member's name. The trace methods build their
 * text with the matching GetDebugString, so both outputs share one layout.
 */
using System;
using ArchiveBackup;
using Garvanex.Shell.Helpers;
using Garvanex.Infrastructure.Extensions;
using Garvanex.Infrastructure.Utililities;
using Ralsavel.Diagnostics;

namespace Garvanex.ArchiveBackupWizard
{
    public static class Extensions
    {
        /// <summary>
        /// Only NONE, IN_PROGRESS and COMPLETED are mapped. Any other value throws
        /// ArgumentOutOfRangeException naming "status".
        /// </summary>
        public static TrackStatus ConvertToTrackStatus(this TrackProgressStatus status)
        {
            switch (status)
            {
                case TrackProgressStatus.NONE:
                    return TrackStatus.None;
                case TrackProgressStatus.IN_PROGRESS:
                    return TrackStatus.InProgress;
                case TrackProgressStatus.COMPLETED:
                    return TrackStatus.Completed;
                default:
                    throw new ArgumentOutOfRangeException("status", status, null);
            }
        }

        public static void Debug(this CentralServer.ArchiveBackupTracks tracks)
        {
            foreach (var server in tracks.Servers)
            {
            }
            foreach (var track in tracks.ArchiveTracks)
            {
            }
        }

        [TracingIgnoreStackFrame]
        public static void Trace(this SessionProgress progress, [System.Runtime.CompilerServices.CallerMemberName]string caller = null)
        {
            // When caller is omitted, the compiler fills it with the calling member's name, so a
            // call from a method named Refresh writes "Refresh SessionProgress = Status = ...".
            Ralsavel.Diagnostics.Trace.Write(string.Format("{0} SessionProgress = {1}", caller, progress.GetDebugString()));            
        }

        [TracingIgnoreStackFrame]
        public static void Trace(this ClientPogress progress, [System.Runtime.CompilerServices.CallerMemberName]string caller = null)
        {
            Ralsavel.Diagnostics.Trace.Write(string.Format("{0} ClientProgress = {1}", caller, progress.GetDebugString()));
        }

        [TracingIgnoreStackFrame]
        public static string GetDebugString(this SessionProgress progress)
        {
            // Streams and Tracks show as their counts, not their contents. The sizes are printed
            // raw, not as a percentage.
            return string.Format("Status = {0}, hresult = {1}, Streams = {2}, Tracks = {3}, TotalSize = {4}, ProcessedSize = {5}",
                                 progress.Status,
                                 progress.hResult,
                                 progress.Streams.Get(x => x.Count),
                                 progress.Tracks.Get(x => x.Count),
                                 progress.TotalSize,
                                 progress.ProcessedSize);
        }

        [TracingIgnoreStackFrame]
        public static string GetDebugString(this ClientPogress progress)
        {
            // Same fields as the session string, with TaskKind added at the front.
            return string.Format("TaskKind = {0}, Status = {1}, hresult = {2}, Streams = {3}, Tracks = {4}, TotalSize = {5}, ProcessedSize = {6}",
                                 progress.TaskKind,
                                 progress.Status,
                                 progress.hResult,
                                 progress.Streams.Get(x => x.Count),
                                 progress.Tracks.Get(x => x.Count),
                                 progress.TotalSize,
                                 progress.ProcessedSize);
        }
    }
}
