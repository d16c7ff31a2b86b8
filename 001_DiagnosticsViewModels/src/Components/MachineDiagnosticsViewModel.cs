using System;
using Diagnostics.Shared.Validation;
using Diagnostics.Model;
using static Diagnostics.Model.SystemHardwareDiagnostics;

namespace Diagnostics.ViewModels.Components
{
	/// <summary>
	/// View-model of <see cref="MachineDiagnostics"/>
	/// </summary>
	public sealed class MachineDiagnosticsViewModel : ValidatableViewModel
	{
		private string _computerName;
		private long _memoryInBytes;
		private string[] _processors;

		/// <summary>
		/// Creates a new machine diagnostics view-model
		/// </summary>
		/// <param name="machineDiagnostics">Diagnostics model</param>
		public MachineDiagnosticsViewModel(MachineDiagnostics machineDiagnostics)
		{
			// Fails early here, because a null model would otherwise throw at the first property
			// read with a less clear error.
			if(machineDiagnostics == null)
			{
				throw new ArgumentNullException(nameof(machineDiagnostics));
			}

			// The fields are set directly so construction raises no change notifications.
			_computerName = machineDiagnostics.ComputerName;	
			_memoryInBytes = machineDiagnostics.MemoryInBytes;
			_processors = machineDiagnostics.Processors;
		}

		/// <summary>
		/// Gets the name of the computer
		/// </summary>
		public string ComputerName
		{ 
			get { return _computerName; }
			set { ChangeAndNotify(ref _computerName, value); }
		}

		/// <summary>
		/// Gets the total number of bytes of system memory of the computer
		/// </summary>
		public long MemoryInBytes
		{
			get { return _memoryInBytes; }
			set { ChangeAndNotify(ref _memoryInBytes, value); }
		}

		/// <summary>
		/// Gets the processors of the computer
		/// </summary>
		public string[] Processors
		{
			// The array is shared with the model rather than copied, so changing its elements
			// raises no notification; only assigning a new array does.
			get { return _processors; }
			set { ChangeAndNotify(ref _processors, value); }
		}

		/// <summary>
		/// Called when diagnostics are updated
		/// </summary>
		/// <param name="machineDiagnostics">Diagnostics</param>
		public void OnDiagnosticsUpdated(MachineDiagnostics machineDiagnostics)
		{
			// Each assignment goes through ChangeAndNotify, so a notification is raised per
			// property and only when the value differs.
			ComputerName = machineDiagnostics.ComputerName;
			MemoryInBytes = machineDiagnostics.MemoryInBytes;
			Processors = machineDiagnostics.Processors;
		}

		/// <summary>
		/// Sets up the validation rules
		/// 	Implementations MUST call 'AddValidatedField' for each of its fields AND
		/// 	implementations SHOULD call 'AddToGroup' to set up the logical grouping of the validated fields
		/// </summary>
		protected override void SetupValidationRulesOverride()
		{
			// Every property is registered, as the base-class contract requires; a new property
			// needs a matching line here.
			AddValidatedField(nameof(ComputerName));
			AddValidatedField(nameof(MemoryInBytes));
			AddValidatedField(nameof(Processors));
		}
	}
}
