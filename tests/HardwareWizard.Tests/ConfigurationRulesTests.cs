/*
 * Checks how adapter data decides GPU status, decode permission, the rendering GPU and the merging
 * of a test run. Adapters are built by helpers that give a passed or failed status and are loaded
 * with Merge. Each rule is then read back through GetStatus, GetAdapter and the manager's
 * Configuration.
 */
using System.Collections.Generic;
using System.Linq;
using DirectX.Performance;
using Garvanex.Wizards.Wizards.HardwareWizard;
using Xunit;

namespace HardwareWizard.Tests
{
    /// <summary>The rules of ConfigurationHelpers and ConfigurationManager, on this machine's adapters as the tester stand-in lists them.</summary>
    public class ConfigurationRulesTests
    {
        /// <summary>
        /// Gpu1 acts as the default GPU in the normalising test, while a missing Gpu2 is added
        /// there.
        /// </summary>
        const string Gpu1 = "PCI\\VEN_1AB8&DEV_0001&SUBSYS_00011AB8";
        const string Gpu2 = "PCI\\VEN_1AB8&DEV_0002&SUBSYS_00021AB8";

        static Adapter Passed(string id)
        {
            // A zero result in the first performance entry is what GetStatus reads as passed.
            return new Adapter { interfaceId = id, supported = 1, canRender = 1, performanceArray = { new Performance { resultArray = { new Result { result = 0 } } } } };
        }

        static Adapter Failed(string id)
        {
            // Supported, but with a nonzero result code and no performance data.
            return new Adapter { interfaceId = id, supported = 1, canRender = 1, result = 0x80004002 };
        }

        static ConfigurationManager Manager(params Adapter[] adapters)
        {
            var manager = new ConfigurationManager();
            // Merge into an empty manager is how the adapters get loaded.
            manager.Merge(new Configuration { adapterArray = adapters.ToList() });
            return manager;
        }

        [Fact]
        public void Status_comes_from_support_result_and_performance()
        {
            // Unsupported outranks a failing result.
            Assert.Equal(GpuStatus.Unsupported, new Adapter { supported = 0, result = 0x80004002 }.GetStatus());
            Assert.Equal(GpuStatus.Failed, Failed(Gpu1).GetStatus());
            // Supported with no result code and no performance data is unknown.
            Assert.Equal(GpuStatus.Unknown, new Adapter { supported = 1 }.GetStatus());
            Assert.Equal(GpuStatus.Failed, new Adapter { supported = 1, result = 1 }.GetStatus());
            Assert.Equal(GpuStatus.Passed, Passed(Gpu1).GetStatus());
            var overloaded = Passed(Gpu1);
            overloaded.performanceArray[0].resultArray[0].result = -1;
            // A negative performance result fails the adapter even though its own result is zero.
            Assert.Equal(GpuStatus.Failed, overloaded.GetStatus());
        }

        [Fact]
        public void Hardware_decode_is_granted_only_to_passed_gpus()
        {
            var manager = Manager(Passed(Gpu1), Failed(Gpu2));
            // Decode is switched on directly on a failed adapter; GetDecode still reports false,
            // so the status decides, not the flag alone.
            manager.GetAdapter(Gpu2).decode = 1;

            Assert.True(manager.SetDecode(Gpu1, true));
            Assert.False(manager.SetDecode(Gpu2, true));
            Assert.False(manager.SetDecode("unknown", true));
            Assert.True(manager.GetDecode(Gpu1));
            Assert.False(manager.GetDecode(Gpu2));
            Assert.True(manager.SetDecode(Gpu1, false));
            Assert.False(manager.GetDecode(Gpu1));
        }

        [Fact]
        public void Normalising_leaves_one_rendering_gpu_and_adds_it_when_missing()
        {
            var both = Manager(Passed(Gpu1), Passed(Gpu2));
            // Both adapters render; normalising keeps rendering only on the RenderingInterfaceId
            // adapter.
            both.Configuration.adapterArray.ForEach(x => x.render = 1);
            both.RenderingInterfaceId = Gpu2;
            both.NormalizeConfig();
            Assert.Equal(new uint[] { 0, 1 }, both.Configuration.adapterArray.Select(x => x.render).ToArray());

            var missing = Manager(Passed(Gpu1));
            missing.RenderingInterfaceId = Gpu2;
            missing.NormalizeConfig();
            var added = missing.GetAdapter(Gpu2);
            // The added adapter gets a fixed driver name, rendering turned on and supported set.
            Assert.Equal("Stand-in GPU 2 (no video decoder)", added.driverName);
            Assert.Equal(1u, added.render);
            Assert.Equal(1u, added.supported);

            // Rendering on the default GPU adds nothing.
            var onDefault = Manager(Passed(Gpu2));
            onDefault.RenderingInterfaceId = Gpu1;
            onDefault.NormalizeConfig();
            // The default GPU is not added, and no adapter is left rendering.
            Assert.Null(onDefault.GetAdapter(Gpu1));
            Assert.All(onDefault.Configuration.adapterArray, x => Assert.Equal(0u, x.render));
        }

        [Fact]
        public void Merge_replaces_gpus_in_place_adds_new_ones_in_system_order_and_takes_the_run()
        {
            // Two failed adapters, one of which is absent from the tested run.
            var manager = Manager(Failed(Gpu2), Failed("PCI\\OTHER"));
            var tested = new Configuration
            {
                time = "now",
                displayArray = { new Display { name = "D1", primary = 1 } },
                testParameters = ConfigurationManager.GetParameters(new[] { Gpu1, Gpu2 }, Gpu1),
                adapterArray = { Passed(Gpu2), Passed(Gpu1) }
            };
            manager.Merge(tested);

            // The run listed Gpu2 first, yet the result is Gpu1, Gpu2, then the adapter the run
            // did not contain.
            Assert.Equal(new[] { Gpu1, Gpu2, "PCI\\OTHER" }, manager.Configuration.adapterArray.Select(x => x.interfaceId).ToArray());
            // Tested adapters take the run's passed status in place; the untouched adapter stays
            // failed.
            Assert.Equal(new[] { GpuStatus.Passed, GpuStatus.Passed, GpuStatus.Failed }, manager.Configuration.adapterArray.Select(x => x.GetStatus()).ToArray());
            Assert.Equal("now", manager.Configuration.time);
            Assert.Equal("D1", manager.Configuration.displayArray.Single().name);
            // The id list given to GetParameters becomes the decode list of the merged
            // configuration.
            Assert.Equal(new List<string> { Gpu1, Gpu2 }, manager.Configuration.testParameters.decodeAdapterInterfaceIdArray);
        }
    }
}
