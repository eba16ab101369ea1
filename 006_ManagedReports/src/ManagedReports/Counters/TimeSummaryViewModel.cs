/*
 * Builds a two-column time/value table from counter series, sorted by the time read from each
 * series tag, and hands it with the unit to the inherited summary properties.
 */
using ManagedReports.Charts;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VMSManagedReports.Properties;

namespace ManagedReports.Counters
{
    public class TimeSummaryViewModel : SummaryViewModel
    {
        public TimeSummaryViewModel(MeasureUnit measureUnit, List<CounterSeries> seriesCollection)
        {
            var table = new DataTable();
            table.Columns.Add("Time", typeof(System.DateTime)).Caption = Resources.STR_Time;
            table.Columns.Add("Value", typeof(int)).Caption = Resources.STR_Value;

            // Rows go in ascending time order, and each row's time comes from the same tag lookup
            // used as the sort key.
            foreach (var item in seriesCollection.OrderBy(x => ReportViewModel.GetTimeFromSeriesTag(x.Tag)))
                table.Rows.Add(ReportViewModel.GetTimeFromSeriesTag(item.Tag), item.Value);

            MeasureUnit = measureUnit;
            DataSource = table;
        }
    }
}
