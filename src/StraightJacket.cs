using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace MimeTro.Core
{
    public class StraightJacket
    {
        /// <summary>
        /// Command interceptor (no extra parameter passed).
        /// </summary>
        public static Command PrimaryUIAction(Action action) {
            return new Command (() => {
                if (!BeginPrimaryUIAction ()) {
                    return;
                }
                try { action.Invoke (); } catch { EndPrimaryUIAction (); throw; }
                EndPrimaryUIAction ();
            });
        }

        /// <summary>
        /// Command interceptor (with extra parameter).
        /// </summary>
        public static Command<T> PrimaryUIAction<T>(Action<T> action) {
            return new Command<T> ((T obj) => {
                if (!BeginPrimaryUIAction ()) {
                    return;
                }
                try { action.Invoke (obj); } catch { EndPrimaryUIAction (); throw; }
                EndPrimaryUIAction ();
            });
        }

        /// <summary>
        /// Async Command interceptor
        /// </summary>
        /// <param name="suppressIsBusy">The jacket never sets a view model's IsBusy, so there is nothing to suppress.</param>
        public static Command PrimaryUIAction(Func<Task> action, bool showWaiting = false, bool suppressIsBusy = false) {
            return new Command (async () => {
                if ( !BeginPrimaryUIAction () ) {
                    return;
                }
                if (showWaiting) {
                    await ShowLoading ();
                }

                try { await action.Invoke(); } catch { EndPrimaryUIAction (); throw; }

                if (showWaiting) {
                    await EndLoading ();
                }

                EndPrimaryUIAction ();
            });
        }

        /// <summary>
        /// Async Command interceptor (with extra parameter)
        /// </summary>
        /// <param name="suppressIsBusy">The jacket never sets a view model's IsBusy, so there is nothing to suppress.</param>
        public static Command<T> PrimaryUIAction<T>(Func<T, Task> action, bool showWaiting = false, bool suppressIsBusy = false) {
            return new Command<T> (async (T obj) => {
                if ( !BeginPrimaryUIAction () ) {
                    return;
                }
                if (showWaiting) {
                    await ShowLoading ();
                }

                try { await action.Invoke(obj); } catch { EndPrimaryUIAction (); throw; }

                if (showWaiting) {
                    await EndLoading ();
                }
            
                EndPrimaryUIAction ();
            });
        }

        /// <summary>
        /// Async Command interceptor for commands that can be run multiple times.
        /// </summary>
        public static Command PrimaryUIAction(Func<Task> action, Func<bool> canExecute) {
            return new Command (async () => {
                if ( !BeginPrimaryUIAction () ) {
                    return;
                }

                try { await action.Invoke (); } catch { EndPrimaryUIAction (); throw; }
                EndPrimaryUIAction ();
            }, canExecute);
        }

        /// <summary>
        /// Async Command interceptor for commands that can be run multiple times.
        /// </summary>
        public static Command<T> PrimaryUIAction<T>(Func<T, Task> action, Func<T, bool> canExecute) {
            return new Command<T> (async (T obj) => {
                if ( !BeginPrimaryUIAction () ) {
                    return;
                }
                try { await action.Invoke (obj); } catch { EndPrimaryUIAction (); throw; }
                EndPrimaryUIAction ();
            }, canExecute);
        }

        // We use this to introduce a small delay between screens
        private static long busy = 0;

        private static object monitor = new object ();

        private static bool BeginPrimaryUIAction() {

            lock (monitor) {
                
                long now = DateTime.Now.Ticks;

                if (busy > (now - (5000 * TimeSpan.TicksPerMillisecond))) {
                    return false;
                }

                busy = now;
            }

            return true;
        }

        private static LoadingPage loadingPage;

        public static async Task ShowLoading() {
        }

        public static async Task EndLoading() {
            await Task.Delay(250);
        }

        private static void EndPrimaryUIAction() {
            lock (monitor) {
                busy = 0;
            }
        }
    }
}
