/*
 * Extension methods that read and edit the adapter records of a hardware test configuration.
 * Adapter flags are stored as unsigned integers, and each Get/Set pair maps one flag to a bool:
 * any nonzero value reads as true, and writes store 1 or 0. GetStatus folds an adapter's support
 * flag, result code and recorded performance results into a single GpuStatus. The Configuration
 * helpers find adapters in adapterArray by interfaceId and remove, replace or move them. ToAdapter
 * builds a new adapter record from enumerated GPU data.
 */
using System;
using System.Linq;
using Garvanex.Infrastructure.Utililities;
using Garvanex.Infrastructure.Utililities.Exceptions;
using DirectX.Performance;

namespace Garvanex.Wizards.Wizards.HardwareWizard
{
    public static class ConfigurationHelpers
    {
        /// <summary>
        /// Any nonzero value counts as true, so a stored 2 still reads as enabled. The other flag
        /// getters below follow the same rule.
        /// </summary>
        public static bool GetRender(this Adapter adapter)
        {
            return adapter.render != 0;
        }

        public static void SetRender(this Adapter adapter, bool value)
        {
            adapter.render = value ? (uint)1 : 0;
        }


        public static bool GetDecode(this Adapter adapter)
        {
            return adapter.decode != 0;
        }

        public static void SetDecode(this Adapter adapter, bool value)
        {
            adapter.decode = value ? (uint)1 : 0;
        }


        public static bool GetCanRender(this Adapter adapter)
        {
            return adapter.canRender != 0;
        }

        public static void SetCanRender(this Adapter adapter, bool value)
        {
            adapter.canRender = value ? (uint)1 : 0;
        }


        public static bool GetCanDecode(this Adapter adapter)
        {
            return adapter.canDecode != 0;
        }

        public static void SetCanDecode(this Adapter adapter, bool value)
        {
            adapter.canDecode = value ? (uint)1 : 0;
        }


        /// <summary>
        /// The checks run in a fixed order, so an unsupported adapter reports Unsupported even when
        /// its result code is negative. A negative result means Failed before any performance data
        /// is examined.
        /// </summary>
        public static GpuStatus GetStatus(this Adapter adapter)
        {
            if (adapter == null)
                throw new ArgumentNullException("adapter");
            if (adapter.supported == 0)
                return GpuStatus.Unsupported;
            if ((int)adapter.result < 0)
                return GpuStatus.Failed;
            // The result is non-negative by this point. With no performance entries, a zero result
            // gives Unknown and a positive one gives Failed.
            if (adapter.performanceArray == null || adapter.performanceArray.Count == 0)
                return (int)adapter.result <= 0 ? GpuStatus.Unknown : GpuStatus.Failed;
            // One non-null result with a non-negative code in any performance entry is enough for
            // Passed. Example: two entries whose results are all negative give Failed.
            foreach (var p in adapter.performanceArray)
                if (p.resultArray != null)
                    foreach (var r in p.resultArray)
                        if (r != null && 0 <= (int)r.result)
                            return GpuStatus.Passed;
            return GpuStatus.Failed;
        }

        public static void RemoveAdapter(this Configuration configuration, string interfaceId)
        {
            configuration.adapterArray.RemoveAll(x => x.interfaceId == interfaceId);
        }

        public static void RemoveNonDecodingAdapters(this Configuration configuration)
        {
            var ids = configuration.adapterArray.Select(x => x.interfaceId);
            var requiredIds = configuration.testParameters.decodeAdapterInterfaceIdArray;
            // Except yields each surplus id only once, so a single RemoveAll clears all adapters
            // sharing that id. ToArray fixes the id list before the loop starts removing from
            // adapterArray, which the lazy ids query reads.
            var idsToRemove = ids.Except(requiredIds).ToArray();
            foreach (var id in idsToRemove)
            {
                // Each lambda captures this iteration's own copy of the id.
                var interfaceId = id;
                configuration.adapterArray.RemoveAll(x => x.interfaceId == interfaceId);
            }
        }

        public static Adapter GetAdapter(this Configuration configuration, string interfaceId)
        {
            return configuration.adapterArray.FirstOrDefault(x => x.interfaceId == interfaceId);
        }

        public static void AddOrUpdateAdapter(this Configuration configuration, Adapter adapter)
        {
            // A match is replaced in place so the adapter keeps its position in the order. An
            // adapter with an unseen interfaceId is appended at the end.
            var i = configuration.adapterArray.IndexOfFirst(x => x.interfaceId == adapter.interfaceId);
            if (i < 0)
                configuration.adapterArray.Add(adapter);
            else
                configuration.adapterArray[i] = adapter;
        }

        /// <summary>
        /// Returns false for an index outside the list or an unknown id. Example: with [A, B, C],
        /// Reorder("C", 0) removes C at 2 and inserts it at 0, giving [C, A, B].
        /// </summary>
        public static bool Reorder(this Configuration configuration, string interfaceId, int index)
        {
            if (configuration.adapterArray.Count <= index)
                return false;
            if (index < 0)
                return false;
            // The adapter is already at the requested index, so nothing needs to move.
            if (configuration.adapterArray[index].interfaceId == interfaceId)
                return true;
            var i = configuration.adapterArray.IndexOfFirst(x => x.interfaceId == interfaceId);
            if (i < 0)
                return false;
            if (i == index)
                return true;
            var adapter = configuration.adapterArray[i];
            configuration.adapterArray.RemoveAt(i);
            configuration.adapterArray.Insert(index, adapter);
            return true;
        }

        /// <summary>
        /// result starts at 0, which GetStatus reads as Unknown until performance entries exist.
        /// luidHigh and enumIndex are cast to uint.
        /// </summary>
        public static Adapter ToAdapter(this GpuAdapterData data)
        {
            var adapter = new Adapter
            {
                interfaceId = data.interfaceId,
                luidLow = data.luidLow,
                luidHigh = (uint)data.luidHigh,
                vendorId = data.vendorId,
                name = data.description,
                driverName = data.driverName,
                driverDate = data.driverDate,
                driverVersion = data.driverVersion,
                deviceId = data.deviceId,
                index = (uint)data.enumIndex,
                result = 0
            };
            return adapter;
        }
	}
}
