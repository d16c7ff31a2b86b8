/*
 * Adapts HDMI output port diagnostics to the port view-model hierarchy without copying any values
 * from the model.
 */
using Diagnostics.Inspectors.GraphicsCards;

namespace Diagnostics.ViewModels.Components
{
	public sealed class HdmiPortDiagnosticsViewModel : PortDiagnosticsViewModel
	{
		public HdmiPortDiagnosticsViewModel(HdmiOutputPortDiagnostics portDiagnostics)
		{
		}

		public void OnDiagnosticsUpdated(HdmiOutputPortDiagnostics portDiagnostics)
		{
		}
	}
}
