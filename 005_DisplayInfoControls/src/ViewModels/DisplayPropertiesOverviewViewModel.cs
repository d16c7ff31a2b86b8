/*
 * Backs a view of one display's properties. A static scan finds the view-model types marked with
 * DisplayPropertyViewModelAttribute. EnableProperties builds rows from those types by reflection,
 * one for each enabled interface or matching sensor. A background thread calls Update on the
 * reachable rows every second, Refresh and Apply read or write them in parallel off the UI thread,
 * and rows report back through DisplayPropertyChanged and PowerStateChanged. The shared flags
 * _needsApply and _isDisplayOn gate both commands, and failures are marshalled to the dispatcher
 * and passed to the exception handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DisplayInfo.Controls.Commands;
using DisplayInfo.Controls.ViewModels.Properties;
using DisplayInfo.Protocols;

namespace DisplayInfo.Controls.ViewModels
{
    /// <summary>
    /// The constructor starts a polling thread, so the owner must call Dispose to stop it and
    /// unhook the display events; the finalizer runs the same teardown through Dispose(false).
    /// </summary>
    internal sealed class DisplayPropertiesOverviewViewModel : ViewModel, IDisposable
    {
        /// <summary>
        /// Maps each view-model type found in this assembly to its attribute, which names the
        /// read-only and read-write interfaces that type presents; the static constructor fills it
        /// once and the other code only reads it.
        /// </summary>
        private static readonly Dictionary<Type, DisplayPropertyViewModelAttribute> DisplayPropertyViewModelTypes;

        private readonly Dispatcher _dispatcher;
        private readonly Action<Exception> _exceptionHandlerFunc;
        private readonly Action<bool> _updatingAction;
        /// <summary>
        /// Guards DisplayProperties between the rebuild in EnableProperties and the copies taken by
        /// ReachableProperties.
        /// </summary>
        private readonly object _displayPropertiesLock = new object();
        private Thread _pollThread;
        /// <summary>
        /// Loop condition of the poll thread; Dispose clears it, so the loop ends at its next
        /// check.
        /// </summary>
        private bool _pollTicking;
        /// <summary>
        /// Set when a row changes while auto-apply is off; it enables Apply and is cleared by
        /// Refresh, Apply and PowerStateChanged.
        /// </summary>
        private bool _needsApply;
        private bool _hasSaveFunction;
        private bool _isDisplayOn;

        public DisplayPropertiesOverviewViewModel(IDisplay display, Dispatcher dispatcher, Action<Exception> exceptionHandler,
            Action<bool> updating, bool autoApplyChanges)
        {
            if (display == null)
                throw new ArgumentNullException(nameof(display));
            if (dispatcher == null)
                throw new ArgumentNullException(nameof(dispatcher));
            if (exceptionHandler == null)
                throw new ArgumentNullException(nameof(exceptionHandler));
            if (updating == null)
                throw new ArgumentNullException(nameof(updating));

            Display = display;
            AutoApplyChanges = autoApplyChanges;
            _dispatcher = dispatcher;
            _exceptionHandlerFunc = exceptionHandler;
            _updatingAction = updating;
            _pollTicking = true;
            // A display whose power state is only readable starts as off, so both commands stay
            // disabled until a power-state row reports On; any other display starts as on.
            _isDisplayOn = !(display is IDisplayHasReadOnlyPowerState);
            DisplayProperties = new ObservableCollection<DisplayPropertyViewModel>();
            // The token goes to Task.Run, so cancelling the command only prevents a Refresh that
            // has not started yet; the returned true is fixed.
            RefreshCommand = new AsyncRelayCommand<object, bool>(
                async (cancellation, _) => await Task.Run(async () =>
                {
                    await Refresh();
                    return true;
                }, cancellation),
                _ => _isDisplayOn);
            // Apply is enabled only while a change is pending and the display is on.
            ApplyCommand = new AsyncRelayCommand<object, bool>(
                async (cancellation, _) => await Task.Run(async () =>
                {
                    await Apply();
                    return true;
                }, cancellation),
                _ => _needsApply && _isDisplayOn);

            // Dispose removes both handlers; until EnableProperties fills the list, the poll
            // thread ticks over an empty collection.
            display.PropertyChanged += OnDisplayPropertyChanged;
            display.ConnectionLost += OnDisplayConnectionLost;
            StartPollThread();
        }

        /// <summary>
        /// Keeps only types that derive from DisplayPropertyViewModel and carry the attribute, so a
        /// marked type with another base is ignored.
        /// </summary>
        static DisplayPropertiesOverviewViewModel()
        {
            DisplayPropertyViewModelTypes = new Dictionary<Type, DisplayPropertyViewModelAttribute>();
            Type viewModelType = typeof(DisplayPropertyViewModel);
            foreach (Type type in viewModelType.Assembly.GetTypes())
            {
                DisplayPropertyViewModelAttribute attribute = type.GetCustomAttribute<DisplayPropertyViewModelAttribute>();
                if (viewModelType.IsAssignableFrom(type)
                    && attribute != null)
                    DisplayPropertyViewModelTypes.Add(type, attribute);
            }
        }

        /// <summary>
        /// Dispose(false) does the same work as Dispose(true), stopping the thread and unhooking
        /// events.
        /// </summary>
        ~DisplayPropertiesOverviewViewModel()
        {
            Dispose(false);
        }

        public bool IsDisposed { get; private set; }

        public AsyncRelayCommand<object, bool> RefreshCommand { get; }
        public AsyncRelayCommand<object, bool> ApplyCommand { get; }

        public IDisplay Display { get; }
        public bool AutoApplyChanges { get; set; }

        public ObservableCollection<DisplayPropertyViewModel> DisplayProperties { get; }

        /// <summary>
        /// The rows that may be read, written and polled now: while the list has a power-state row
        /// that has not reported the display as on, only that row; the others keep their last values.
        /// A copy is taken under the lock that EnableProperties holds while it rebuilds the list.
        /// </summary>
        private IEnumerable<DisplayPropertyViewModel> ReachableProperties
        {
            get
            {
                lock (_displayPropertiesLock)
                    return _isDisplayOn || !DisplayProperties.OfType<DisplayPowerStateViewModel>().Any()
                        ? DisplayProperties.ToList()
                        : DisplayProperties.OfType<DisplayPowerStateViewModel>().ToList<DisplayPropertyViewModel>();
            }
        }

        public bool HasSaveFunction
        {
            get { return _hasSaveFunction; }
            private set { ChangeAndNotify(ref _hasSaveFunction, value, nameof(HasSaveFunction)); }
        }

        public async Task Refresh()
        {
            await Task.Run(async () =>
            {
                // The flag is cleared and CanExecuteChanged is raised on the UI thread before the
                // read, so Apply is disabled during it; a change made while reading sets the flag
                // again.
                _needsApply = false;
                _dispatcher.Invoke(RaiseCommandsCanExecuteChangedEvents);
                await ReadDisplayProperties();
            });
        }

        public async Task Apply()
        {
            await Task.Run(async () =>
            {
                // The flag is cleared before writing, so an edit made during the write enables
                // Apply again for another pass.
                _needsApply = false;
                _dispatcher.Invoke(RaiseCommandsCanExecuteChangedEvents);
                await WriteDisplayProperties();
                // The save runs only after every row is written. A display without
                // IDisplayHasSaveFunction is skipped by the null-conditional call, and a save
                // failure goes to the exception handler rather than faulting the task.
                PerformCriticalAction(() => (Display as IDisplayHasSaveFunction)?.Save());
            });
        }

        public async Task ReadDisplayProperties()
        {
            try
            {
                // The BeginInvoke is awaited, so the busy indicator is on before the parallel read
                // begins; the finally clears it on every path.
                await _dispatcher.BeginInvoke(new Action(() => _updatingAction(true)));
                // Rows are read concurrently. If any row throws, Parallel.ForEach stops starting
                // new rows and throws an AggregateException, which PerformCriticalAction reports
                // once.
                await Task.Run(() => PerformCriticalAction(() =>Parallel.ForEach(ReachableProperties, property => property.ReadFromDisplay())));
            }
            finally
            {
                await _dispatcher.BeginInvoke(new Action(() => _updatingAction(false)));
            }
        }

        public async Task WriteDisplayProperties()
        {
            try
            {
                await _dispatcher.BeginInvoke(new Action(() => _updatingAction(true)));
                // Same pattern as the read: the busy indicator wraps concurrent writes, and all
                // row failures are reported together.
                await Task.Run(() => PerformCriticalAction(() => Parallel.ForEach(ReachableProperties, property => property.WriteToDisplay())));
            }
            finally
            {
                await _dispatcher.BeginInvoke(new Action(() => _updatingAction(false)));
            }
        }

        public void EnableProperties(IEnumerable<EnablePropertyInterface> enabledProperties)
        {
            // The threads that read, write, poll or forward copy the list under the same lock.
            lock (_displayPropertiesLock)
            PerformCriticalAction(() =>
            {
                DisplayProperties.Clear();
                // A null list leaves no rows, which also empties what polling, reading and writing
                // work on.
                if (enabledProperties == null)
                    return;

                Type[] displayInterfaces = Display.GetType().GetInterfaces();
                foreach (EnablePropertyInterface enabledProperty in enabledProperties)
                {
                    if (enabledProperty.Interface == null)
                        continue;
                    // Sensor interfaces are matched against the display's sensor list rather than
                    // the display's own interfaces, giving one row per matching sensor.
                    if (enabledProperty.Interface.GetInterfaces().Any(iface => iface == typeof(ISensor)))
                    {
                        IReadOnlyList<ISensor> sensors = Display.Sensors;
                        Dictionary<int, ISensor> sensorIndices = new Dictionary<int, ISensor>();
                        // Indices of the matching sensors are recorded; e.g. sensors of kinds A,
                        // B, A with interface A give keys 0 and 2, and so two rows.
                        for (int i= 0; i < sensors.Count; ++i)
                            if (enabledProperty.Interface.IsInstanceOfType(sensors[i]))
                                sensorIndices.Add(i, sensors[i]);
                        foreach (KeyValuePair<Type, DisplayPropertyViewModelAttribute> kv in DisplayPropertyViewModelTypes)
                        {
                            if (kv.Value.ReadOnlyInterface != enabledProperty.Interface)
                                continue;
                            foreach (KeyValuePair<int, ISensor> sensor in sensorIndices)
                            {
                                // The closure looks up Display.Sensors by the recorded index each
                                // time it is invoked, instead of holding the sensor object.
                                Func<ISensor> instanceFunction = () => Display.Sensors[sensor.Key];
                                DisplayPropertyViewModel viewModel = BuildEnabledPropertyViewModel(instanceFunction,
                                    enabledProperty.Interface, kv.Key, kv.Value.ReadOnlyInterface, enabledProperty.AutoUpdate);
                                if (viewModel != null)
                                    DisplayProperties.Add(viewModel);
                            }

                            // Only the first view-model type whose read-only interface matches is
                            // used, so sensor rows are never built from a read-write interface.
                            break;
                        }
                    }
                    else
                    {
                        DisplayPropertyViewModel viewModel = null;
                        // Read-write view-model types are tried before read-only ones, so an
                        // editable row is preferred; within each pass the first match in
                        // dictionary order wins.
                        if (displayInterfaces.Any(iface => iface == enabledProperty.Interface))
                        {
                            foreach (KeyValuePair<Type, DisplayPropertyViewModelAttribute> kv in DisplayPropertyViewModelTypes)
                            {
                                viewModel = BuildEnabledPropertyViewModel(Display, enabledProperty.Interface,
                                    kv.Key, kv.Value.ReadWriteInterface, enabledProperty.AutoUpdate);
                                if (viewModel != null)
                                    break;
                            }

                            if (viewModel == null)
                                foreach (KeyValuePair<Type, DisplayPropertyViewModelAttribute> kv in DisplayPropertyViewModelTypes)
                                {
                                    viewModel = BuildEnabledPropertyViewModel(Display, enabledProperty.Interface,
                                        kv.Key, kv.Value.ReadOnlyInterface, enabledProperty.AutoUpdate);
                                    if (viewModel != null)
                                        break;
                                }
                        }

                        // Fallback when no row was built: if the display implements the entry's
                        // read-only interface, a read-only row is built for that interface
                        // instead.
                        if (displayInterfaces.Any(iface => iface == enabledProperty.ReadOnlyInterface) && viewModel == null
                            && enabledProperty.ReadOnlyInterface != null)
                        {
                            foreach (KeyValuePair<Type, DisplayPropertyViewModelAttribute> kv in DisplayPropertyViewModelTypes)
                            {
                                viewModel = BuildEnabledPropertyViewModel(Display, enabledProperty.ReadOnlyInterface,
                                    kv.Key, kv.Value.ReadOnlyInterface, enabledProperty.AutoUpdate);
                                if (viewModel != null)
                                    break;
                            }
                        }

                        if (viewModel != null)
                            DisplayProperties.Add(viewModel);
                    }
                }
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            if (IsDisposed)
                return;

            _pollTicking = false;
            // Join blocks the caller for up to two seconds, about two of the loop's one-second
            // sleeps, before the thread is aborted.
            if (_pollThread != null && !_pollThread.Join(2000))
                _pollThread.Abort();
            Display.PropertyChanged -= OnDisplayPropertyChanged;
            Display.ConnectionLost -= OnDisplayConnectionLost;
            // Set last, so a second call returns at the top and the events are unhooked only once.
            IsDisposed = true;
        }

        private void OnDisplayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The forwarding runs off the thread that raised the event, so that thread is not
            // blocked by the view models; its failures go to the exception handler.
            Task.Run(() => PerformCriticalAction(() =>
                     {
                         foreach (DisplayPropertyViewModel p in ReachableProperties)
                             p.DisplayPropertyChanged(e.PropertyName);
                     }));
        }

        private void OnDisplayConnectionLost(object sender, EventArgs eventArgs)
        {
            // Connection loss is reported as a ProtocolException through the same handler as other
            // failures, synchronously on the UI thread; polling keeps running.
            _dispatcher.Invoke(() => _exceptionHandlerFunc(new ProtocolException("Display connection has been lost")));
        }

        private void PerformCriticalAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Invoke blocks the failing thread until the handler returns on the UI thread;
                // when already on that thread it runs the handler directly.
                _dispatcher.Invoke(() => _exceptionHandlerFunc(ex));
            }
        }

        /// <summary>
        /// A chosen power state is written at once and alone, so the display is switched whether
        /// or not it is on, and no other row is written while it switches. With auto-apply, any
        /// other single change writes every property and saves. Without it, the change only
        /// enables the Apply command.
        /// </summary>
        private async void DisplayPropertyChanged(DisplayPropertyViewModel changedProperty)
        {
            // Checked before AutoApplyChanges, so a power change is written even when auto-apply
            // is off.
            if (changedProperty is DisplayPowerStateViewModel)
            {
                await Task.Run(() => PerformCriticalAction(changedProperty.WriteToDisplay));
            }
            else if (AutoApplyChanges)
            {
                await Apply();
            }
            else
            {
                _needsApply = true;
                _dispatcher.Invoke(RaiseCommandsCanExecuteChangedEvents);
            }
        }

        private void RaiseCommandsCanExecuteChangedEvents()
        {
            // Both CanExecute predicates read the shared flags, so they must be re-queried after
            // each flag change for bound controls to update.
            RefreshCommand.RaiseCanExecuteChangedEvent();
            ApplyCommand.RaiseCanExecuteChangedEvent();
        }

        private async void PowerStateChanged(PowerState newPowerState)
        {
            // The new power state takes effect before the read, so the other rows are read again
            // only once the display is on. The commands keep their previous enabled state until
            // the read finishes.
            _isDisplayOn = (newPowerState == PowerState.On);
            await ReadDisplayProperties();
            // Cleared after the read, so any edit pending before the power change is dropped and
            // Apply is disabled.
            _needsApply = false;
            _dispatcher.Invoke(RaiseCommandsCanExecuteChangedEvents);
        }

        private void StartPollThread()
        {
            // Prevents a second poll thread; the constructor is the only caller.
            if (_pollThread != null)
                return;

            _pollThread = new Thread(PollThread);
            _pollThread.Start();
        }

        private void PollThread()
        {
            // Each pass polls and then sleeps one second, so after Dispose clears the flag the
            // loop ends within about one sleep plus one tick.
            while (_pollTicking)
            {
                OnUpdateTick();
                Thread.Sleep(1000);
            }
        }

        private void OnUpdateTick()
        {
            // Update runs in parallel on each reachable row; while a power-state row reports the
            // display as off, only that row is polled.
            PerformCriticalAction(() => Parallel.ForEach(ReachableProperties, property => property.Update()));
        }

        private DisplayPropertyViewModel BuildEnabledPropertyViewModel(object instance, Type enabledPropertyInterface, Type viewModelType,
            Type interfaceType, bool autoUpdate)
        {
            // A null interface, a null type, or an attribute interface that differs from the
            // requested one yields null, so the caller moves on to the next view-model type.
            if (enabledPropertyInterface == null)
                return null;
            if (viewModelType == null)
                return null;
            if (interfaceType == null || interfaceType != enabledPropertyInterface)
                return null;

            DisplayPropertyViewModel viewModel = null;
            // Constructors are tried in order: one that also takes a power-state callback, then
            // one taking the interface and the change callback, then one taking the instance's
            // runtime type; only the first receives PowerStateChanged.
            ConstructorInfo constructor = viewModelType.GetConstructor(
                new[] { interfaceType, typeof(Action<DisplayPropertyViewModel>), typeof(Action<PowerState>) });
            ConstructorInfo alternativeConstructor = viewModelType.GetConstructor(
                new[] { interfaceType, typeof(Action<DisplayPropertyViewModel>) });
            ConstructorInfo instanceTypeConstructor = viewModelType.GetConstructor(
                new[] { instance.GetType(), typeof(Action<DisplayPropertyViewModel>) });
            if (constructor != null)
                viewModel =
                    (DisplayPropertyViewModel)constructor.Invoke(new[] { instance, new Action<DisplayPropertyViewModel>(DisplayPropertyChanged), (Action<PowerState>)PowerStateChanged });
            else if (alternativeConstructor != null)
                viewModel = (DisplayPropertyViewModel)alternativeConstructor.Invoke(new[] { instance, new Action<DisplayPropertyViewModel>(DisplayPropertyChanged) });
            else if (instanceTypeConstructor != null)
                viewModel = (DisplayPropertyViewModel)instanceTypeConstructor.Invoke(new[] { instance, new Action<DisplayPropertyViewModel>(DisplayPropertyChanged) });
            // A type with none of the three constructors yields null and is skipped; otherwise the
            // entry's AutoUpdate setting is copied onto the row.
            if (viewModel != null)
                viewModel.IsAutoUpdate = autoUpdate;
            return viewModel;
        }
    }
}
