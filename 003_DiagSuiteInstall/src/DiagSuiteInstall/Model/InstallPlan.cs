using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DiagSuiteInstall.Model.InstallerSteps;

namespace DiagSuiteInstall.Model
{
	/// <summary>
	/// Class that encapsulates an install plan.
	/// </summary>
	public sealed class InstallPlan
	{
		#region Fields


		private readonly string _name;
		private readonly List<InstallStep> _steps;


		#endregion


		#region ctor


		/// <summary>
		/// Initializes a new instance of the <see cref="InstallPlan"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="steps">The steps.</param>
		public InstallPlan(string name, IEnumerable<InstallStep> steps)
		{
			// validate
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");
			// An empty name is rejected like a null one, but an empty step list is allowed.
			if (steps == null)
				throw new ArgumentNullException("steps");

			// setup fields
			_name = name;
			// Copies the steps once, so a lazy sequence is enumerated only here and later changes
			// to the caller's collection do not affect the plan.
			_steps = steps.ToList();
		}


		#endregion


		#region Methods


		/// <summary>
		/// Executes the plan.
		/// </summary>
		/// <param name="overallProgressCallback">The overall progress callback.</param>
		/// <param name="currentActionProgressCallback">The current action progress callback.</param>
		public void ExecutePlan(OverallProgressCallback overallProgressCallback, CurrentActionProgressCallback currentActionProgressCallback)
		{
			// validate
			if (overallProgressCallback == null)
				throw new ArgumentNullException("overallProgressCallback");
			if (currentActionProgressCallback == null)
				throw new ArgumentNullException("currentActionProgressCallback");

			overallProgressCallback(0);

			Trace.WriteLine("Starting install plan " + _name);
			for (int stepIndex = 0; stepIndex < _steps.Count; stepIndex++)
			{
				InstallStep step = _steps[stepIndex];

				// setup step progress
				currentActionProgressCallback(step.StepDescription, 0.0);

				// run
				try
				{
					Trace.WriteLine("Performing install step " + step.StepDescription);
					step.PerformAction(p => currentActionProgressCallback(step.StepDescription, p));
				}
				catch (Exception err)
				{
					// A failing step is only logged; the plan carries on and still reports that
					// step as complete.
					Trace.WriteLine("Failed in install step " + step.StepDescription + " due to exception");
					Trace.WriteLine(err.ToString());
				}
				
				Trace.WriteLine("Finished install step " + step.StepDescription);

				// end step progress
				currentActionProgressCallback(step.StepDescription, 1.0);
				// Reported after each step finishes, so with 4 steps the values are 0.25, 0.5, 0.75
				// and 1, then 1 again after the loop.
				overallProgressCallback(((double)stepIndex + 1) / _steps.Count);
			}
			Trace.WriteLine("Finished install plan " + _name);
			overallProgressCallback(1);
			// Null marks this final message as indeterminate. An empty plan reports only 0, 1 and
			// this message.
			currentActionProgressCallback("Finishing setup", null);
		}


		#endregion
	}
}
