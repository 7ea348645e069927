using System;
using System.Windows;
using Saitek.CustomArgs;

namespace RATX3.Views
{
	/// <summary>
	/// The pages listen to the host's language and the interface's model type only while they are
	/// shown, so a closed page is let go; each time a page is shown it catches up on both.
	/// </summary>
	internal static class PageEvents
	{
		public static void ListenWhileShown(FrameworkElement page, Action<NoArgs> languageChanged, EventHandler typeIdChanged)
		{
			page.Loaded += (sender, args) =>
			{
				Saitek.ProfileEvents.EventsInstance.Events.LanguageChanged.Register(languageChanged);
				RatX3Interface.Instance.TypeIdChanged += typeIdChanged;
				languageChanged(null);
				typeIdChanged?.Invoke(page, EventArgs.Empty);
			};
			page.Unloaded += (sender, args) =>
			{
				Saitek.ProfileEvents.EventsInstance.Events.LanguageChanged.Unregister(languageChanged);
				RatX3Interface.Instance.TypeIdChanged -= typeIdChanged;
			};
		}
	}
}
