/*
 * Gives derived pages a helper that builds a button which, on each click, creates the page for a
 * view model type and pushes it modally.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace MimeTro.Core
{
	public abstract class BaseContentPage : ContentPage
	{
		protected Button PushModalButton<TViewModel>(string text) where TViewModel : class
		{
			var button = new Button
			{ 
				Text = text, 
			};

			button.Clicked += async (sender, e) =>
			{ 
				var page = ViewFactory.CreatePage (typeof(TViewModel), null) as Page; 
				await this.Navigation.PushModalAsync(page); 
			}; 

			return button;
		}
	}
}
