// Stand-in for MahApps.Metro's dialogs (MahApps.Metro.Controls.Dialogs): only the members the Diagnostics program
// calls. A dialog opens as a small window owned by the window of its context (the window itself, or the window whose
// DataContext it is), which stays disabled while the dialog is open, where MahApps draws an overlay inside a MetroWindow.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
	public enum MessageDialogStyle
	{
		Affirmative,
		AffirmativeAndNegative
	}

	public enum MessageDialogResult
	{
		Negative,
		Affirmative
	}

	public class MetroDialogSettings
	{
		public string AffirmativeButtonText { get; set; } = "OK";

		public string NegativeButtonText { get; set; } = "Cancel";

		public bool SuppressDefaultResources { get; set; }

		public ResourceDictionary CustomResourceDictionary { get; set; }

		public bool AnimateShow { get; set; } = true;
	}

	/// <summary>
	/// A custom dialog's content.
	/// </summary>
	public abstract class BaseMetroDialog : ContentControl
	{
		internal Window Host;

		protected BaseMetroDialog(Window owningWindow, MetroDialogSettings settings)
		{
			DialogSettings = settings ?? new MetroDialogSettings();
		}

		public string Title { get; set; }

		public MetroDialogSettings DialogSettings { get; }
	}

	public sealed class ProgressDialogController
	{
		private readonly Window _window;
		private readonly ProgressBar _bar;

		internal ProgressDialogController(Window window, ProgressBar bar)
		{
			_window = window;
			_bar = bar;
		}

		public void SetIndeterminate() => _bar.IsIndeterminate = true;

		public Task CloseAsync()
		{
			_window.Close();
			return Task.CompletedTask;
		}
	}

	public interface IDialogCoordinator
	{
		Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null);

		Task<ProgressDialogController> ShowProgressAsync(object context, string title, string message, bool isCancelable = false, MetroDialogSettings settings = null);

		Task ShowMetroDialogAsync(object context, BaseMetroDialog dialog, MetroDialogSettings settings = null);

		Task HideMetroDialogAsync(object context, BaseMetroDialog dialog, MetroDialogSettings settings = null);
	}

	public sealed class DialogCoordinator : IDialogCoordinator
	{
		public static readonly IDialogCoordinator Instance = new DialogCoordinator();

		public Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
		{
			settings = settings ?? new MetroDialogSettings();
			var result = new TaskCompletionSource<MessageDialogResult>();
			var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			var window = Open(context, title, new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap }, buttons);
			AddButton(buttons, settings.AffirmativeButtonText, () => result.TrySetResult(MessageDialogResult.Affirmative), window);
			if (style == MessageDialogStyle.AffirmativeAndNegative)
				AddButton(buttons, settings.NegativeButtonText, () => result.TrySetResult(MessageDialogResult.Negative), window);
			window.Closed += (sender, e) => result.TrySetResult(MessageDialogResult.Negative);
			return result.Task;
		}

		public Task<ProgressDialogController> ShowProgressAsync(object context, string title, string message, bool isCancelable = false, MetroDialogSettings settings = null)
		{
			var bar = new ProgressBar { Height = 16 };
			var window = Open(context, title, new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap }, bar);
			return Task.FromResult(new ProgressDialogController(window, bar));
		}

		public Task ShowMetroDialogAsync(object context, BaseMetroDialog dialog, MetroDialogSettings settings = null)
		{
			dialog.Host = Open(context, dialog.Title, dialog, null);
			return Task.CompletedTask;
		}

		public Task HideMetroDialogAsync(object context, BaseMetroDialog dialog, MetroDialogSettings settings = null)
		{
			if (dialog.Host?.Owner != FindWindow(context))
				throw new InvalidOperationException("The dialog is not shown in this context.");
			dialog.Host.Close();
			return Task.CompletedTask;
		}

		private static Window FindWindow(object context)
		{
			return context as Window
				?? Application.Current.Windows.OfType<Window>().FirstOrDefault(window => window.DataContext == context)
				?? throw new InvalidOperationException("Context is not registered: it is neither a window nor the DataContext of one.");
		}

		private static Window Open(object context, string title, UIElement content, UIElement footer)
		{
			var owner = FindWindow(context);
			var panel = new StackPanel { Margin = new Thickness(16) };
			panel.Children.Add(content);
			if (footer != null)
				panel.Children.Add(footer);

			var window = new Window
			{
				Owner = owner,
				Title = title,
				Content = panel,
				Width = 480,
				SizeToContent = SizeToContent.Height,
				ResizeMode = ResizeMode.NoResize,
				ShowInTaskbar = false,
				WindowStartupLocation = WindowStartupLocation.CenterOwner
			};
			// The program's CustomResourceDictionary is the application's resources, which reach this window anyway.

			owner.IsEnabled = false;
			window.Closed += (sender, e) => owner.IsEnabled = true;
			window.Show();
			return window;
		}

		private static void AddButton(Panel buttons, string text, Action pressed, Window window)
		{
			var button = new Button { Content = text, Margin = new Thickness(8, 12, 0, 0), Padding = new Thickness(12, 4, 12, 4) };
			button.Click += (sender, e) =>
			{
				pressed();
				window.Close();
			};
			buttons.Children.Add(button);
		}
	}
}
