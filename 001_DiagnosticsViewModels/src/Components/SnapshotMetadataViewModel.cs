/*
 * Exposes snapshot metadata (creator and creation time) as read-only validated fields, copied once
 * at construction.
 */
using System;
using Diagnostics.Shared.Validation;
using Diagnostics.Model;

namespace Diagnostics.ViewModels.Components
{
	public sealed class SnapshotMetadataViewModel : ValidatableViewModel
	{
		public SnapshotMetadataViewModel(SystemDiagnosticsSnapshot.SnapshotMetadata snapshotMetadata)
		{
			// A null argument raises ArgumentNullException here instead of the
			// NullReferenceException the property copies below would throw.
			if(snapshotMetadata == null)
			{
				throw new ArgumentNullException(nameof(snapshotMetadata));
			}

			CreatedWith = snapshotMetadata.CreatedWith;
			CreationTime = snapshotMetadata.CreationTime;
		}

		public string CreatedWith { get; }

		public DateTime CreationTime { get; }

		protected override void SetupValidationRulesOverride()
		{
			AddValidatedField(nameof(CreatedWith));
			AddValidatedField(nameof(CreationTime));
		}
	}
}
