using System;
using System.Collections.Generic;
using System.Diagnostics;

using MyNetLibrary;

namespace Z590Lib.Hardware.CPU
{
  /// <summary>
  /// Lists threads per processor, grouped by core. Only Intel Comet Lake and Rocket Lake produce a
  /// CPU. Other processors add no hardware.
  /// </summary>
  internal class CPUGroup : IGroup
  {
    #region CODE

    /// <summary>
    /// Decided from ExtFamily and ExtModel. For family 6 the value in Data[1,0] must also match,
    /// and &gt;&gt; 4 drops its low four bits. Anything else returns None.
    /// </summary>
    public static MicroArchitecture GetSupportMicroarchitecture(CPUID cpuid)
    {
      uint xFamily = cpuid.ExtFamily;

      switch (xFamily)
      {
#pragma warning disable CSS102 // Switch may be missing member names.
#pragma warning disable CSS103 // Switch missing enum member names.
        case 0x17:
          if (cpuid.ExtModel >= 0x70 && cpuid.ExtModel <= 0x7F)
            return MicroArchitecture.Matisse;
          if (cpuid.ExtModel == 0x60)
            return MicroArchitecture.Renoir;
          break;
        case 0x6:
          switch (cpuid.ExtModel)
          {
            case 0x55:
              if (cpuid.Data[1, 0] == 0x50657)
                return MicroArchitecture.Skylake_W;
              else if (cpuid.Data[1, 0] == 0x50654)
                return MicroArchitecture.Skylake_SP;
              break;
            case 0xA5:
              if (cpuid.Data[1, 0] >> 4 == 0xA065)
                return MicroArchitecture.CometLake;
              break;
            case 0xA7:
              if (cpuid.Data[1, 0] >> 4 == 0xA067)
                return MicroArchitecture.RocketLake;
              break;
          }

          break;
        case 0x19:
          if (cpuid.ExtModel >= 0x20 && cpuid.ExtModel <= 0x2F)
            return MicroArchitecture.Vermeer;
          else if (cpuid.ExtModel >= 0x50 && cpuid.ExtModel <= 0x5F)
            return MicroArchitecture.Cezanne;
          break;
#pragma warning restore CSS102 // Switch may be missing member names.
#pragma warning restore CSS103 // Switch missing enum member names.
      }

      return MicroArchitecture.None;
    }
    internal static CPUID[][] GetProcessorThreads()
    {
      var cpuids = new List<CPUID>();

      for (int g = 0; g < ThreadAffinity.ProcessorGroupCount; g++)
      {
        // Tries all 64 slots of each processor group. Invalid affinities are skipped, and
        // ArgumentOutOfRangeException is swallowed so one bad index does not stop enumeration.
        for (int i = 0; i < 64; i++)
        {
          try
          {
            if (ThreadAffinity.IsValid(GroupAffinity.Single((ushort)g, i)))
            {
              var cpuid = CPUID.Get(g, i);
              if (cpuid != null)
                cpuids.Add(cpuid);
            }
          }
          catch (ArgumentOutOfRangeException)
          { }
        }
      }

      // SortedDictionary orders processors by ProcessorId, so the index passed to the CPU follows
      // that order.
      var threadsByProcessor = new SortedDictionary<uint, List<CPUID>>();
      foreach (var cpuid in cpuids)
      {
        List<CPUID> threads;
        threadsByProcessor.TryGetValue(cpuid.ProcessorId, out threads);
        if (threads == null)
        {
          threads = new List<CPUID>();
          threadsByProcessor.Add(cpuid.ProcessorId, threads);
        }
        threads.Add(cpuid);
      }

      var threadsArray = new CPUID[threadsByProcessor.Count][];
      int k = 0;
      foreach (var threads in threadsByProcessor.Values)
      {
        threadsArray[k] = threads.ToArray();
        k++;
      }

      return threadsArray;
    }
    internal static CPUID[][] GroupThreadsByCore(IEnumerable<CPUID> threads)
    {
      // Cores are ordered by CoreId. Threads keep their enumeration order within a core.
      var threadsByCore = new SortedDictionary<uint, List<CPUID>>();
      foreach (var t in threads)
      {
        List<CPUID> threadsInCore;
        threadsByCore.TryGetValue(t.CoreId, out threadsInCore);
        if (threadsInCore == null)
        {
          threadsInCore = new List<CPUID>();
          threadsByCore.Add(t.CoreId, threadsInCore);
        }
        threadsInCore.Add(t);
      }

      var threadsGroupedByCoreArray = new CPUID[threadsByCore.Count][];
      int id = 0;

      foreach (var threadsInCore in threadsByCore.Values)
      {
        threadsGroupedByCoreArray[id] = threadsInCore.ToArray();
        id++;
      }

      return threadsGroupedByCoreArray;
    }

    private readonly CPUID[][][] threads;
    private readonly List<IHardware> hardwares = new List<IHardware>();

    public CPUGroup()
    {
      CPUID[][] processorThreads = GetProcessorThreads();

      this.threads = new CPUID[processorThreads.Length][][];
      int id = 0;
      foreach (var threads in processorThreads)
      {
        if (threads.Length > 0)
        {
          var threadsByCore = GroupThreadsByCore(threads);
          this.threads[id] = threadsByCore;

          // Vendor and architecture are taken from the first thread of each processor.
          if (threads[0].Vendor == Vendor.Intel)
          {
            var arch = CPUGroup.GetSupportMicroarchitecture(threads[0]);

            switch (arch)
            {
              case MicroArchitecture.CometLake:
                this.hardwares.Add(new CometLakeCPU(id, threadsByCore));
                break;
              case MicroArchitecture.RocketLake:
                this.hardwares.Add(new RocketLakeCPU(id, threadsByCore));
                break;
            }
          }

          id++;
        }
      }
    }

    public IHardware[] Hardware
    {
      // Returns a copy, so callers cannot change the internal list.
      get { return hardwares.ToArray(); }
    }

    public void Close()
    {
      foreach (var hw in hardwares)
        hw.Close();
    }

    #endregion
  }
}
