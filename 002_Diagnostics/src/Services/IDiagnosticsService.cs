using System;

namespace Diagnostics.Services
{
	/// <summary>
	/// Service interface for interacting with the system diagnostics back-end.
	/// </summary>
	public interface IDiagnosticsService : IDisposable
	{
		/// <summary>
		/// Gets a value that indicates whether this instance 
		/// of diagnostics is Real, or Virtual.
		/// </summary>
		/// <returns>The service mode of the diagnostics instance.</returns>
		Shared.Services.ServiceMode GetServiceMode();

		/// <summary>
		/// Initialise Diagnostic Service
		/// </summary>
		void Initialise();

		/// <summary>
		/// Gets the culture to be used for displaying diagnostics back-end data.
		/// </summary>
		/// <returns>The culture to be used for displaying diagnostics backend data.</returns>
		System.Globalization.CultureInfo GetCulture();

		/// <summary>
		/// Gets the underlying diagnostics model.
		/// </summary>
		/// <returns>The underlying diagnostics model.</returns>
		Model.SystemDiagnostics GetDiagnostics();

		/// <summary>
		/// Gets a snapshot of the underlying diagnostics model
		/// </summary>
		/// <returns>A diagnostics model snapshot</returns>
		Model.SystemDiagnosticsSnapshot GetDiagnosticsSnapshot();

		/// <summary>
		/// For debugging purposes, gets a snapshot of the underlying diagnostics model
		/// </summary>
		/// <returns>A diagnostics model snapshot</returns>
		Model.SystemDiagnosticsSnapshot GetFullDiagnosticSnapshot(bool includeMemoryDump, bool includeRecentMiniDumps);

		/// <summary>
		/// Index and duration are passed unchanged; the accepted range is set by the
		/// implementation.
		/// </summary>
		void HighlightOutput(int outputIndex, TimeSpan duration);

		/// <summary>
		/// Asynchronous because the lookup may have to wait on the back-end; the "Try" prefix
		/// suggests the result can be empty for an unknown screen.
		/// </summary>
		System.Threading.Tasks.Task<Diagnostics.ViewModels.Services.DisplayScreenInfo> TryGetDisplayByScreenAsync(int screenIndex);

		/// <summary>
		/// Query this before configuring or highlighting a screen by index.
		/// </summary>
		bool IsScreenSupported(int screenIndex);

		bool IsScreenConfigured(int screenIndex);
	}
}
