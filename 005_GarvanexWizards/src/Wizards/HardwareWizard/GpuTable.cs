using System.ComponentModel;

namespace Garvanex.Wizards.Wizards.HardwareWizard
{
    /// <summary>The rows of the GPU table.</summary>
    public class GpuTable
    {
        public BindingList<GpuTableItem> Items { get; } = new BindingList<GpuTableItem>();
    }

    /// <summary>
    /// One GPU: what the configuration says of it and what the user asked for. Decoding is granted
    /// to a GPU that can decode; a GPU is tested when asked for, and must be when it decodes without
    /// having passed. Unsupported GPUs are not tested. Update tells the table the row changed.
    /// </summary>
    public class GpuTableItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>The configuration has no entry for the GPU yet.</summary>
        public bool IsNew { get; set; }

        public bool CanDecode { get; set; }

        public bool CanRender { get; set; }

        public bool IsRenderingDevice { get; set; }

        public bool IsDecodingRequested { get; set; }

        public bool IsTestRequested { get; set; }

        /// <summary>The status the configuration holds.</summary>
        public GpuStatus Status { get; set; }

        /// <summary>The status of the current test run.</summary>
        public GpuStatus TestStatus { get; set; }

        public int TestProgress { get; set; }

        public string StatusText { get; set; }

        public bool IsDecoding
        {
            get { return CanDecode && IsDecodingRequested; }
        }

        public bool CanTest
        {
            get { return Status != GpuStatus.Unsupported; }
        }

        public bool IsForceTesting
        {
            get { return CanTest && IsDecoding && Status != GpuStatus.Passed; }
        }

        public bool IsTesting
        {
            get { return CanTest && (IsTestRequested || IsForceTesting); }
        }

        public void Update()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
