namespace VMSManagedReports.Properties {
    /// <summary>
    ///   Класс ресурса со строгими типами для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VMSManagedReports.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгими типами.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя счётчика.
        /// </summary>
        public static string STR_CounterName {
            get {
                return ResourceManager.GetString("STR_CounterName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Значение счётчика, %{0}.
        /// </summary>
        public static string STR_CounterValue {
            get {
                return ResourceManager.GetString("STR_CounterValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на OK.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_CancelButtonCaption {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_CancelButtonCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для печати этого документа не указаны страницы..
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_MessageDocumentHasNoPages {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_MessageDocumentHasNoPages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разобрать копии по экземплярам.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogCollate {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogCollate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Комментарий:.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogComment {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Очередь принтера:.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogDocumentsInQueue {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogDocumentsInQueue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя файла:.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogFilePath {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogFilePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Место:.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogLocation {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Количество копий:.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogNumberOfCopies {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogNumberOfCopies", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ориентация:.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogOrientation {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogOrientation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Диапазон страниц.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPageRange {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPageRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Всё.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPageRangeAll {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPageRangeAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущая страница.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPageRangeCurrent {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPageRangeCurrent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущий диапазон страниц:.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPageRangePages {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPageRangePages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пример: 1,5,9-20,23.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPageRangePagesExample {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPageRangePagesExample", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Размер страниц.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPageSizing {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPageSizing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Фактический размер.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPageSizingActualSize {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPageSizingActualSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Другой размер, %:.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPageSizingCustomScale {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPageSizingCustomScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подогнать по размеру.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPageSizingFit {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPageSizingFit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Исходный лоток:.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPaperSource {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPaperSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на _Печать.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPrintButtonCaption {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPrintButtonCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя:.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPrinterName {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPrinterName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Свойства.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPrinterPreferences {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPrinterPreferences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разрешение печати:.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPrintingDpi {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPrintingDpi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Авто.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPrintOrientationAuto {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPrintOrientationAuto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Альбомная.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPrintOrientationLandscape {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPrintOrientationLandscape", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Книжная.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPrintOrientationPortrait {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPrintOrientationPortrait", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать в файл.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogPrintToFile {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogPrintToFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Статус:.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogStatus {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintDialogTitle {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файлы PostScript (*.prn)│*.prn.
        /// </summary>
        public static string STR_DevExpressPdfViewerLocalizer_PrintFileFilter {
            get {
                return ResourceManager.GetString("STR_DevExpressPdfViewerLocalizer_PrintFileFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По счётчикам.
        /// </summary>
        public static string STR_GroupingMode_ByCounters {
            get {
                return ResourceManager.GetString("STR_GroupingMode_ByCounters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По времени.
        /// </summary>
        public static string STR_GroupingMode_ByTime {
            get {
                return ResourceManager.GetString("STR_GroupingMode_ByTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на день.
        /// </summary>
        public static string STR_MeasureUnit_Day {
            get {
                return ResourceManager.GetString("STR_MeasureUnit_Day", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на час.
        /// </summary>
        public static string STR_MeasureUnit_Hour {
            get {
                return ResourceManager.GetString("STR_MeasureUnit_Hour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на минута.
        /// </summary>
        public static string STR_MeasureUnit_Minute {
            get {
                return ResourceManager.GetString("STR_MeasureUnit_Minute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на месяц.
        /// </summary>
        public static string STR_MeasureUnit_Month {
            get {
                return ResourceManager.GetString("STR_MeasureUnit_Month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на неделя.
        /// </summary>
        public static string STR_MeasureUnit_Week {
            get {
                return ResourceManager.GetString("STR_MeasureUnit_Week", resourceCulture);
            }
        }
        
        public static string STR_PdfReport_DocumentTitle {
            get {
                return ResourceManager.GetString("STR_PdfReport_DocumentTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время &quot;Аналитики VMS&quot;:.
        /// </summary>
        public static string STR_PdfReport_ReportTime {
            get {
                return ResourceManager.GetString("STR_PdfReport_ReportTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Источник снимка:.
        /// </summary>
        public static string STR_PdfReport_SnapshotSource {
            get {
                return ResourceManager.GetString("STR_PdfReport_SnapshotSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время снимка (время ПК VMS-клиента):.
        /// </summary>
        public static string STR_PdfReport_SnapshotTime {
            get {
                return ResourceManager.GetString("STR_PdfReport_SnapshotTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Примечания:.
        /// </summary>
        public static string STR_PdfReport_UserNotes {
            get {
                return ResourceManager.GetString("STR_PdfReport_UserNotes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} - {1}.
        /// </summary>
        public static string STR_ReportViewModel_DaysFilterFormat {
            get {
                return ResourceManager.GetString("STR_ReportViewModel_DaysFilterFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        public static string STR_ReportViewModel_Error {
            get {
                return ResourceManager.GetString("STR_ReportViewModel_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет данных.
        /// </summary>
        public static string STR_ReportViewModel_NoData {
            get {
                return ResourceManager.GetString("STR_ReportViewModel_NoData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сумма.
        /// </summary>
        public static string STR_ReportViewModel_Sum {
            get {
                return ResourceManager.GetString("STR_ReportViewModel_Sum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Временной фильтр не задан!.
        /// </summary>
        public static string STR_ReportViewModel_TimeFilter {
            get {
                return ResourceManager.GetString("STR_ReportViewModel_TimeFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Число выводимых счётчиков: {0} из {1}.
        /// </summary>
        public static string STR_ReportViewModel_UsedCountersFormat {
            get {
                return ResourceManager.GetString("STR_ReportViewModel_UsedCountersFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время.
        /// </summary>
        public static string STR_Time {
            get {
                return ResourceManager.GetString("STR_Time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Значение.
        /// </summary>
        public static string STR_Value {
            get {
                return ResourceManager.GetString("STR_Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Абсолютные значения.
        /// </summary>
        public static string STR_ValueMeaning_Absolute {
            get {
                return ResourceManager.GetString("STR_ValueMeaning_Absolute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Среднее значение.
        /// </summary>
        public static string STR_ValueMeaning_Average {
            get {
                return ResourceManager.GetString("STR_ValueMeaning_Average", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Максимальное значение.
        /// </summary>
        public static string STR_ValueMeaning_Maximum {
            get {
                return ResourceManager.GetString("STR_ValueMeaning_Maximum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Минимальное значение.
        /// </summary>
        public static string STR_ValueMeaning_Minimum {
            get {
                return ResourceManager.GetString("STR_ValueMeaning_Minimum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Относительные значения.
        /// </summary>
        public static string STR_ValueMeaning_Relative {
            get {
                return ResourceManager.GetString("STR_ValueMeaning_Relative", resourceCulture);
            }
        }
    }
}
