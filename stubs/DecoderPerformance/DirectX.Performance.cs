// Stand-in for the data types of the native GPU decoder test library (DirectX.Performance): the
// test configuration, adapters, displays and per-resolution performance results, as the hardware
// wizard stores them in HardwareDecoderConfig.json. Field names are those the wizard reads and writes.
using System.Collections.Generic;
using System.Linq;

namespace DirectX.Performance
{
	public class TestParameters
	{
		public uint frameDelay;
		public uint duration;
		public uint coolDown;
		public uint keyFrameOnly;
		public uint trace;
		public List<string> decodeAdapterInterfaceIdArray = new List<string>();
		public string renderAdapterInterfaceId;
	}

	public class Display
	{
		public string name;
		public uint primary;
		public string adapterInterfaceId;
	}

	/// <summary>One measurement: the decoders run together and the usage they caused.</summary>
	public class Result
	{
		public int decoderCount;
		public int result;
		public double systemUsageDecoder;
		public double processUsageDecoder;
		public double systemUsage3d;
		public double processUsage3d;
		public double systemUsageCpu;
		public double processUsageCpu;
		public long keyFrameCount;
		public long keyFrameDataSize;

		public long GetAvgKeyFrameDataSize()
		{
			return keyFrameCount == 0 ? 0 : keyFrameDataSize / keyFrameCount;
		}
	}

	/// <summary>The results of one input (codec and resolution), one per decoder count.</summary>
	public class Performance
	{
		/// <summary>A usage above this percentage is not acceptable.</summary>
		public const double AcceptableUsage = 90;

		public int inputType;
		public int inputWidth;
		public int inputHeight;
		public List<Result> resultArray = new List<Result>();

		public Result FindLastValid()
		{
			return resultArray.LastOrDefault(x => x != null && 0 <= x.result);
		}

		public Result FindLastAcceptable(bool checkDecoder, bool checkCpu)
		{
			return resultArray.LastOrDefault(x => x != null && 0 <= x.result
				&& (!checkDecoder || x.systemUsageDecoder <= AcceptableUsage)
				&& (!checkCpu || x.systemUsageCpu <= AcceptableUsage));
		}

		/// <summary>Takes the other entry's results: all of them when tracing, else the last acceptable (or valid) one.</summary>
		public void Assign(Performance other, bool trace)
		{
			inputType = other.inputType;
			inputWidth = other.inputWidth;
			inputHeight = other.inputHeight;
			var last = other.FindLastAcceptable(true, true) ?? other.FindLastValid();
			resultArray = trace ? new List<Result>(other.resultArray) : last == null ? new List<Result>() : new List<Result> { last };
		}
	}

	public class Adapter
	{
		public string interfaceId;
		public uint luidLow;
		public uint luidHigh;
		public uint vendorId;
		public uint deviceId;
		public uint index;
		public string name;
		public string driverName;
		public string driverDate;
		public string driverVersion;
		public uint supported;
		public uint legacy;
		public uint canRender;
		public uint canDecode;
		public uint render;
		public uint decode;
		public uint copyDecodedTexture;
		public uint testTime;
		public uint result;
		public string engine3d;
		public string engineDecoder;
		public List<Performance> performanceArray = new List<Performance>();

		public Performance FindPerformance(int inputType, int inputWidth, int inputHeight)
		{
			return performanceArray.FirstOrDefault(x => x.inputType == inputType && x.inputWidth == inputWidth && x.inputHeight == inputHeight);
		}
	}

	public class Configuration
	{
		public string version;
		public string time;
		public TestParameters testParameters;
		public List<Display> displayArray = new List<Display>();
		public List<Adapter> adapterArray = new List<Adapter>();

		public void Clear()
		{
			version = null;
			time = null;
			testParameters = null;
			displayArray = new List<Display>();
			adapterArray = new List<Adapter>();
		}

		public Adapter FindAdapter(uint luidLow, uint luidHigh)
		{
			return adapterArray.FirstOrDefault(x => x.luidLow == luidLow && x.luidHigh == luidHigh);
		}
	}

	/// <summary>An adapter as the system lists it.</summary>
	public class GpuAdapterData
	{
		public enum AdapterType
		{
			Hardware,
			Software
		}

		public enum EngineType
		{
			Type3D,
			Decoding
		}

		public string interfaceId;
		public uint luidLow;
		public int luidHigh;
		public uint vendorId;
		public uint deviceId;
		public int enumIndex;
		public string description;
		public string driverName;
		public string driverDate;
		public string driverVersion;
		public AdapterType type;
		public uint remote;

		public bool IsRemote()
		{
			return remote != 0;
		}
	}

	public class GpuStatisticsData
	{
		public GpuAdapterData[] adapterDataArray;
	}
}
