using System.Collections.Generic;
using System.Linq;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Sdk.Validation;
using Diagnostics.Shared.Services;

namespace Diagnostics.Shared.Alarms
{
    /// <summary>
    /// Makes alarms of the failed results in a tree of validation results and hands them to its
    /// sinks.
    /// </summary>
    public sealed class AlarmService : IAlarmsService
    {
        /// <summary>
        /// Results found above every alarm source, such as the missing desktop snapshot, are raised
        /// on the system overview page.
        /// </summary>
        private static readonly AlarmSource SystemSource = new AlarmSource(AlarmSourceType.OverviewReport, 0);

        private readonly IAlarmSink[] _sinks;

        public AlarmService(params IAlarmSink[] sinks)
        {
            _sinks = sinks;
        }

        public IReadOnlyDictionary<AlarmSource, IReadOnlyList<Alarm>> Process(ValidationResult validationResult)
        {
            var alarms = new List<Alarm>();
            Collect(validationResult, SystemSource, new HashSet<ValidationResult>(), alarms);

            foreach (var sink in _sinks)
            {
                sink.Publish(alarms);
            }

            return alarms.GroupBy(alarm => alarm.Source).ToDictionary(group => group.Key, group => (IReadOnlyList<Alarm>) group.ToList());
        }

        private static void Collect(ValidationResult result, AlarmSource source, HashSet<ValidationResult> visited, List<Alarm> alarms)
        {
            // A view model shown under two parents gives the same result twice; it is counted once.
            if (!visited.Add(result))
            {
                return;
            }

            source = result.Source ?? source;
            if (result.InnerResults.Count == 0 && result.Status != ValidationStatus.Okay)
            {
                alarms.Add(new Alarm(source, result.Rule, result.Status, result.Message));
            }

            foreach (var inner in result.InnerResults)
            {
                Collect(inner, source, visited, alarms);
            }
        }
    }
}
