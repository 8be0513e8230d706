using System;
using Xamarin.Forms;

using Newtonsoft.Json;


namespace MimeTro.Core
{
    /// <summary>
    /// Lists members in a bound list, opens a profile when a row is selected, and shows a hint
    /// overlay that can fade in and run the add-user command when tapped.
    /// </summary>
    public class OurMobPage : BaseView<OurMobViewModel>
    {
        /// <summary>
        /// Kept as a field so OnAppearing and OnDisappearing can attach the hint's tap gesture and
        /// reset its opacity.
        /// </summary>
        readonly RelativeLayout hintLayout;
        public override string ID
        {
            get { return "ourmob"; }
        }
        public OurMobPage()
        {
            Title = "Our Mob";
            BackgroundColor = Colours.LightBackgroundForGamesPattern;
            var addUserToolBarItem = new ToolbarItem() { Icon = "add.png" };
            addUserToolBarItem.SetBinding<OurMobViewModel>(MenuItem.CommandProperty, vm => vm.AddUser);
            ToolbarItems.Add(addUserToolBarItem);

            var theListView = new ListView
            {
                BackgroundColor = Color.Transparent,
                RowHeight = 130,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(typeof(UserViewCell)),
            };
            theListView.SetBinding<OurMobViewModel>(ListView.ItemsSourceProperty, vm => vm.Members);

            theListView.ItemSelected += (sender, e) =>
            {
                // Setting SelectedItem to null below raises ItemSelected again with a null item,
                // and this guard stops that second event from navigating.
                if (e.SelectedItem == null) return;
                ViewModel.NavigateToProfile.Execute(e.SelectedItem);
                ((ListView)sender).SelectedItem = null;
            };

            var mainView = GamesPatternLayout();
            // The list fills the whole layout, and the hint is added after it so it draws on top.
            mainView.Children.Add(theListView, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height));
            hintLayout = OnboardingHintLayout ("HintText", "ShowHint", false);

            mainView.Children.Add(hintLayout,
               Constraint.RelativeToParent((p) =>
               {
                   // This places the hint's right edge 10 units from the parent's right edge, so
                   // with a 400-wide parent and a 200-wide hint, x = 400 - 200 - 10 = 190.
                   return p.Width - hintLayout.Width - 10;
               }),
               Constraint.RelativeToParent((p) =>
               {
                   return 0;
               }),

               Constraint.RelativeToParent((p) =>
               {
                   return p.Width * .5;
               }), Constraint.RelativeToParent((p) =>
              {
                  return 100;
              }));
            mainView.UpdateConstraints(hintLayout);

            Content = mainView;

        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The hint fades in only when the view model asks for it and the toolbar holds an
            // item.
            if (ViewModel.ShowHint && ToolbarItems.Count > 0)
            {
                // This check stops repeated appearances from adding duplicate tap handlers.
                if (hintLayout.GestureRecognizers.None())
                {
                    hintLayout.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1,

                        Command = ViewModel.AddUser,
                    });
                }
                await hintLayout.FadeTo(1, 250);

            }

        }
        protected override void OnDisappearing()
        {
            // Resetting the opacity lets the hint fade in again the next time the page appears.
            hintLayout.Opacity = 0;
            base.OnDisappearing();
        }
    }
}
