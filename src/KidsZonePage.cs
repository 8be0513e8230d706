/*
 * Lists the view model's children as UserViewCell rows beneath an optional banner on a
 * games-pattern background. Selecting a row runs NavigateToKidsProfile with that item. The list's
 * top and height are computed from the banner's visibility and height, so the list fills whatever
 * space the banner leaves. When ShowBanner is true on appearing, the banner gets one tap
 * recognizer bound to HideBanner and fades in.
 */
using System;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class KidsZonePage : BaseView<KidsZoneViewModel>
    {		
        readonly RelativeLayout bannerLayout;

        public override string ID {
            get {
                return "kidszone";
            }
        }

        public KidsZonePage () : base()
        {    
            Title = "Kids Zone";

            BackgroundColor = Colours.LightBackgroundForGamesPattern;

            var listView = new ListView()
            {
                BackgroundColor = Color.Transparent,
                RowHeight = 120,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate (typeof(UserViewCell))
            };
            listView.SetBinding (ListView.ItemsSourceProperty, (KidsZoneViewModel vm) => vm.Children);
            // Clearing SelectedItem lets the same row be chosen again and fires this handler a
            // second time with null.
            listView.ItemSelected += (sender, e) => {
                // Skips that second call caused by clearing the selection.
                if (e.SelectedItem == null) return;
                ViewModel.NavigateToKidsProfile.Execute(e.SelectedItem);
                ((ListView)sender).SelectedItem = null;
            };	

            bannerLayout = BannerLayout ("BannerText", "ShowBanner");

            var layout = GamesPatternLayout ();

            layout.Children.Add (bannerLayout,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent (p => p.Width)
            );

            layout.Children.Add (listView, 
                Constraint.RelativeToParent ((parent) => {
                    return 0;
                }),
                Constraint.RelativeToView (bannerLayout, (p, v) => {
                    return v.IsVisible
                        ?v.Height + 15
                        :0;
                }),
                Constraint.RelativeToParent ((parent) => {
                    return parent.Width;
                }),
                Constraint.RelativeToView (bannerLayout, (p, v) => {
                    return v.IsVisible
                        ?p.Height - v.Height - 15
                        :p.Height;
                })
            );

            layout.UpdateConstraints(listView);

            Content = layout;
        }

        protected override async void OnAppearing ()
        {
            base.OnAppearing ();
            if (ViewModel != null && ViewModel.ShowBanner)
            {
                // Prevents a second recognizer from being added each time the page reappears.
                if (bannerLayout.GestureRecognizers.None())
                {
                    bannerLayout.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            NumberOfTapsRequired = 1,
                            Command = ViewModel.HideBanner,
                        });
                }

                // Fades the banner to full opacity over 250 ms.
                await bannerLayout.FadeTo (1, 250);
            }
        }

    }
}
