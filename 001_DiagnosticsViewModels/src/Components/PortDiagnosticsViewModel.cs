/*
 * Abstract validatable base for per-port view-models, adding only a protected constructor so that
 * only subclasses can create one.
 */
using Diagnostics.Shared.Validation;
using Diagnostics.Model;
using static Diagnostics.Model.SystemHardwareDiagnostics;
using Diagnostics.Inspectors.GraphicsCards;

namespace Diagnostics.ViewModels.Components
{
	public abstract class PortDiagnosticsViewModel : ValidatableViewModel
	{
		protected PortDiagnosticsViewModel()
		{			
		}
	}
}
