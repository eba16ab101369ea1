/*
 * Wraps a DataObject as a row in a validatable grid and reads its selected size, processed size,
 * result code and selection state from it. Subclasses supply Title and ItemType and may override
 * the image, server and status. Each row keeps its Parent, so ParentId gives the parent's Id, and
 * by default that Id is the parent object itself, which links the rows into a tree. A selection
 * change is written to the data object first and then reported to the owner through Update, and
 * CanCheck asks the owner whether the row may be checked.
 */
using Garvanex.Infrastructure.Validation;
using Garvanex.Shell.Helpers;
using Garvanex.Views.Grids;

namespace Garvanex.ArchiveBackupWizard
{
    public abstract class BaseTableItem : ValidatableGridItem
    {
        /// <summary>
        /// Gets Update after every real change of IsSelected and answers CanCheck for this row's
        /// data object.
        /// </summary>
        protected readonly IUpdate Owner;
        protected readonly BaseTableItem Parent;

        private readonly DataObject _dataObject;

        protected BaseTableItem(IUpdate owner, DataObject dataObject, BaseTableItem parent)
            : base(null)
        {
            _dataObject = dataObject;
            Owner = owner;
            Parent = parent;
        }

        public DataObject DataObject
        {
            get
            {
                return _dataObject;
            }
        }

        public abstract string Title { get; }

        /// <summary>
        /// By default Id is the row instance itself, so ParentId matching elsewhere compares
        /// references unless a subclass overrides this.
        /// </summary>
        public virtual object Id
        {
            get
            {
                return this;
            }
        }

        public virtual object ParentId
        {
            get 
            {
                return Parent != null
                    ? Parent.Id
                    : null;
            }
        }

        public virtual ImageType ImageType
        {
            get { return ImageType.None; }
        }

        public virtual string Server
        {
            get { return null; }
        }

        /// <summary>
        /// Percent of the selected size already processed, for example 50 of 200 gives 25.0. It is
        /// null when either size is null or when the selected size is 0, so there is no division by
        /// zero.
        /// </summary>
        public double? Progress
        {
            get
            {
                if (ProcessedSize != null && SelectedSize != null && SelectedSize != 0)
                {
                    return ProcessedSize / (double)SelectedSize * 100d;                    
                }
                return null;
            }
        }

        public ulong? SelectedSize
        {
            get
            {
                return _dataObject.SelectedSize;
            }
        }

        public ulong? ProcessedSize
        {
            get
            {
                return _dataObject.ProcessedSize;
            }
        }

        public int? HResult
        {
            get
            {
                return ConversionHelpers.ConvertToNullableResult(_dataObject.HResult);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _dataObject.IsSelected;
            }
            set
            {
                // Setting the current value again returns here, so the owner is not notified for a
                // change that did nothing.
                if (_dataObject.IsSelected == value)
                {
                    return;
                }
                _dataObject.IsSelected = value;
                // The owner is called after the data object holds the new value, so Update sees
                // the changed selection.
                Owner.Update(_dataObject);
            }
        }

        public virtual System.Enum Status
        {
            get { return null; }
        }

        public bool CanCheck()
        {
            return Owner.CanCheck(_dataObject);            
        }

        public abstract ItemType ItemType { get; }
    }
}
