/*
 * Receives callbacks from the decoder performance test and records them in one shared
 * Configuration. It raises events for log lines, per-adapter progress and completion, and overall
 * completion. A run begins with OnTestStarted, which clears the configuration; displays and
 * adapters are then appended as they are detected. Later callbacks find the stored adapter by its
 * LUID pair and copy selected fields from the incoming record into it. Every access to the
 * configuration is made under a lock on that object, so Save serializes a consistent snapshot.
 */
using Garvanex.Infrastructure.Utililities;
using Garvanex.Infrastructure.Utililities.Exceptions;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using DirectX.Performance;

namespace Garvanex.Wizards.Wizards.HardwareWizard
{
	internal class TestHandler : DecoderPerformance.TestEventHandler
	{
        /// <summary>
        /// Progress is the percentage reported for the adapter, sent as 0 when that adapter's test
        /// starts.
        /// </summary>
        public class AdapterTestProgressEventArgs : EventArgs
        {
            public AdapterTestProgressEventArgs(string id, int progress)
            {
                Id = id;
                Progress = progress;
            }

            public string Id { get; private set; }

            public int Progress { get; private set; }
        }

        public class AdapterTestCompletedEventArgs : EventArgs
        {
            public AdapterTestCompletedEventArgs(Adapter adapter)
            {
                Adapter = adapter;
            }

            public Adapter Adapter { get; private set; }
        }

        /// <summary>
        /// Result is the overall test code: 0 means success, a negative value an error, and a
        /// positive value a warning.
        /// </summary>
        public class TestCompletedEventArgs : EventArgs
        {
            public TestCompletedEventArgs(int result)
            {
                Result = result;
            }

            public int Result { get; private set; }
        }

        public TestHandler(Configuration configuration)
		{
			if (configuration == null)
				throw new ArgumentNullException("configuration");
			_configuration = configuration;
		}

		/// <summary>
		/// When false, a newly added performance entry keeps only one result. The flag is also
		/// passed to Assign when an existing entry is merged.
		/// </summary>
		public bool Trace;

		protected static readonly uint _errorNoInterface = (uint)0x80004002;
		protected static readonly uint _errorNotSupported = (uint)0x80070032;
		private readonly Configuration _configuration;
		public event EventHandler<AdapterTestCompletedEventArgs> AdapterTestCompleted;
		public event EventHandler<AdapterTestProgressEventArgs> AdapterTestProgress;
		public event EventHandler<LogLineEventArgs> LineLogged;

		/// <summary>
		/// Errors are logged as exception text and reported by returning false rather than thrown.
		/// </summary>
		public bool Save(string fileName, bool backup)
		{
			try
			{
				string json;
				lock (_configuration)
					json = JsonConvert.SerializeObject(_configuration);
				// Example: "cfg.json" is written first to "cfg.json.tmp", and any previous file
				// may be kept as "cfg.json.bak".
				var tempFileName = fileName + ".tmp";
				var bakFileName = fileName + ".bak";
				using (var fileStream = new FileStream(tempFileName, FileMode.Create, FileAccess.Write))
				{
					using (var writer = new StreamWriter(fileStream))
						writer.Write(json);
				}
				// With backup, the current file becomes the .bak after any older .bak is deleted;
				// without backup, the current file is deleted. Either way the target name is free
				// before the move, because File.Move fails when the destination exists.
				if (backup && File.Exists(fileName))
				{
					if (File.Exists(bakFileName))
						File.Delete(bakFileName);
					File.Move(fileName, bakFileName);
				}
				if (!backup && File.Exists(fileName))
					File.Delete(fileName);
				File.Move(tempFileName, fileName);
				return true;
			}
			catch (Exception ex)
            {
                WriteLogLine(ex.ToString());
				return false;
			}
		}

		public void OnTestStarted(TestParameters testParameters)
		{
			WriteLogLine("Starting performance test");
			lock (_configuration)
			{
				// Clearing here means the configuration holds only the latest run. The timestamp
				// is UTC and formatted with the invariant culture, so the saved text does not
				// depend on the machine's locale.
				_configuration.Clear();
				_configuration.time = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
				_configuration.testParameters = testParameters;
			}
		}

		public void OnTestCompleted(int result)
		{
			// Zero maps to Success, a negative code (printed as 0x8XXXXXXX) to Error, and a
			// positive code to Warning. The adapter and engine callbacks use the same mapping.
			var severity = result == 0
				? EventSeverity.Success
				: result < 0
					? EventSeverity.Error
					: EventSeverity.Warning;
			WriteLogLine(string.Format("Performance test has been completed, result 0x{0:X8}", result), severity);
            OnTestCompleted(new TestCompletedEventArgs(result));
		}

        public event EventHandler<TestCompletedEventArgs> TestCompleted;

		public void OnDisplayDetected(Display display)
		{
			WriteLogLine(string.Format("Display detected: \"{0}\", {1}primary", display.name, display.primary != 0 ? "" : "NOT "));
			lock (_configuration)
				_configuration.displayArray.Add(display);
		}

		public void OnAdapterTestStarted(Adapter adapter)
		{
			WriteLogLine(string.Format("Starting performance test of \"{0}\" adapter ({1})",
				adapter.name, GetAdapterInfo(adapter)));
			// The incoming object itself is stored. Later callbacks find it again by
			// luidLow/luidHigh, not by interfaceId.
			lock (_configuration)
				_configuration.adapterArray.Add(adapter);
            OnAdapterTestProgress(new AdapterTestProgressEventArgs(adapter.interfaceId, 0));
		}

        public void OnAdapterTestProgress(Adapter adapter, uint progress)
		{
			// The return value is ignored, so progress is still logged and reported for an adapter
			// that was never added.
			UpdateAdapter(adapter);
			WriteLogLine(string.Format("{0}% completed for \"{1}\" adapter ({2})",
				progress, adapter.name, GetAdapterInfo(adapter)), EventSeverity.Info);
            OnAdapterTestProgress(new AdapterTestProgressEventArgs(adapter.interfaceId, (int)progress));
		}

		private bool UpdateAdapter(Adapter adapter)
		{
			lock (_configuration)
			{
				// Only capability flags, support state, copy mode and test time are copied here.
				// The result code and performance data are left as they are.
				var a = _configuration.FindAdapter(adapter.luidLow, adapter.luidHigh);
				if (a == null)
					return false;
				a.canRender = adapter.canRender;
				a.canDecode = adapter.canDecode;
				a.render = adapter.render;
				a.decode = adapter.decode;

				a.legacy = adapter.legacy;
				a.supported = adapter.supported;
				a.copyDecodedTexture = adapter.copyDecodedTexture;
				a.testTime = adapter.testTime;
			}

			return true;
		}

		public void OnAdapterTestCompleted(Adapter adapter)
		{
			lock (_configuration)
			{
				var a = _configuration.FindAdapter(adapter.luidLow, adapter.luidHigh);
				if (a != null)
				{
					a.canDecode = adapter.canDecode;
					a.canRender = adapter.canRender;
					// The result code is copied only on completion. If the adapter is unknown, the
					// log line and the event still use the incoming record.
					a.result = adapter.result;
				}
			}
			var res = (int)adapter.result;
			var severity = res == 0
				? EventSeverity.Success
				: res <  0
					? EventSeverity.Error
					: EventSeverity.Warning;
			WriteLogLine(string.Format("Performance test of \"{0}\" adapter completed ({1}, result 0x{2:X8})",
				adapter.name, GetAdapterInfo(adapter), res), severity);
			// The code is cast back to uint to compare it with the two stored constants. A match
			// adds an explanatory line at the same severity.
			if (_errorNoInterface == (uint)res)
				WriteLogLine("Hardware decoding is not supported by decoder library", severity);
			else if (_errorNotSupported == (uint)res)
				WriteLogLine("Hardware decoding is not supported by OS", severity);

            OnAdapterTestCompleted(new AdapterTestCompletedEventArgs(adapter));
        }

        private void OnAdapterTestCompleted(AdapterTestCompletedEventArgs e)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null call.
            var handler = AdapterTestCompleted;
            if (handler != null)
                handler(this, e);
        }

        private void OnAdapterTestProgress(AdapterTestProgressEventArgs e)
        {
            var handler = AdapterTestProgress;
            if (handler != null)
                handler(this, e);
        }

        private void OnTestCompleted(TestCompletedEventArgs e)
        {
            var handler = TestCompleted;
            if (handler != null)
                handler(this, e);
        }

		public void OnAdapterEngineMappingDetected(Adapter adapter, int engineType, int result)
		{
			var severity = result == 0
				? EventSeverity.Success
				: result < 0
					? EventSeverity.Error
					: EventSeverity.Warning;
			WriteLogLine(string.Format("Engine mapping detected on adapter \"{0}\" ({1:X}:{2:X})",
				adapter.name, adapter.luidHigh, adapter.luidLow), severity);

			// On success the engine text comes from engineDecoder for decoding, from engine3d for
			// 3D, and is empty for any other engine type.
			if (result == 0)
			{
				var engine = "";
				if (engineType == (Int32)GpuAdapterData.EngineType.Decoding)
					engine = adapter.engineDecoder;
				else if (engineType == (Int32)GpuAdapterData.EngineType.Type3D)
					engine = adapter.engine3d;
				WriteLogLine(string.Format("Mapping of \"{0}\" engine has been found: [{1}]",
					(GpuAdapterData.EngineType)engineType, engine), severity);
			}
			else
				WriteLogLine(string.Format("Mapping of \"{0}\" engine has NOT been found",
					(GpuAdapterData.EngineType)engineType), severity);

			// Warning results still store both engine fields; only negative results leave the
			// stored adapter unchanged.
			if (0 <= result)
			{
				lock (_configuration)
				{
					var a = _configuration.FindAdapter(adapter.luidLow, adapter.luidHigh);
					if (a != null)
					{
						a.engine3d = adapter.engine3d;
						a.engineDecoder = adapter.engineDecoder;
					}
				}
			}
		}

		public void OnAdapterInputTestStarted(Adapter adapter, int inputWidth, int inputHeight)
		{
			WriteLogLine(string.Format("Starting performance test for {0}x{1} resolution", inputWidth, inputHeight));
		}

		public void OnAdapterInputTestCompleted(Adapter adapter, int inputWidth, int inputHeight, Performance newPerformance)
		{
			// Only the last acceptable result is summarised; key-frame size is divided by 1024 to
			// show kilobytes.
			Result newResult = newPerformance.FindLastAcceptable(true, true);
			string resultInfo = "";
			if (newResult != null)
				resultInfo =
					string.Format(
						"\n\tDecoder(s): {0}" +
						"\n\tGPU usage: {1:N2}%({2:N2}%), {3:N2}%({4:N2}%)" +
						"\n\tCPU usage: {5:N2}%({6:N2}%)" +
						"\n\tAvg. size of key-frame: {7}KB",
						newResult.decoderCount,
						newResult.systemUsageDecoder, newResult.processUsageDecoder,
						newResult.systemUsage3d, newResult.processUsage3d,
						newResult.systemUsageCpu, newResult.processUsageCpu,
						newResult.GetAvgKeyFrameDataSize() / 1024);
			string traceInfo = "";
			WriteLogLine(string.Format("Performance test for {0}x{1} resolution completed{2}{3}",
				inputWidth, inputHeight, resultInfo, traceInfo));

			lock (_configuration)
			{
				var a = _configuration.FindAdapter(adapter.luidLow, adapter.luidHigh);
				if (a != null)
				{
					// Entries are keyed by input type and resolution, so a repeated test merges
					// into the existing entry instead of adding a second one.
					var p = a.FindPerformance(newPerformance.inputType, inputWidth, inputHeight);
					if (p != null)
						p.Assign(newPerformance, Trace);
					else
					{
						// Without tracing, a new entry is cut down to one result: the last
						// acceptable one, otherwise the last valid one, otherwise none.
						if (!Trace)
						{
							var lastAcceptable = newPerformance.FindLastAcceptable(true, true);
							if (lastAcceptable == null)
								lastAcceptable = newPerformance.FindLastValid();
							newPerformance.resultArray.Clear();
							if (lastAcceptable != null)
								newPerformance.resultArray.Add(lastAcceptable);
						}
						a.performanceArray.Add(newPerformance);
					}
				}
			}
		}

		/// <summary>
		/// Unlike the other callbacks, a zero result here logs as Info rather than Success.
		/// </summary>
		public void OnTraceMessage(string message, int result)
		{
			var severity = result == 0
				? EventSeverity.Info
				: result < 0
					? EventSeverity.Error
					: EventSeverity.Warning;
			WriteLogLine(string.Format("*** Trace: \"{0}\", result 0x{1:X8}", message, result), severity);
		}

		/// <summary>
		/// Lists the set flags in a fixed order, comma-separated. Example: supported and canRender
		/// set gives "supported, canRender"; no flags gives an empty string.
		/// </summary>
		private static string GetAdapterInfo(Adapter adapter)
		{
			var info = "";
			if (adapter.supported != 0)
				info += "supported";
			if (adapter.legacy != 0)
			{
				if (info.Length != 0)
					info += ", ";
				info += "legacy";
			}
			if (adapter.canDecode != 0)
			{
				if (info.Length != 0)
					info += ", ";
				info += "canDecode";
			}
			if (adapter.canRender != 0)
			{
				if (info.Length != 0)
					info += ", ";
				info += "canRender";
			}
			return info;
		}

		/// <summary>
		/// Nothing is written anywhere if no LineLogged handler is attached.
		/// </summary>
		private void WriteLogLine(string text, EventSeverity severity = EventSeverity.Default)
		{
			var handler = LineLogged;
			if (handler != null)
				handler(this, new LogLineEventArgs(text, severity));
		}

		/// <summary>
		/// Example: {3, 7} gives "3,7".
		/// </summary>
		private static string GetIndexArrayDump(uint[] indicies)
		{
			return string.Join(",", indicies);
		}
	}
}
