// Stand-in for the native GPU decoder test library (DecoderPerformance.Tester). This machine's
// adapters and displays come from GpuAdapters.json beside this assembly (edit it to describe the
// machine). Start runs the test on a worker thread: for each adapter to test and each resolution it
// runs 1, 2, 4 and 8 decoders (until one is too many), each for the test duration in seconds,
// "decoding" a synthetic key frame every frame delay, measuring the CPU time taken and the decoder
// load that the adapter's decode capacity (megapixels per second) gives, and raises the
// TestEventHandler callbacks as the real library does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DirectX.Performance;
using Newtonsoft.Json;

namespace DecoderPerformance
{
	public interface TestEventHandler
	{
		void OnTestStarted(TestParameters testParameters);
		void OnTestCompleted(int result);
		void OnDisplayDetected(Display display);
		void OnAdapterTestStarted(Adapter adapter);
		void OnAdapterTestProgress(Adapter adapter, uint progress);
		void OnAdapterTestCompleted(Adapter adapter);
		void OnAdapterEngineMappingDetected(Adapter adapter, int engineType, int result);
		void OnAdapterInputTestStarted(Adapter adapter, int inputWidth, int inputHeight);
		void OnAdapterInputTestCompleted(Adapter adapter, int inputWidth, int inputHeight, Performance performance);
		void OnTraceMessage(string message, int result);
	}

	public class Tester : IDisposable
	{
		public const int ErrorNoInterface = unchecked((int)0x80004002);
		public const int ErrorNotSupported = unchecked((int)0x80070032);
		public const int ErrorAborted = unchecked((int)0x80004004);
		const int ErrorNotFound = unchecked((int)0x80070490);

		static readonly int[][] Resolutions = { new[] { 1920, 1080 }, new[] { 3840, 2160 } };
		static readonly int[] DecoderCounts = { 1, 2, 4, 8 };

		class MachineAdapter : GpuAdapterData
		{
			public uint supported, canDecode, canRender;
			public double decodeCapacity;
		}

		class Machine
		{
			public List<Display> displays = new List<Display>();
			public List<MachineAdapter> adapters = new List<MachineAdapter>();
		}

		public static string DataFileName = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Tester).Assembly.CodeBase).LocalPath), "GpuAdapters.json");

		readonly Machine _machine = JsonConvert.DeserializeObject<Machine>(File.ReadAllText(DataFileName));
		Thread _worker;
		volatile bool _stop;

		public GpuStatisticsData GetStatisticsData(int period)
		{
			return new GpuStatisticsData { adapterDataArray = _machine.adapters.ToArray<GpuAdapterData>() };
		}

		public string GetDefaultAdapterInterfaceId()
		{
			return _machine.adapters.FirstOrDefault(x => x.type == GpuAdapterData.AdapterType.Hardware && !x.IsRemote())?.interfaceId;
		}

		public void Start(TestEventHandler handler, TestParameters parameters)
		{
			Stop();
			_stop = false;
			_worker = new Thread(() => Run(handler, parameters)) { IsBackground = true, Name = "DecoderPerformance" };
			_worker.Start();
		}

		public void Stop()
		{
			_stop = true;
			if (_worker != null && _worker != Thread.CurrentThread)
				_worker.Join();
			_worker = null;
		}

		public void Dispose()
		{
			Stop();
		}

		void Run(TestEventHandler handler, TestParameters parameters)
		{
			handler.OnTestStarted(parameters);
			foreach (var display in _machine.displays)
				handler.OnDisplayDetected(display);
			var result = 0;
			foreach (var id in parameters.decodeAdapterInterfaceIdArray)
			{
				var data = _machine.adapters.FirstOrDefault(x => x.interfaceId == id);
				if (data == null)
				{
					handler.OnTraceMessage("Adapter not found: " + id, result = ErrorNotFound);
					continue;
				}
				if (!TestAdapter(handler, parameters, data))
				{
					handler.OnTestCompleted(ErrorAborted);
					return;
				}
			}
			handler.OnTestCompleted(result);
		}

		/// <summary>Returns false when the test was stopped; the adapter's test then completes as aborted.</summary>
		bool TestAdapter(TestEventHandler handler, TestParameters parameters, MachineAdapter data)
		{
			var stopwatch = Stopwatch.StartNew();
			var adapter = new Adapter
			{
				interfaceId = data.interfaceId, luidLow = data.luidLow, luidHigh = (uint)data.luidHigh, vendorId = data.vendorId,
				deviceId = data.deviceId, index = (uint)data.enumIndex, name = data.description, driverName = data.driverName,
				driverDate = data.driverDate, driverVersion = data.driverVersion, supported = data.supported,
				canRender = data.canRender, canDecode = data.canDecode, decode = data.canDecode,
				render = data.interfaceId == parameters.renderAdapterInterfaceId ? 1u : 0u,
				copyDecodedTexture = data.interfaceId == parameters.renderAdapterInterfaceId ? 0u : 1u
			};
			handler.OnAdapterTestStarted(adapter);
			adapter.engine3d = data.canRender != 0 ? "3D" : null;
			handler.OnAdapterEngineMappingDetected(adapter, (int)GpuAdapterData.EngineType.Type3D, data.canRender != 0 ? 0 : ErrorNotFound);
			adapter.engineDecoder = data.canDecode != 0 ? "VideoDecode" : null;
			handler.OnAdapterEngineMappingDetected(adapter, (int)GpuAdapterData.EngineType.Decoding, data.canDecode != 0 ? 0 : ErrorNotFound);

			if (data.supported == 0 || data.canDecode == 0)
				adapter.result = (uint)(data.supported == 0 ? ErrorNotSupported : ErrorNoInterface);
			else
			{
				var steps = Resolutions.Length * DecoderCounts.Length;
				var stepTime = TimeSpan.FromSeconds(Math.Max(1u, parameters.duration));
				var step = 0;
				foreach (var size in Resolutions)
				{
					handler.OnAdapterInputTestStarted(adapter, size[0], size[1]);
					var performance = new Performance { inputWidth = size[0], inputHeight = size[1] };
					foreach (var count in DecoderCounts)
					{
						var r = Decode(data, parameters, size[0], size[1], count, stepTime);
						if (_stop)
						{
							adapter.result = unchecked((uint)ErrorAborted);
							handler.OnAdapterTestCompleted(adapter);
							return false;
						}
						performance.resultArray.Add(r);
						adapter.testTime = (uint)stopwatch.ElapsedMilliseconds;
						handler.OnAdapterTestProgress(adapter, (uint)(++step * 100 / steps));
						// More decoders would only load it further.
						if (r.result != 0)
						{
							step += DecoderCounts.Length - 1 - Array.IndexOf(DecoderCounts, count);
							break;
						}
					}
					handler.OnAdapterInputTestCompleted(adapter, size[0], size[1], performance);
				}
			}
			adapter.testTime = (uint)stopwatch.ElapsedMilliseconds;
			handler.OnAdapterTestCompleted(adapter);
			return true;
		}

		/// <summary>
		/// Runs the decoders for the given time, each taking one key frame every frame delay. The
		/// decoder load is the pixel rate over the adapter's capacity; the CPU load is measured.
		/// </summary>
		Result Decode(MachineAdapter data, TestParameters parameters, int width, int height, int decoders, TimeSpan time)
		{
			var frameDelay = Math.Max(1u, parameters.frameDelay);
			var keyFrame = new byte[width * height / 16];
			new Random(width ^ decoders).NextBytes(keyFrame);
			var process = Process.GetCurrentProcess();
			var cpuStart = process.TotalProcessorTime;
			var stopwatch = Stopwatch.StartNew();
			var r = new Result { decoderCount = decoders };
			long checksum = 0;
			while (stopwatch.Elapsed < time && !_stop)
			{
				var next = stopwatch.ElapsedMilliseconds + frameDelay;
				for (var d = 0; d < decoders; d++)
				{
					for (var i = 0; i < keyFrame.Length; i += 64)
						checksum += keyFrame[i];
					r.keyFrameCount++;
					r.keyFrameDataSize += keyFrame.Length;
				}
				var wait = next - stopwatch.ElapsedMilliseconds;
				if (wait > 0)
					Thread.Sleep((int)wait);
			}
			process.Refresh();
			var cpu = (process.TotalProcessorTime - cpuStart).TotalMilliseconds / Math.Max(1, stopwatch.Elapsed.TotalMilliseconds) / Environment.ProcessorCount * 100;
			var megapixels = (double)width * height * decoders * (1000.0 / frameDelay) / 1e6;
			r.systemUsageDecoder = r.processUsageDecoder = megapixels / data.decodeCapacity * 100;
			r.systemUsage3d = r.processUsage3d = r.systemUsageDecoder / 4;
			r.systemUsageCpu = r.processUsageCpu = cpu;
			// A decoder asked for more than it can take drops frames: a warning.
			r.result = r.systemUsageDecoder > 100 ? 1 : 0;
			return r;
		}
	}
}
