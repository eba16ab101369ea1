/*
 * Builds the channel selection page's data from the session: a Data with its folders and the
 * session's tracks, an ItemTable of folder and channel rows, and the range start and end converted
 * from server time to UI time. Channels are taken in title order; each first gets rows for any of
 * its parent folders not yet added, then one row under each of its parents. Checking a row through
 * Update spreads the state to all rows below it and makes every channel's tracks follow their
 * channel. Save writes the range back in server time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvanex.ArchiveBackupWizard.Properties;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Shell.Helpers;

namespace Garvanex.ArchiveBackupWizard
{
    /// <summary>
    /// Channel selection page: the channels with an archive, grouped under their folders, and the
    /// time range (the last 24 hours by default). Checking a channel selects its tracks; checking a
    /// folder checks everything below it.
    /// </summary>
    public class ChannelSelectionViewModel : ValidatableViewModel, IUpdate
    {
        private readonly ArchiveBackupViewModel _wizard;

        public ChannelSelectionViewModel(ArchiveBackupViewModel wizard)
        {
            Validation = ValidationType.LiveDataError;
            _wizard = wizard;
            Data = new Data();
            Data.CreateFolders(wizard.Session);
            Data.Fill(wizard.Session.GetArchiveBackupTracks());
            Table = new ItemTable();

            RegisterSubModel(StartDateTime = new DateTimeProperty(), () => StartDateTime);
            RegisterSubModel(EndDateTime = new DateTimeProperty(), () => EndDateTime);
            StartDateTime.Value = ConversionHelpers.FromServerToUiTime(wizard.Session.StartTime);
            EndDateTime.Value = ConversionHelpers.FromServerToUiTime(wizard.Session.EndTime);
            // The rule is strict and is reported on the end: a start of 10:00 with an end of 10:00
            // is invalid, so CanGoForward stays false.
            AddValidationRule(() => EndDateTime, () => this, x => x.StartDateTime.ValueT < x.EndDateTime.ValueT, x => Resources.ChannelSelectionViewModel_Range_Error);

            Updating += (sender, e) => _wizard.UpdateState();

            var folderItems = Utils.CreateFolderItems(Data.Folders, this);
            var usedFolderItems = new HashSet<BaseTableItem>();
            foreach (var channel in Data.Channels.OrderBy(x => x.Title))
            {
                var parents = Utils.GetParentFolderItems(wizard.Session.GetChannelId(channel.Guid), folderItems, wizard.Session);
                foreach (var folderItem in parents.Where(x => x != null))
                {
                    foreach (var item in Utils.GetNewFolders(folderItem, folderItems, usedFolderItems).Reverse())
                    {
                        // A folder shared by several channels is added only once, since
                        // HashSet.Add returns false after the first time.
                        if (usedFolderItems.Add(item))
                            Table.Items.Add(item);
                    }
                }
                // A null parent is kept here, so a channel under no folder still gets a row, and a
                // channel with several parents gets one row per parent.
                foreach (var parent in parents)
                    Table.Items.Add(new ChannelItem(this, channel, parent));
            }
        }

        public Data Data { get; private set; }

        public ItemTable Table { get; private set; }

        public DateTimeProperty StartDateTime { get; private set; }

        public DateTimeProperty EndDateTime { get; private set; }

        /// <summary>A checked channel selects its tracks; a checked folder checks the folders and channels below it.</summary>
        public void Update(DataObject o)
        {
            var rows = Table.Items.Where(x => x.DataObject == o).ToList();
            // A channel can have several rows, so every row whose chain of parents reaches any of
            // them takes the checked state.
            foreach (var item in Table.Items.Where(x => rows.Any(r => IsBelow(x, r))))
                item.DataObject.IsSelected = o.IsSelected;
            // Every channel, not only the one checked, has its tracks set to match its own state.
            foreach (var channel in Data.Channels)
            {
                foreach (var track in channel.Tracks)
                    track.IsSelected = channel.IsSelected;
            }
            Table.Refresh();
            Update();
        }

        public bool CanCheck(DataObject o)
        {
            return true;
        }

        public bool CanGoForward()
        {
            return IsValid && Data.Channels.Any(x => x.IsSelected);
        }

        /// <summary>Gives the range to the session, in server time.</summary>
        public void Save()
        {
            _wizard.Session.StartTime = ConversionHelpers.FromUiToServerTime(StartDateTime.ValueT);
            _wizard.Session.EndTime = ConversionHelpers.FromUiToServerTime(EndDateTime.ValueT);
        }

        private bool IsBelow(BaseTableItem item, BaseTableItem ancestor)
        {
            // The walk starts at the item's parent, so an item is never below itself; parents are
            // compared by reference.
            for (var parentId = item.ParentId; parentId != null; parentId = ((BaseTableItem)parentId).ParentId)
            {
                if (parentId == ancestor)
                    return true;
            }
            return false;
        }
    }
}
