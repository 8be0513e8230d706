/*
 * Gives the mob picker a list built from the account manager's mobsters and two commands wrapped
 * by StraightJacket.PrimaryUIAction. Closing sets the app to the Ready state, leaves the modal
 * page and switches the main page. Selecting an inactive mob asks the manager to switch before
 * going back to the main page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class ChooseMobsterViewModel : BaseViewModel
    {
        readonly IAccountManager manager;

        public ChooseMobsterViewModel( IAccountManager manager )
        {
            this.manager = manager;

            // The mapped list is built once here, so mobsters the manager gains later do not show
            // up in this collection.
            var items = this.manager.Mobsters.Select
                (
                    x => x.ToMobster()
                ).ToList();

            Mobsters = new ObservableCollection<MobsterItemModel>( items );

            Close = StraightJacket.PrimaryUIAction(async () => { await CloseAsync(); }, false);
            Select = StraightJacket.PrimaryUIAction<MobsterItemModel>(async (MobsterItemModel item) => { await SelectAsync(item);  }, false);
        }

        public Command Close { get; private set; }

        public Command Select { get; private set; }

        public ObservableCollection<MobsterItemModel> Mobsters { get; private set; }

        async Task CloseAsync()
        {
            await AppContext.Current.ChangeState( AppContextState.Ready );
            await Navigation.PopModalAsync( false );
            App.Instance.SwitchMainPage();
        }

        async Task SelectAsync( MobsterItemModel item )
        {
            // A mob that is already active skips the switch and goes straight to the Ready state
            // and the main page.
            if( !item.IsActive )
            {
                await StraightJacket.ShowLoading();

                await AppContext.Current.ChangeState( AppContextState.ChangeMobster );
                // If the switch fails, the loading overlay is ended and an alert is shown. The
                // method then returns before the Ready state change and page switch below.
                if( !( await this.manager.ChangeMobster( item.MobsterID ) ) )
                {
                    await StraightJacket.EndLoading();

                    await App.Instance.Navigation.DisplayAlert( "", "I'm sorry. I'm afraid I can't do that.", "OK" );
                    return;
                }
            }

            await AppContext.Current.ChangeState( AppContextState.Ready );
            App.Instance.SwitchMainPage();
        }
    }
}
