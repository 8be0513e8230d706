/*
 * Builds the full-screen mob picker, with a header strip on top and, below it, a list of mobs
 * bound to the view model's Mobsters collection. Tapping a row passes the selected item to the
 * view model's Select command. The page hides the status bar whenever it appears.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class ChooseMobsterPage : BaseView<ChooseMobsterViewModel>
    {
        public override string ID { get { return "choosemob"; } }

        public ChooseMobsterPage()
        {
            NavigationPage.SetHasNavigationBar( this, false );

            this.BackgroundColor = Colours.LightBackgroundForGamesPattern;

            var header = HeaderLayout( "Choose a Mob", Colours.Blue, "Close" );

            var mobList = new ListView
            {
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 140,
            };

            mobList.ItemTemplate = new DataTemplate( typeof( MobsterViewCell ) );
            mobList.SetBinding<ChooseMobsterViewModel>(ListView.ItemsSourceProperty, vm => vm.Mobsters );
            // Setting SelectedItem back to null raises ItemSelected again with a null item, and
            // this guard ignores it. Clearing the selection also lets the same row be tapped twice
            // in a row.
            mobList.ItemSelected += (sender, e) => {
                if( e.SelectedItem == null ) return;

                ViewModel.Select.Execute( e.SelectedItem );
                ((ListView)sender).SelectedItem = null;
            };

            var body = GamesPatternLayout();
            body.Children.Add(    header,      
                                Constraint.Constant( 0 ), 
                                Constraint.Constant( 0 ),
                                Constraint.RelativeToParent( (p) => { return p.Width; }));

            // The list is placed by proportion, not by the header's measured height. On a 600-high
            // page it starts at y 120 and is 480 tall.
            body.Children.Add(    mobList,
                                Constraint.RelativeToParent( (p) => { return 0; }), 
                                Constraint.RelativeToParent( (p) => { return p.Height * 0.20; }),
                                Constraint.RelativeToParent( (p) => { return p.Width; }),
                                Constraint.RelativeToParent( (p) => { return p.Height * 0.80; }));

            this.Content = body;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.Instance.Platform.SetStatusBarHidden( true );
        }
    }
}
