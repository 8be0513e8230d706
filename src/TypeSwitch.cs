/*
 * Runs the first matching action from a list of type cases. Case builds a case for one target type
 * and Default builds one that matches anything. Switch walks the cases in order against a Type and
 * stops at the first hit. Do rewraps the cases so their actions get the original object instead of
 * its Type.
 */
using System;
using System.Reflection;

namespace MimeTro.Core {
    /// <summary>
    /// Handy class for performing a type switch
    /// </summary>
    public static class TypeSwitch {

        public class CaseInfo {
            public bool IsDefault { get; set; }
            public Type Target { get; set; }
            public Action<object> Action { get; set; }
        }

        /// <summary>
        /// A null source throws on GetType before any case runs.
        /// </summary>
        public static void Do(object source, params CaseInfo[] cases) {
            Switch (source.GetType (), Array.ConvertAll (cases, c => new CaseInfo { IsDefault = c.IsDefault, Target = c.Target, Action = x => c.Action (source) }));
        }

        /// <summary>
        /// Performs a type switch, seeing what code to run based on what type the target is
        /// Example: TypeSwitch.Switch (view.GetType(), TypeSwitch.Case<UIControl> (() => Console.WriteLine ("uicontrol ")));
        /// </summary>
        public static void Switch(this Type source, params CaseInfo[] cases) {

            var type = source.GetTypeInfo ();
            foreach (var entry in cases) {
                // A Default case matches anything, so one placed before other cases ends the
                // switch there. If nothing matches, no action runs.
                if( entry.IsDefault || entry.Target.GetTypeInfo().IsAssignableFrom(type)) {
                    entry.Action (source);
                    break;
                }
            }
        }

        public static CaseInfo Case<T>(Action action) {
            return new CaseInfo() {
                Action = x => action (),
                Target = typeof(T)
            };
        }

        /// <summary>
        /// The cast receives whatever the switch passes: the Type itself from Switch, or the
        /// original object from Do.
        /// </summary>
        public static CaseInfo Case<T>(Action<T> action) {
            return new CaseInfo() {
                Action = x => action ((T)x),
                Target = typeof(T)
            };
        }

        public static CaseInfo Default(Action action) {
            return new CaseInfo() {
                Action = x => action (),
                IsDefault = true
            };
        }
    }
}
