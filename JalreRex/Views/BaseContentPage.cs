using System;
using Xamarin.Forms;
using JalreRex.Model;
using JalreRex.Shared;

namespace JalreRex.Views
{
	/// <summary>
	/// Base of the app's pages: the navigation bar shows when hasNavigationBar is set (Home has
	/// none), SetView puts the page's view under a busy indicator bound to IsBusy, and
	/// template_view shows the selected frame template.
	/// </summary>
	public class BaseContentPage : ContentPage
	{
		protected ContentView template_view;
		protected AppTimer timertest;

		public BaseContentPage(bool hasNavigationBar)
		{
			NavigationPage.SetHasNavigationBar(this, hasNavigationBar);
			template_view = new ContentView { IsVisible = false, InputTransparent = true };
		}

		public void SetView(View view)
		{
			var indicator = new ActivityIndicator { Color = CONSTANT.MAINCOLOR, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			indicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IsBusy), source: this));
			indicator.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IsBusy), source: this));
			var grid = new Grid();
			grid.Children.Add(view);
			grid.Children.Add(indicator);
			Content = grid;
		}

		/// <summary>
		/// Shows the selected template, or the last one when none is selected yet.
		/// </summary>
		public void InitializeFrameAnimation()
		{
			template_view = new ContentView { IsVisible = template_view.IsVisible, InputTransparent = true };
			if (JalreRexApp.TemplatePath == null || JalreRexApp.TemplateImages == null || JalreRexApp.TemplateImages.Count == 0)
				return;
			var idx = JalreRexApp.TemplatePath.IndexOf(JalreRexApp.SelectedTemplate);
			if (idx < 0 || idx >= JalreRexApp.TemplateImages.Count)
				idx = JalreRexApp.TemplateImages.Count - 1;
			template_view.Content = JalreRexApp.TemplateImages[idx];
		}
	}
}
