using System;
using Diagnostics.Shared.Validation;
using Diagnostics.Model;
using static Diagnostics.Model.SystemSoftwareDiagnostics;

namespace Diagnostics.ViewModels.Components
{
	/// <summary>
	/// View_model of <see cref="OperatingSystemDiagnostics"/>
	/// </summary>
	public sealed class OperatingSystemDiagnosticsViewModel : ValidatableViewModel
	{
		/// <summary>
		/// Creates a new operating system diagnostics view-model
		/// </summary>
		/// <param name="osDiagnostics">Diagnostics model</param>
		public OperatingSystemDiagnosticsViewModel(OperatingSystemDiagnostics osDiagnostics)
		{
			// A null model is rejected at construction; OnDiagnosticsUpdated has no such check and
			// throws on null.
			if(osDiagnostics == null)
			{
				throw new ArgumentNullException(nameof(osDiagnostics));
			}

			// Writing the fields directly avoids raising change notifications before anything is
			// bound.
			_name = osDiagnostics.Name;
			_version = osDiagnostics.Version;
			_architecture = osDiagnostics.Architecture;
		}

		private string _name;
		/// <summary>
		/// Gets the name of the operating system
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { ChangeAndNotify(ref _name, value); }
		}

		/// <summary>
		/// Version is a reference type, so a new Version object with equal components still counts
		/// as a change if ChangeAndNotify compares references.
		/// </summary>
		private Version _version;
		/// <summary>
		/// Gets the version of the operating system
		/// </summary>
		public Version Version
		{
			get { return _version; }
			set { ChangeAndNotify(ref _version, value); }
		}

		private string _architecture;
		/// <summary>
		/// Gets the architecture of the operating system
		/// </summary>
		public string Architecture
		{
			get { return _architecture; }
			set { ChangeAndNotify(ref _architecture, value); }
		}

		/// <summary>
		/// Called when diagnostics are updated
		/// </summary>
		/// <param name="osDiagnostics">Model</param>
		public void OnDiagnosticsUpdated(OperatingSystemDiagnostics osDiagnostics)
		{
			// The order of these assignments sets the order in which listeners receive the
			// notifications.
			Name = osDiagnostics.Name;
			Version = osDiagnostics.Version;
			Architecture = osDiagnostics.Architecture;
		}

		/// <summary>
		/// Sets up the validation rules
		/// 	Implementations MUST call 'AddValidatedField' for each of its fields AND
		/// 	implementations SHOULD call 'AddToGroup' to set up the logical grouping of the validated fields
		/// </summary>
		protected override void SetupValidationRulesOverride()
		{
			// Each property needs a matching AddValidatedField call; no AddToGroup call is made,
			// so these fields belong to no group.
			AddValidatedField(nameof(Name));
			AddValidatedField(nameof(Version));
			AddValidatedField(nameof(Architecture));
		}
	}
}
