/*
 * When the page appears, it sets a translucent black background and shows a centered, running
 * activity indicator as its only content. All of this is built in OnAppearing, not the
 * constructor, so the layout is rebuilt each time the page appears.
 */
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using XLabs.Caching;
using XLabs.Forms.Mvvm;
using XLabs.Platform.Device;
using XLabs.Platform.Services.Geolocation;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Flurl;

namespace MimeTro.Core
{
	public class LoadingPage : BaseView
	{
		public LoadingPage()
		{
		}

		protected override async void OnAppearing ()
		{
			base.OnAppearing ();

			// The integer overload takes channels from 0 to 255, so an alpha of 196 is about 77%
			// opaque.
			BackgroundColor = Color.FromRgba (0, 0, 0, 196);

			ActivityIndicator indicator = new ActivityIndicator { 

				IsRunning = true,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand

			};

		
			StackLayout mainLayout = new StackLayout { Children = { indicator } 
			};



		
			Content = mainLayout;
		}
	}
}
