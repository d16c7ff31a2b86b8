using Diagnostics.Inspectors.GraphicsCards;
using Diagnostics.Inspectors.Shared;

namespace Diagnostics.ViewModels.Components
{
	/// <summary>
	/// View-model of <see cref="FpagSplitterOutputPortDiagnostics"/>.
	/// </summary>
	public sealed class FpgaSplitterPortDiagnosticsViewModel : PortDiagnosticsViewModel
	{
		private DatedVersion _romVersion;

		/// <summary>
		/// Creates a new FPGA output port diagnostics view-model
		/// </summary>
		/// <param name="portDiagnostics">Diagnostics model</param>
		public FpgaSplitterPortDiagnosticsViewModel(FpagSplitterOutputPortDiagnostics portDiagnostics)
		{
			// The constructor writes the field directly so no change notification fires before any
			// view is bound; later refreshes go through the property instead.
			_romVersion = portDiagnostics.RomVersion;
		}

		/// <summary>
		/// Gets the ROM version of the output port
		/// </summary>
		public DatedVersion RomVersion
		{
			get { return _romVersion; }
			// The setter is private so only OnDiagnosticsUpdated can replace the value, which
			// keeps the view in step with the model.
			private set { ChangeAndNotify(ref _romVersion, value); }
		}

		/// <summary>
		/// Called when diagnostics are updated
		/// </summary>
		/// <param name="portDiagnostics">Diagnostics model</param>
		public void OnDiagnosticsUpdated(FpagSplitterOutputPortDiagnostics portDiagnostics)
		{
			// Assigning through the property raises a change notification, so bound views refresh
			// without being rebuilt.
			RomVersion = portDiagnostics.RomVersion;
		}

		/// <summary>
		/// Sets up the validation rules
		/// 	Implementations MUST call 'AddValidatedField' for each of its fields AND
		/// 	implementations SHOULD call 'AddToGroup' to set up the logical grouping of the validated fields
		/// </summary>
		protected override void SetupValidationRulesOverride()
		{
			AddValidatedField(nameof(RomVersion));
			// Grouping under "Diagnostics" lets the validation state of this field be read
			// together with the other fields in that group.
			AddToGroup("Diagnostics", nameof(RomVersion));
		}
	}
}
