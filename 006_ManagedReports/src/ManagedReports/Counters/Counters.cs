/*
 * Defines the option sets for counter reports: chart type, how series are grouped, what each
 * plotted value means, and output file format. The Display attributes link members to resource
 * string keys, so code reading DataAnnotations metadata can show localized names in place of
 * identifiers.
 */
using System.ComponentModel.DataAnnotations;

namespace ManagedReports.Counters
{
	public enum ReportType { Lines, Bars, Pie };
	/// <summary>
	/// None has no Display attribute, unlike ByTime and ByCounters, so it has no resource-backed
	/// name.
	/// </summary>
	public enum GroupingMode { None, [Display(ResourceType = typeof(VMSManagedReports.Properties.Resources), Name = "STR_GroupingMode_ByTime")]ByTime, [Display(ResourceType = typeof(VMSManagedReports.Properties.Resources), Name = "STR_GroupingMode_ByCounters")]ByCounters };
	public enum ValueMeaning { [Display(ResourceType = typeof(VMSManagedReports.Properties.Resources), Name = "STR_ValueMeaning_Absolute")]Absolute, [Display(ResourceType = typeof(VMSManagedReports.Properties.Resources), Name = "STR_ValueMeaning_Relative")]Relative, [Display(ResourceType = typeof(VMSManagedReports.Properties.Resources), Name = "STR_ValueMeaning_Average")]Average, [Display(ResourceType = typeof(VMSManagedReports.Properties.Resources), Name = "STR_ValueMeaning_Minimum")]Minimum, [Display(ResourceType = typeof(VMSManagedReports.Properties.Resources), Name = "STR_ValueMeaning_Maximum")]Maximum };
	public enum OutputFileType { Pdf, Csv };
}
