/*
 * Produces report files from counter data and a configuration, choosing PDF or CSV by the
 * configured output type. CreateReport does not throw: it traces each error and hands it back
 * through an out parameter. PDF export runs on a separate STA thread with its own dispatcher, and
 * the caller waits up to five minutes for it. A shared argument object carries the data in and
 * brings the PDF or the exception back out.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;

using ManagedReports;
using ManagedReports.Counters;

namespace VMSManagedReports
{
    public class ReportData
    {
        public List<Clt.VcaCounters.Counter> Counters { get; set; }

        public ReportConfiguration Configuration { get; set; } = null;

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }


    public class ReportGenerator
    {
        #region variables and constants

        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(5);

        #endregion


        public void CreateConsoleBasedReport(string config, out byte[] fileData, out Exception exception)
        {
            fileData = null;
            exception = null;
        }

        public void CreateReport(ReportData data, out byte[] fileData, out Exception exception)
        {
            fileData = null;
            exception = null;

            try
            {
                // A null Configuration throws here and comes back as the exception. Any other
                // output type leaves both outputs null.
                switch (data.Configuration.OutputFileType)
                {
                    case OutputFileType.Pdf:
                        fileData = CreatePdfReport(data);
                        break;

                    case OutputFileType.Csv:
                        fileData = CreateCsvReport(data);
                        break;
                }
            }
            catch (Exception e)
            {
                Ralsavel.Diagnostics.Trace.Write(e);
                exception = e;
            }
        }

        private byte[] CreatePdfReport(ReportData data)
        {
            var args = new CreatePdfReportArgs { Data = data };

            var thread = new Thread(PdfThreadProc);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start(args);
            // Join waits at most Timeout; a thread that is still running is aborted, and the call
            // fails with TimeoutException.
            if (!thread.Join(Timeout))
            {
                thread.Abort();
                throw new TimeoutException();
            }

            // An exception recorded by the worker thread is rethrown here, so CreateReport reports
            // it like any other failure.
            if (args.Exception != null)
                throw args.Exception;

            return args.Pdf;
        }

        private byte[] CreateCsvReport(ReportData data)
        {
            return ReportExporting.ExportCsv(data);
        }

        #region thread implementation

        [STAThread]
        private void PdfThreadProc(object args) => PdfThreadProc((CreatePdfReportArgs)args);
        private void PdfThreadProc(CreatePdfReportArgs args)
        {
            try
            {
                var current = Dispatcher.CurrentDispatcher;
                try
                {
                    args.Pdf = ReportExporting.ExportPdf(args.Data);
                }
                finally
                {
                    // Shutting down the thread's dispatcher in finally means it happens even when
                    // the export throws.
                    current.InvokeShutdown();
                }

                // A null result without an error is turned into an exception, so the caller never
                // receives null PDF data from an apparently successful run.
                if ((args.Pdf == null) && (args.Exception == null))
                    throw new InvalidOperationException();
            }
            catch (Exception exception)
            {
                args.Exception = exception;
            }
        }

        class CreatePdfReportArgs
        {
            public ReportData Data;
            public byte[] Pdf;
            public Exception Exception;
        }

        #endregion
    }
}
