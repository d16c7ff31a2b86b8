using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DisplayInfo.Controls.ViewModels;
using DisplayInfo.Resources;
using JetBrains.Annotations;

namespace DisplayInfo.Controls
{
  /// <summary>
  /// Control for showing general display properties, like serial number, model, and manufacturer.
  /// </summary>
  [PublicAPI]
  public partial class DisplayPropertiesList : UserControl
  {
    public static readonly RoutedEvent ConnectionErrorEvent = EventManager.RegisterRoutedEvent("ConnectionError", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DisplayPropertiesList));

    #region Dependency properties

    /// <summary>
    /// The default list is built once, when the property is registered, so every control that does
    /// not set its own PropertiesList shares the same List instance. A new list goes to the current
    /// data model here; if there is no model yet, SetDataModel applies it when one is created.
    /// </summary>
    public static readonly DependencyProperty PropertiesListProperty = DependencyProperty.Register("PropertiesList", typeof(IEnumerable<EnablePropertyInterface>), typeof(DisplayPropertiesList), new PropertyMetadata(GetDefaultPropertiesList(), EnabledPropertiesChangedCallback));

    /// <summary>
    /// The default text is looked up once, during type initialization, in the culture current at
    /// that time. A later change of TranslationManager.CurrentCulture does not update it. A missing
    /// key throws there and fails type initialization.
    /// </summary>
    public static readonly DependencyProperty ConnectionFailureMessageProperty = DependencyProperty.Register("ConnectionFailureMessage", typeof(object), typeof(DisplayPropertiesList), new PropertyMetadata(TranslationManager.Instance.GetString("DefaultPropertiesConnectionLostText")));

    public static readonly DependencyProperty UpdatingOverlayProperty = DependencyProperty.Register("UpdatingOverlay", typeof(object), typeof(DisplayPropertiesList));

    public static readonly DependencyProperty DisplayProperty = DependencyProperty.Register("Display", typeof(IDisplay), typeof(DisplayPropertiesList), new PropertyMetadata(DisplayPropertyChanged));

    /// <summary>
    /// The key stays private, so only SetDataModel can replace the view model.
    /// </summary>
    private static readonly DependencyPropertyKey DataModelPropertyKey = DependencyProperty.RegisterReadOnly("DataModel", typeof(DisplayPropertiesOverviewViewModel), typeof(DisplayPropertiesList), new PropertyMetadata());

    internal static readonly DependencyProperty DataModelProperty = DataModelPropertyKey.DependencyProperty;

    public static readonly DependencyProperty ShowButtonsProperty = DependencyProperty.Register("ShowButtons", typeof(bool), typeof(DisplayPropertiesList), new PropertyMetadata(true));

    /// <summary>
    /// The value is passed to each new view model's constructor, and changes are pushed to an
    /// existing one.
    /// </summary>
    public static readonly DependencyProperty AutoApplyChangesProperty = DependencyProperty.Register("AutoApplyChanges", typeof(bool), typeof(DisplayPropertiesList), new PropertyMetadata(false, AutoApplyChangesPropertyChanged));

    public static readonly DependencyProperty RefreshButtonContentProperty = DependencyProperty.Register("RefreshButtonContent", typeof(object), typeof(DisplayPropertiesList), new PropertyMetadata(TranslationManager.Instance.GetString("DefaultRefreshButtonText")));

    public static readonly DependencyProperty ApplyButtonContentProperty = DependencyProperty.Register("ApplyButtonContent", typeof(object), typeof(DisplayPropertiesList), new PropertyMetadata(TranslationManager.Instance.GetString("DefaultApplyButtonText")));

    public static readonly DependencyProperty RefreshButtonToolTipProperty = DependencyProperty.Register("RefreshButtonToolTip", typeof(object), typeof(DisplayPropertiesList));

    public static readonly DependencyProperty ApplyButtonToolTipProperty = DependencyProperty.Register("ApplyButtonToolTip", typeof(object), typeof(DisplayPropertiesList));

    /// <summary>
    /// The library's templates (DefaultPropertyTemplate and one per property view model) join the
    /// application's resources here, before PropertyTemplateProperty looks the default up. A
    /// DefaultPropertyTemplate of the application's own takes precedence over the merged one.
    /// </summary>
    private static readonly ResourceDictionary PropertyTemplates = MergeIntoApplicationResources(new DisplayPropertyTemplates());

    /// <summary>
    /// This runs in the static initializer, so Application.Current must exist before this type is
    /// first used. Otherwise the type cannot be initialized.
    /// </summary>
    public static readonly DependencyProperty PropertyTemplateProperty = DependencyProperty.Register("PropertyTemplate", typeof(DataTemplate), typeof(DisplayPropertiesList), new PropertyMetadata(Application.Current.FindResource("DefaultPropertyTemplate")));

    /// <summary>
    /// Initializes a new instance of the DisplayPropertiesList class.
    /// </summary>
    public DisplayPropertiesList()
    {
      // Unloading disposes the current data model and drops it; loading again gives the Display a
      // fresh one, unless the control shows the connection failure text.
      Loaded += OnLoaded;
      Unloaded += OnUnloaded;
      InitializeComponent();
    }

    public event RoutedEventHandler ConnectionError
    {
      add
      {
        AddHandler(ConnectionErrorEvent, value);
      }
      remove
      {
        RemoveHandler(ConnectionErrorEvent, value);
      }
    }

    public IEnumerable<EnablePropertyInterface> PropertiesList
    {
      get
      {
        return ((IEnumerable<EnablePropertyInterface>)GetValue(PropertiesListProperty));
      }
      set
      {
        SetValue(PropertiesListProperty, value);
      }
    }

    public object ConnectionFailureMessage
    {
      get
      {
        return GetValue(ConnectionFailureMessageProperty);
      }
      set
      {
        SetValue(ConnectionFailureMessageProperty, value);
      }
    }

    public object UpdatingOverlay
    {
      get
      {
        return GetValue(UpdatingOverlayProperty);
      }
      set
      {
        SetValue(UpdatingOverlayProperty, value);
      }
    }

    [NotNull]
    public IDisplay Display
    {
      get
      {
        return ((IDisplay)GetValue(DisplayProperty));
      }
      set
      {
        SetValue(DisplayProperty, value);
      }
    }

    internal DisplayPropertiesOverviewViewModel DataModel
    {
      get
      {
        return ((DisplayPropertiesOverviewViewModel)GetValue(DataModelProperty));
      }
      private set
      {
        SetValue(DataModelPropertyKey, value);
      }
    }

    public bool ShowButtons
    {
      get
      {
        return ((bool)GetValue(ShowButtonsProperty));
      }
      set
      {
        SetValue(ShowButtonsProperty, value);
      }
    }

    public bool AutoApplyChanges
    {
      get
      {
        return ((bool)GetValue(AutoApplyChangesProperty));
      }
      set
      {
        SetValue(AutoApplyChangesProperty, value);
      }
    }

    public object RefreshButtonContent
    {
      get
      {
        return GetValue(RefreshButtonContentProperty);
      }
      set
      {
        SetValue(RefreshButtonContentProperty, value);
      }
    }

    public object ApplyButtonContent
    {
      get
      {
        return GetValue(ApplyButtonContentProperty);
      }
      set
      {
        SetValue(ApplyButtonContentProperty, value);
      }
    }

    public object RefreshButtonToolTip
    {
      get
      {
        return GetValue(RefreshButtonToolTipProperty);
      }
      set
      {
        SetValue(RefreshButtonToolTipProperty, value);
      }
    }

    public object ApplyButtonToolTip
    {
      get
      {
        return GetValue(ApplyButtonToolTipProperty);
      }
      set
      {
        SetValue(ApplyButtonToolTipProperty, value);
      }
    }

    public DataTemplate PropertyTemplate
    {
      get
      {
        return ((DataTemplate)GetValue(PropertyTemplateProperty));
      }
      set
      {
        SetValue(PropertyTemplateProperty, value);
      }
    }

    #endregion

    /// <summary>
    /// Called when EnabledProperties is changed.
    /// </summary>
    /// <param name="o">The source of the event.</param>
    /// <param name="e">Event args</param>
    private static void EnabledPropertiesChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var control = o as DisplayPropertiesList;

      // With no data model yet, this does nothing.
      control?.DataModel?.EnableProperties(control.PropertiesList);
    }

    private static void AutoApplyChangesPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var control = o as DisplayPropertiesList;

      if (control?.DataModel != null)
      {
        control.DataModel.AutoApplyChanges = control.AutoApplyChanges;
      }
    }

    private static void DisplayPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var control = o as DisplayPropertiesList;

      if (control == null)
      {
        return;
      }

      // A null Display drops the model and shows only the connection failure text.
      if (control.Display == null)
      {
        control.SetDataModel(null);

        control.PropertiesView.Visibility = Visibility.Hidden;

        control.ConnectionFailureText.Visibility = Visibility.Visible;

        control.UpdatingOverlayPresenter.Visibility = Visibility.Hidden;
      }
      else
      {
        // Each non-null Display gets a fresh view model, and SetDataModel disposes the previous
        // one. Failures and update state come back through OnException and OnUpdating.
        control.SetDataModel(new DisplayPropertiesOverviewViewModel(control.Display, control.Dispatcher, control.OnException, control.OnUpdating, control.AutoApplyChanges));

        control.PropertiesView.Visibility = Visibility.Visible;

        control.ConnectionFailureText.Visibility = Visibility.Hidden;

        control.UpdatingOverlayPresenter.Visibility = Visibility.Hidden;
      }
    }

    private static ResourceDictionary MergeIntoApplicationResources(ResourceDictionary dictionary)
    {
      Application.Current.Resources.MergedDictionaries.Add(dictionary);

      return dictionary;
    }

    /// <summary>
    /// By default, manufacturer, model and serial number are shown, none of them with a read-only
    /// alternative.
    /// </summary>
    private static List<EnablePropertyInterface> GetDefaultPropertiesList()
    {
      return new List<EnablePropertyInterface>
            {
                new EnablePropertyInterface(typeof(IDisplayHasManufacturer)),
                new EnablePropertyInterface(typeof(IDisplayHasModel)),
                new EnablePropertyInterface(typeof(IDisplayHasSerialNumber))
            };
    }

    /// <summary>
    /// Refreshes all properties from the display
    /// </summary>
    public async Task Refresh()
    {
      // With no data model (no display, or after a connection error), Refresh and Apply finish
      // without doing anything.
      if (DataModel != null)
      {
        await DataModel.Refresh();
      }
    }

    /// <summary>
    /// Writes all values of the DisplayPropertiesList to the display (means: updates the display with the new values)
    /// </summary>
    public async Task Apply()
    {
      if (DataModel != null)
      {
        await DataModel.Apply();
      }
    }

    /// <summary>
    /// Builds the display overview again when loaded after an unload.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Event args.</param>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (DataModel == null && ConnectionFailureText.Visibility != Visibility.Visible)
      {
        DisplayPropertyChanged(this, new DependencyPropertyChangedEventArgs());
      }
    }

    /// <summary>
    /// Cleans up the display overview when unloaded.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Event args.</param>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      SetDataModel(null);
    }

    /// <summary>
    /// The old model is disposed before it is replaced, so at most one model is live per control.
    /// Passing null leaves the control without a model. The property list is enabled before the
    /// first read is started.
    /// </summary>
    private void SetDataModel([CanBeNull] DisplayPropertiesOverviewViewModel newContext)
    {
      DataModel?.Dispose();

      DataModel = newContext;

      PropertiesView.DataContext = newContext;

      newContext?.EnableProperties(PropertiesList);

      newContext?.ReadDisplayProperties();
    }

    /// <summary>
    /// Called when an exception occured when reading or writing the display properties.
    /// </summary>
    /// <param name="ex">The exception that occured</param>
    private void OnException(Exception ex)
    {
      // Destroy the data model
      SetDataModel(null);

      // Dispose the display on a another thread because it can be blocking (e.g. display connection lost while using serial port)
      IDisplay currentDisplay = Display;
      // The display is captured before the task starts. The task is not awaited, so exceptions
      // from Dispose are not observed here. Display still refers to the disposed instance until a
      // new value is assigned.
      Task.Run(() => currentDisplay?.Dispose());

      Trace.WriteLine(string.Format("An error occurred within the display properties overview: {0}", ex));

      // The event bubbles, so ancestors can handle it through ConnectionError. Handlers run before
      // the views are switched below.
      RaiseEvent(new RoutedEventArgs(ConnectionErrorEvent));

      PropertiesView.Visibility = Visibility.Hidden;

      ConnectionFailureText.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// While an update is reported, the overlay sits above the items (ZIndex 1) and the items take
    /// no input.
    /// </summary>
    private void OnUpdating(bool isUpdating)
    {
      if (isUpdating)
      {
        UpdatingOverlayPresenter.Visibility = Visibility.Visible;
        PropertiesItemsControl.IsEnabled = false;
      }
      else
      {
        UpdatingOverlayPresenter.Visibility = Visibility.Hidden;
        PropertiesItemsControl.IsEnabled = true;
      }
    }
  }
}
