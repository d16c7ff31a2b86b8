/*
 * Wraps the managed hardware-monitor API and turns its device counts into one component object per
 * device. Initialize loads the native library, reads the CPU, GPU, SQX, Vision and chassis counts,
 * and builds each component with this monitor, the shared API object and one shared parameter
 * factory. The lists stay empty until Initialize has run. Dispose releases the components before
 * the API, while the finalizer releases only the API.
 */
using SDK.HWMonitorManaged;
using SDK.HWMonitorManaged.Native;
using SDK.Shared;
using System;
using System.Collections.Generic;
using static System.Diagnostics.Trace;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// Public library access point, represents the entire native library and provides access to its APIs
	/// </summary>
	public class HardwareMonitor : IHardwareMonitor
	{
		bool disposed = false;
		bool isInitialised = false;
		/// <summary>
		/// One factory instance serves every component, so every parameter is built by the same
		/// rules.
		/// </summary>
		readonly HardwareMonitorParameterFactory paramFactory = new HardwareMonitorParameterFactory();

		public HardwareMonitorSettings Settings
		{
			get;
			set;
		} = new HardwareMonitorSettings();

		public List<IHardwareMonitorCPU> CPUs
		{
			get;
		} = new List<IHardwareMonitorCPU>();

		public List<IHardwareMonitorGPU> GPUs
		{
			get;
		} = new List<IHardwareMonitorGPU>();

		public List<IHardwareMonitorSQX> SQX
		{
			get;
		} = new List<IHardwareMonitorSQX>();

		public List<IHardwareMonitorVision> Vision
		{
			get;
		} = new List<IHardwareMonitorVision>();

		public List<IHardwareMonitorChassis> Chassis
		{
			get;
		} = new List<IHardwareMonitorChassis>();

		public HardwareMonitor()
		{
			HWMonitorAPI = new HardwareMonitorManaged(new NativeWrapper());
		}

		~HardwareMonitor()
		{
			Dispose(false);
		}

		public HardwareMonitorManaged HWMonitorAPI
		{
			get;
		}

		public bool IsInitialised
		{
			get
			{
				return isInitialised;
			}
		}

		public SupportedPlatform Platform
		{
			get
			{
				// Not cached: every read calls into the API, including once per chassis inside
				// Initialize.
				return HWMonitorAPI.GetPlatformType();
			}
		}

		public void Initialize()
		{
			// Makes repeated calls no-ops once a run has finished, so the lists are not filled
			// twice.
			if (isInitialised)
			{
				return;
			}

			// The library has to be loaded before any of the count or open calls below.
			HWMonitorAPI.Load();

			int numCpus = HWMonitorAPI.GetCpuCount();
			int numGpus = HWMonitorAPI.GetGpuCount();
			int numSqxs = HWMonitorAPI.GetSqxCount();
			int numVisions = HWMonitorAPI.GetVisionCount();
			int numChassis = HWMonitorAPI.GetChassisCount();

			WriteLine($"Hardware monitor platform is {Platform}");
			WriteLine($"Hardware monitor found {numCpus} CPUs");
			WriteLine($"Hardware monitor found {numGpus} GPUs");
			WriteLine($"Hardware monitor found {numSqxs} SQX devices");
			WriteLine($"Hardware monitor found {numVisions} Vision devices");
			WriteLine($"Hardware monitor found {numChassis} chassis");

			// Ids run from 0 to count-1 and become each component's Index; a count of zero adds
			// nothing.
			for (int cpuId = 0; cpuId < numCpus; cpuId++)
			{
				CPUs.Add(new HardwareMonitorCPU(this, HWMonitorAPI, cpuId, paramFactory));
			}

			for (int gpuId = 0; gpuId < numGpus; gpuId++)
			{
				GPUs.Add(new HardwareMonitorGPU(this, HWMonitorAPI, gpuId, paramFactory));
			}

			for (int sqxId = 0; sqxId < numSqxs; sqxId++)
			{
				SQX.Add(new HardwareMonitorSQX(this, HWMonitorAPI, sqxId, paramFactory));
			}

			for (int visionId = 0; visionId < numVisions; visionId++)
			{
				Vision.Add(new HardwareMonitorVision(this, HWMonitorAPI, visionId, paramFactory));
			}

			for (int chassisId = 0; chassisId < numChassis; chassisId++)
			{
				// Chassis are the only components given the platform, which they pass on to
				// OpenChassis.
				Chassis.Add(new HardwareMonitorChassis(this, HWMonitorAPI, Platform, chassisId, paramFactory));
			}

			// Set only after every component is built, so an exception from Load, a count or a
			// constructor leaves IsInitialised false.
			isInitialised = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed flag turns a second call into a no-op; disposing is false only on the
		/// finalizer path.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			// Components release their native handles before the library that issued them.
			if (disposing)
			{
				CPUs.ForEach(cpu => cpu.Dispose());
				GPUs.ForEach(gpu => gpu.Dispose());
				SQX.ForEach(sqx => sqx.Dispose());
				Vision.ForEach(vision => vision.Dispose());
				Chassis.ForEach(chassis => chassis.Dispose());
			}

			// Runs on both paths, so the API is still released when Dispose was never called.
			HWMonitorAPI.Dispose();
			disposed = true;
		}
	}
}
