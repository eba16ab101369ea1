using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DirectX.Performance;
using Newtonsoft.Json;
using DecoderPerformance;
using Garvanex.Wizards.Utilities;
using Garvanex.Wizards.Utilities.Collections;
using Garvanex.Wizards.Utilities.Serialization;
using Garvanex.Wizards.Client;

namespace Garvanex.Wizards.Wizards.HardwareWizard
{
    /// <summary>
    /// This class acts as driver for tests by wrapping TestHandler functinality.
    /// It provides functionality for loading test config as well as managing
    /// the configuration before and after running the test.
    /// </summary>
    public class ConfigurationManager
    {
        /// <summary>
        /// Serialized snapshot of the configuration as last loaded. It is null after Initialize or
        /// a failed Load. Serialization never yields null, so GetIsChanged then always returns
        /// true.
        /// </summary>
        private string _json;

        private Configuration _configuration = new Configuration();

        /// <summary>
        /// Stores the Gpu Adapter Data details
        /// </summary>
        public readonly GpuAdapterData[] AdapterData = GetGpuAdapters();

        /// <summary>
        /// Gets or sets the rendering interfaceId
        /// </summary>
        public string RenderingInterfaceId { get; set; }


        /// <summary>
        /// Gets the configured render and decode adapters
        /// </summary>
        public Configuration Configuration { get { return _configuration; } }

        /// <summary>
        /// Gets the the configured adapter
        /// </summary>
        /// <param name="interfaceId"></param>
        /// <returns></returns>
        public Adapter GetAdapter(string interfaceId)
        {
            return ConfigurationHelpers.GetAdapter(_configuration, interfaceId);
        }

        /// <summary>
        /// Gets the configured adapter from the adapter gpu data
        /// </summary>
        /// <param name="gpuAdapterData"></param>
        /// <returns></returns>
        public Adapter GetAdapter(GpuAdapterData gpuAdapterData)
        {
            return ConfigurationHelpers.GetAdapter(_configuration, gpuAdapterData.interfaceId);
        }

        /// <summary>
        /// Gets the value of the Decode config item for the adapter 
        /// with the specified interface id or a false value if the 
        /// adapter is not configured or the configuration is null
        /// </summary>
        /// <param name="interfaceId"></param>
        /// <returns></returns>
        public bool GetDecode(string interfaceId)
        {
            Adapter adapter = ConfigurationHelpers.GetAdapter(_configuration, interfaceId);

            // A decode value of 1 means hardware decode; any other value reads as software.
            return adapter == null ? false : adapter.decode == 1u;
        }

        /// <summary>
        /// Gets the interface Id of the first non remote hardware adaptor
        /// </summary>
        /// <returns></returns>
        public string GetDefaultAdapterInterfaceId()
        {
            using (Tester t = new DecoderPerformance.Tester())
            {
                return t.GetDefaultAdapterInterfaceId();
            }
        }

        /// <summary>
        /// Gets the GPU driver name of the adaptor with the specified interface id
        /// </summary>
        /// <param name="interfaceId"></param>
        /// <returns></returns>
        public string GetGpuName(string interfaceId)
        {
            GpuAdapterData gpuAdapterData = AdapterData.FirstOrDefault(x => x.interfaceId == interfaceId);
            // Returns null for any interface id outside AdapterData, including remote and
            // non-hardware adapters.
            return gpuAdapterData != null ? gpuAdapterData.driverName : null;
        }

        /// <summary>
        /// Gets a string array of the hardware (non-remote) adaptor ids
        /// </summary>
        /// <returns></returns>
        public string[] GetHardwareInterfaceIds()
        {
            return AdapterData.Where(x => x.type == GpuAdapterData.AdapterType.Hardware).Select(adapter => adapter.interfaceId).ToArray();
        }

        /// <summary>
        /// Detect if config was changed (Load, Initialize)
        /// </summary>
        /// <returns></returns>
        public bool GetIsChanged()
        {
            string json = JsonConvert.SerializeObject(_configuration);
            return _json != json;
        }

        /// <summary>
        /// Get test parameters
        /// </summary>
        /// <param name="decodeAdapterInterfaceIds"></param>
        /// <param name="renderAdapterInterfaceId"></param>
        /// <returns></returns>
        public static TestParameters GetParameters(IEnumerable<string> decodeAdapterInterfaceIds, string renderAdapterInterfaceId)
        {
            // These test settings are fixed; only the adapter selection comes from the caller.
            TestParameters parameters = new TestParameters
                {
                    frameDelay = 40,
                    duration = 1,
                    coolDown = 4,
                    keyFrameOnly = 1,
                    trace = 1,
                    decodeAdapterInterfaceIdArray = decodeAdapterInterfaceIds.ToList(),
                    renderAdapterInterfaceId = renderAdapterInterfaceId,
                };

            return parameters;
        }

        /// <summary>
        /// Initializes the ConfigurationManager with a default configuration 
        /// </summary>
        public void Initialize()
        {
            // With _json cleared, GetIsChanged reports true until a Load succeeds.
            _json = null;
            _configuration = new Configuration();
        }

        /// <summary>
        /// Loads the configuration from file
        /// </summary>
        /// <param name="filename"></param>
        public bool Load(string filename)
        {
            try
            {
                string json = System.IO.File.ReadAllText(filename);
                // Invalid JSON makes Deserialize return null. The next line then throws, and the
                // catch below resets to an empty configuration and returns false. A file with no
                // adapterArray fails the same way.
                _configuration = Deserialize(json);
                // RenderingInterfaceId must be read from the file before NormalizeConfig runs.
                // NormalizeConfig rewrites every render flag from this property, so while it is
                // still null every adapter's render flag would be cleared.
                RenderingInterfaceId = GetRenderingDeviceInterfaceId();
                NormalizeConfig();

                // The snapshot is taken after normalization, so changes made only by
                // NormalizeConfig do not make GetIsChanged report true.
                _json = JsonConvert.SerializeObject(_configuration);

                return true;
            }
            catch
            {
                _json = null;
                _configuration = new Configuration();
                return false;
            }
        }

        /// <summary>
        /// Merges test data from the specified configuration into this configuration
        /// </summary>
        /// <param name="configuration"></param>
        public void Merge(Configuration configuration)
        {
            
            // Add/Update Adapters
            foreach (Adapter adapter in configuration.adapterArray)
            {
                // Adapters are added or updated by interface id, while displays, test parameters,
                // time and version are replaced wholesale, even with null. A null adapterArray in
                // the merged configuration throws here.
                ConfigurationHelpers.AddOrUpdateAdapter(_configuration, adapter);
            }

            // Replace Displays
            _configuration.displayArray = configuration.displayArray;

            // Update TestParameters
            _configuration.testParameters = configuration.testParameters;

            // Replace time
            _configuration.time = configuration.time;

            // Replace version
            _configuration.version = configuration.version;

            // Merged adapters arrive with their own render flags. Normalizing again restores the
            // single render flag from RenderingInterfaceId and recreates any display list that was
            // replaced with null.
            NormalizeConfig();
        }

        /// <summary>
        /// Saves the configuration to a file
        /// </summary>
        /// <param name="filename"></param>
        public void Save(string filename)
        {
            // Saved files are always normalized, so the written file never has null adapter or
            // display arrays.
            NormalizeConfig();
            string json = JsonConvert.SerializeObject(_configuration);
            System.IO.File.WriteAllText(filename, json);
        }

        /// <summary>
        /// Sets the decode state of the adapter with the specified interface id 
        /// - true is hardware, false is software 
        /// Whilst doing so, following rules are observed: 
        /// - set to hardware (returns true), unless the adapter does not support hardware decode (returns false)
        /// - set to software (returns true)
        /// - if the adapter does not exists, nothing happens (returns false).
        /// </summary>
        /// <param name="interfaceId"></param>
        /// <param name="value"></param>
        public bool SetDecode(string interfaceId, bool value)
        {
            Adapter adapter = ConfigurationHelpers.GetAdapter(_configuration, interfaceId);
            if (adapter == null)
            {
                return false;
            }

            if (value)
            {
                // Hardware decode is granted only to an adapter whose status is Passed. Any other
                // status forces software decode, so a refused request also clears a hardware
                // setting the adapter already had.
                if (ConfigurationHelpers.GetStatus(adapter) == GpuStatus.Passed)
                {
                    adapter.decode = 1u;
                    return true;
                }
                else
                {
                    adapter.decode = 0u;
                    return false;
                }
            }
            
            adapter.decode = 0u;
            return true;
        }

        /// <summary>
        /// Normalizes the configuration: makes sure the display and adapter 
        /// arrays exist, marks the rendering adapter (adding it when it is 
        /// missing) and orders the configured adapters as the system lists them.
        /// </summary>
        public void NormalizeConfig()
        {
            if (_configuration.displayArray == null)
            {
                _configuration.displayArray = new List<Display>();
            }

            if (_configuration.adapterArray == null)
            {
                _configuration.adapterArray = new List<Adapter>();
            }

            foreach (Adapter adapter in _configuration.adapterArray)
            {
                // After this loop at most the adapter matching RenderingInterfaceId is flagged for
                // rendering. A null RenderingInterfaceId clears the flag on every adapter.
                adapter.render = (adapter.interfaceId == RenderingInterfaceId) ? 1u : 0u;
            }


            if (_configuration.adapterArray.FirstOrDefault(x => x.render == 1u) == null)
            {
                // A rendering adapter is only added when it is not the system default. When
                // rendering stays on the default adapter and that adapter is not configured, no
                // adapter carries the render flag. Each evaluation also creates a Tester.
                if (RenderingInterfaceId != null && RenderingInterfaceId != GetDefaultAdapterInterfaceId())
                {
                    GpuAdapterData gpuAdapterData = AdapterData.FirstOrDefault(x => x.interfaceId == RenderingInterfaceId);
                    // Only adapters present in AdapterData, which holds hardware, non-remote
                    // adapters, can be added here.
                    Adapter adapter = gpuAdapterData == null ? null : gpuAdapterData.ToAdapter();
                    if (adapter != null)
                    {
                        adapter.render = 1u;
                        adapter.supported = 1u;
                        ConfigurationHelpers.AddOrUpdateAdapter(_configuration, adapter);
                    }
                }
            }
            // Reorder so they are identical to system sequence

            // First, get the Adapters in the state array, based on the gpu adapter data
            List<Adapter> adapterArray = AdapterData.Select(gpuAdapterData => ConfigurationHelpers.GetAdapter(_configuration, gpuAdapterData.interfaceId)).Where(adapter => adapter != null).ToList();

            // Then, make sure the order in the state array is the same as the order in the adapterArray
            for (int index = 0; index < adapterArray.Count; index++)
            {
                ConfigurationHelpers.Reorder(_configuration, adapterArray[index].interfaceId, index);
            }
        }

        /// <summary>
        /// Performs a test using the specified test parameters
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="configurationBuilder"></param>
        /// <param name="cancellationToken"></param>
        internal static void Test(TestParameters parameters, TestHandler configurationBuilder, CancellationToken cancellationToken)
        {
            // Every exception is swallowed here, so the caller cannot tell a failed test from a
            // completed or cancelled one.
            try
            {
                using (ManualResetEvent waitHandle = new ManualResetEvent(false))
                {
                    using (Tester tester = new Tester())
                    {
                        // The cancellation callback and the TestCompleted handler set the same
                        // event, so WaitOne returns on whichever comes first and Stop runs in both
                        // cases. This registration is disposed before the wait handle, so a late
                        // cancellation cannot set an event that has already been disposed.
                        using (cancellationToken.Register(() => waitHandle.Set()))
                        {
                            EventHandler<TestHandler.TestCompletedEventArgs> testCompletedHandler = (s, e) => waitHandle.Set();
                            // The handler is subscribed before Start, so a test that finishes at
                            // once still sets the event. A ManualResetEvent stays set until reset,
                            // so WaitOne cannot miss the signal.
                            configurationBuilder.TestCompleted += testCompletedHandler;
                            try
                            {
                                tester.Start(configurationBuilder, parameters);

                                // Wait for test complete or cancel signal
                                waitHandle.WaitOne();

                                tester.Stop();
                            }
                            finally
                            {
                                // The handler is removed so that a later run reusing the same
                                // TestHandler does not set this disposed event.
                                configurationBuilder.TestCompleted -= testCompletedHandler;
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // OK
            }
            catch (Exception)
            {
                // OK
            }
        }

        /// <summary>
        /// Deserialize configuration
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private Configuration Deserialize(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<Configuration>(json);
            }
            catch
            {
                return null;
            }
        }

        private static GpuAdapterData[] GetGpuAdapters()
        {
            using (Tester t = new DecoderPerformance.Tester())
            {
                GpuStatisticsData gpuStatisticsData = t.GetStatisticsData(1000);
                // This runs from the AdapterData field initializer, so constructing a
                // ConfigurationManager queries the hardware. Only hardware adapters that are not
                // remote are kept.
                return gpuStatisticsData.adapterDataArray.Where(x => x.type == GpuAdapterData.AdapterType.Hardware && !x.IsRemote()).ToArray();
            }
        }

        /// <summary>
        /// Gets the interface ID of the graphics adapter used for rendering
        /// </summary>
        /// <returns></returns>
        private string GetRenderingDeviceInterfaceId()
        {
            // Both canRender and render must be 1. An adapter flagged for rendering that cannot
            // render is ignored, and the result is null.
            Adapter adapter = _configuration.adapterArray.FirstOrDefault(x => x.canRender == 1 && x.render == 1);
            return adapter == null ? null : adapter.interfaceId;
        }
    }
}
