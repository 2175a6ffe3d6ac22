// Stand-in for the Android device (not the real platform): the host part of the Android stand-in.
// It runs one UI thread with a message queue and a SynchronizationContext, keeps the activity stack
// with its lifecycle, the running services, the open dialogs, and the toasts, notifications and
// opened URLs, and it offers the user's actions (tap, type, pick, ...) that the device console and
// the tests drive.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class Host
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread thr_ui;
        static int int_pending;
        static DateTime dt_last_work = DateTime.UtcNow;
        static readonly Dictionary<Type, Service> dic_services = new Dictionary<Type, Service>();
        static int int_start_id;

        public static string FilesDir { get; private set; }
        public static Assembly AppAssembly { get; private set; }
        /// <summary>The activity stack, bottom first. Touched on the UI thread only.</summary>
        public static readonly List<Activity> Stack = new List<Activity>();
        /// <summary>Dialogs showing, the newest last. Touched on the UI thread only.</summary>
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static readonly ConcurrentQueue<string> Toasts = new ConcurrentQueue<string>();
        public static readonly ConcurrentQueue<string> OpenedUrls = new ConcurrentQueue<string>();
        public static readonly ConcurrentDictionary<int, Notification> Notifications = new ConcurrentDictionary<int, Notification>();
        public static readonly ConcurrentQueue<string> Posted = new ConcurrentQueue<string>();
        public static readonly ConcurrentQueue<Exception> Crashes = new ConcurrentQueue<Exception>();
        internal static readonly NotificationManager NotificationManager = new NotificationManager();

        public static Activity Top => Stack.LastOrDefault();
        public static Dialog TopDialog => Dialogs.LastOrDefault();
        public static bool IsUiThread => Thread.CurrentThread == thr_ui;

        #region UI thread
        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
        }

        static void EnsureStarted()
        {
            lock (queue)
            {
                if (thr_ui != null) return;
                // The UI thread is a background thread, so it does not keep the process alive the
                // way a device's main looper keeps an app running.
                thr_ui = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new UiContext());
                    foreach (Action act in queue.GetConsumingEnumerable())
                    {
                        AppCode(act);
                        dt_last_work = DateTime.UtcNow;
                        Interlocked.Decrement(ref int_pending);
                    }
                }) { IsBackground = true, Name = "main" };
                thr_ui.Start();
            }
        }

        /// <summary>Queues work for the UI thread, as a Handler post does.</summary>
        public static void Post(Action act)
        {
            EnsureStarted();
            Interlocked.Increment(ref int_pending);
            queue.Add(act);
        }

        /// <summary>Runs on the UI thread now, or posts from another thread.</summary>
        internal static void RunOrPost(Action act)
        {
            if (IsUiThread) act(); else Post(act);
        }

        /// <summary>Runs on the UI thread and waits for the result; exceptions come back to the caller.</summary>
        public static T Run<T>(Func<T> func)
        {
            if (IsUiThread) return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw error;
            return result;
        }

        public static void Run(Action act) => Run(() => { act(); return 0; });

        /// <summary>Waits until the UI queue has been empty for quiet_ms and no progress dialog shows.</summary>
        public static bool WaitIdle(int quiet_ms = 1000, int limit_ms = 60000)
        {
            DateTime dt_limit = DateTime.UtcNow.AddMilliseconds(limit_ms);
            while (DateTime.UtcNow < dt_limit)
            {
                if (Volatile.Read(ref int_pending) == 0 && (DateTime.UtcNow - dt_last_work).TotalMilliseconds >= quiet_ms
                    && !Run(() => Dialogs.Any(d => d is ProgressDialog)))
                    return true;
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>Checks the condition on the UI thread until it holds or the limit passes.</summary>
        public static bool WaitFor(Func<bool> condition, int limit_ms = 60000)
        {
            DateTime dt_limit = DateTime.UtcNow.AddMilliseconds(limit_ms);
            while (!Run(condition))
            {
                if (DateTime.UtcNow > dt_limit) return false;
                Thread.Sleep(20);
            }
            return true;
        }
        #endregion

        #region Start and lifecycle
        /// <summary>Starts the app's MainLauncher activity with the given data folder.</summary>
        public static void Launch(Assembly app, string files_dir)
        {
            Type launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Start(launcher, files_dir);
        }

        /// <summary>Starts one activity of the app as the launcher would.</summary>
        public static void Start(Type activity, string files_dir)
        {
            AppAssembly = activity.Assembly;
            Directory.CreateDirectory(files_dir);
            FilesDir = Path.GetFullPath(files_dir);
            Post(() => StartActivity(null, new Intent(null, activity), -1));
        }

        /// <summary>Ends every activity and service and clears what the device shows, for a fresh start.</summary>
        public static void Reset()
        {
            Run(() =>
            {
                while (Top != null) Finish(Top);
                Dialogs.Clear();
                foreach (Service svc in dic_services.Values) svc.OnDestroy();
                dic_services.Clear();
            });
            Toasts.Clear(); OpenedUrls.Clear(); Posted.Clear(); Notifications.Clear(); Crashes.Clear();
        }

        internal static void StartActivity(Activity from, Intent intent, int request_code)
        {
            if (intent.Component == null)
            {
                string str_scheme = intent.Data?.Scheme;
                // Only a VIEW intent with an http or https Uri is answered, and no browser
                // activity joins the stack because the Uri is only recorded in OpenedUrls. Any
                // other implicit intent throws at once, as it does on a device when nothing can
                // handle it.
                if (intent.Action == Intent.ActionView && (str_scheme == "http" || str_scheme == "https"))
                {
                    OpenedUrls.Enqueue(intent.Data.ToString());
                    return;
                }
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }
            Post(() =>
            {
                var act = (Activity)Activator.CreateInstance(intent.Component);
                act.Intent = intent;
                if (request_code >= 0 && from != null)
                {
                    act.result_to = from;
                    act.request_code = request_code;
                }
                else if (from != null && intent.Flags.HasFlag(ActivityFlags.ForwardResult))
                {
                    act.result_to = from.result_to;
                    act.request_code = from.request_code;
                    from.result_to = null;
                }
                Activity prev = Top;
                if (prev != null && prev.state == Activity.State.Resumed) prev.PerformPause();
                Stack.Add(act);
                act.PerformCreate();
                act.PerformStart();
                Resume(act);
                if (prev != null && prev.state == Activity.State.Paused) prev.PerformStop();
            });
        }

        static void Resume(Activity act)
        {
            foreach (Action deliver in act.pending_results.ToList()) deliver();
            act.pending_results.Clear();
            act.PerformResume();
            // The options menu is built once, on the first resume, and never rebuilt, because this
            // stub's Activity has no InvalidateOptionsMenu to ask for another OnCreateOptionsMenu
            // call.
            if (act.menu == null && act.state == Activity.State.Resumed)
            {
                act.menu = new Menu();
                act.OnCreateOptionsMenu(act.menu);
            }
        }

        internal static void Finish(Activity act)
        {
            if (!Stack.Contains(act)) return;
            bool boo_was_top = Top == act;
            if (act.state == Activity.State.Resumed) act.PerformPause();
            Stack.Remove(act);
            Dialogs.RemoveAll(d => d.owner == act);
            Activity target = act.result_to;
            if (target != null)
            {
                int int_code = act.request_code;
                Result res = act.result_code;
                Intent data = act.result_data;
                target.pending_results.Add(() => target.PerformActivityResult(int_code, res, data));
            }
            if (boo_was_top && Top != null)
            {
                Activity uncovered = Top;
                if (uncovered.state == Activity.State.Stopped)
                {
                    uncovered.PerformRestart();
                    uncovered.PerformStart();
                }
                Resume(uncovered);
            }
            if (act.state == Activity.State.Paused) act.PerformStop();
            act.PerformDestroy();
        }

        internal static void StartService(Context context, Intent intent)
        {
            Post(() =>
            {
                // Context and Service in this stub have no way to stop a service, so a service is
                // created only on its first start and then kept until Reset destroys it.
                if (!dic_services.TryGetValue(intent.Component, out Service svc))
                {
                    svc = (Service)Activator.CreateInstance(intent.Component);
                    dic_services[intent.Component] = svc;
                    svc.OnCreate();
                }
                svc.OnStartCommand(intent, 0, ++int_start_id);
            });
        }
        #endregion

        #region Resources
        /// <summary>The app's Resource class, named by its ResourceDesigner attribute.</summary>
        static Type ResourceClass(string str_kind)
        {
            var attr = AppAssembly.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
            return AppAssembly.GetType(attr.FullName + "+" + str_kind);
        }

        internal static string ResourceName(string str_kind, int int_id) =>
            ResourceClass(str_kind)?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == int_id)?.Name;

        internal static int ResourceId(string str_kind, string str_name) =>
            (int)(ResourceClass(str_kind)?.GetField(str_name)?.GetRawConstantValue() ?? 0);

        /// <summary>The app's resource file, such as Resources/layout/NAME.xml.</summary>
        internal static XElement ResourceXml(string str_kind, int int_id)
        {
            // Resources are not compiled as on a device. The id is turned back into its constant's
            // name through the Resource class, and the raw XML file of that name is read from the
            // Resources folder beside the assembly on every call.
            string str_name = ResourceName(str_kind, int_id) ?? throw new ArgumentException("No " + str_kind + " resource " + int_id);
            string str_folder = Path.Combine(Path.GetDirectoryName(AppAssembly.Location), "Resources", str_kind.ToLowerInvariant());
            return XElement.Load(Path.Combine(str_folder, str_name + ".xml"));
        }

        /// <summary>
        /// The manifest is read from disk anew on each access rather than taken from an installed
        /// package.
        /// </summary>
        internal static XElement Manifest => XElement.Load(Path.Combine(Path.GetDirectoryName(AppAssembly.Location), "AndroidManifest.xml"));
        #endregion

        #region User actions
        /// <summary>A user action the device cannot carry out, such as a tap on a view that is not shown.</summary>
        public class CommandException : ArgumentException
        {
            public CommandException(string message) : base(message) { }
        }

        /// <summary>Runs the app's code for a user action; what it throws crashes the app, as on a device.</summary>
        static void AppCode(Action act)
        {
            // An exception from app code is recorded in Crashes and printed, and the UI thread
            // goes on with the next queued action, whereas on a device an unhandled exception ends
            // the app's process.
            try { act(); }
            catch (Exception e) { Crashes.Enqueue(e); Console.Error.WriteLine("App crashed: " + e); }
        }

        static T Find<T>(string str_id) where T : View
        {
            if (TopDialog != null) throw new CommandException("A dialog is open");
            View view = Top?.FindViewByName(str_id) ?? throw new CommandException("No view " + str_id + " on this screen");
            for (View v = view; v != null; v = v.Parent)
            {
                if (v.Visibility != ViewStates.Visible || (v.Parent is ViewFlipper f && f.CurrentView != v))
                    throw new CommandException(str_id + " is not shown");
            }
            return view as T ?? throw new CommandException(str_id + " is not a " + typeof(T).Name);
        }

        public static void Tap(string str_id) => Run(() =>
        {
            View view = Find<View>(str_id);
            // A tap on a disabled view fails here with a CommandException, whereas on a device it
            // does nothing.
            if (!view.Enabled) throw new CommandException(str_id + " is disabled");
            AppCode(() => view.PerformClick());
        });

        public static void TypeText(string str_id, string str_text) => Run(() =>
        {
            TextView view = Find<TextView>(str_id);
            AppCode(() =>
            {
                view.RequestFocus();
                view.Text = str_text;
            });
        });

        public static void Toggle(string str_id) => Run(() =>
        {
            CompoundButton view = Find<CompoundButton>(str_id);
            AppCode(view.Toggle);
        });

        public static void Pick(string str_id, int int_position) => Run(() =>
        {
            AdapterView view = Find<AdapterView>(str_id);
            if (int_position < 0 || int_position >= view.Count) throw new CommandException("No row " + int_position);
            AppCode(() =>
            {
                if (view is Spinner spinner) spinner.SetSelection(int_position);
                else view.PerformItemClick(int_position);
            });
        });

        public static void Scroll(string str_id) => Run(() =>
        {
            AbsListView view = Find<AbsListView>(str_id);
            AppCode(view.ScrollToEnd);
        });

        public static void Menu(string str_id) => Run(() =>
        {
            Activity act = Top;
            IMenuItem item = str_id == "home"
                ? (act is Android.Support.V7.App.AppCompatActivity c && c.SupportActionBar?.boo_home_as_up == true ? new MenuItem(Android.Resource.Id.Home, "home", "Up") : null)
                : act?.menu?.items.FirstOrDefault(i => i.str_name == str_id);
            if (item == null) throw new CommandException("No menu item " + str_id);
            AppCode(() => act.OnOptionsItemSelected(item));
        });

        public static void Back() => Run(() => AppCode(() =>
        {
            Dialog dialog = TopDialog;
            if (dialog != null)
            {
                if (dialog.boo_cancelable) dialog.Dismiss();
            }
            else Top?.OnBackPressed();
        }));

        public static void Press(string str_label) => Run(() =>
        {
            Dialog dialog = TopDialog ?? throw new CommandException("No dialog is open");
            var button = dialog.buttons.FirstOrDefault(b => string.Equals(b.Item1, str_label, StringComparison.OrdinalIgnoreCase));
            if (button.Item1 == null) throw new CommandException("No button " + str_label);
            AppCode(() => button.Item2?.Invoke(dialog, new DialogClickEventArgs(button.Item3)));
            dialog.Dismiss();
        });
        #endregion

        #region Screen
        /// <summary>What the device shows now, plus the toasts, notifications and URLs since the last call.</summary>
        public static string Screen() => Run(() =>
        {
            var sb = new StringBuilder();
            Activity act = Top;
            sb.AppendLine("== " + (act == null ? "(no activity: the app is closed)" : act.GetType().Name) + " ==");
            if (act?.content != null) Describe(act.content, sb, "  ");
            foreach (Dialog dialog in Dialogs)
            {
                sb.AppendLine("[dialog] " + dialog.str_title);
                if (!string.IsNullOrEmpty(dialog.str_message)) sb.AppendLine("  " + dialog.str_message.Replace("\n", "\n  "));
                if (dialog.buttons.Count > 0) sb.AppendLine("  buttons: " + string.Join(" ", dialog.buttons.Select(b => "[" + b.Item1 + "]")));
            }
            while (Toasts.TryDequeue(out string str_toast)) sb.AppendLine("[toast] " + str_toast);
            while (Posted.TryDequeue(out string str_note)) sb.AppendLine("[notification] " + str_note);
            while (OpenedUrls.TryDequeue(out string str_url)) sb.AppendLine("[opened url] " + str_url);
            while (Crashes.TryDequeue(out Exception e)) sb.AppendLine("[crash] " + e.GetType().Name + ": " + e.Message);
            return sb.ToString();
        });

        static void Describe(View view, StringBuilder sb, string str_indent)
        {
            if (view.IdName == null && (view is LinearLayout || view is RelativeLayout))
            {
                foreach (View child in ((ViewGroup)view).children) Describe(child, sb, str_indent);
                return;
            }
            string str_line = view.IdName == null ? view.GetType().Name : view.IdName + " " + view.GetType().Name;
            string str_state = view.Describe();
            if (str_state != "") str_line += " " + str_state;
            if (view.Visibility != ViewStates.Visible) str_line += " (" + view.Visibility.ToString().ToLowerInvariant() + ")";
            if (!view.Enabled) str_line += " (disabled)";
            sb.AppendLine(str_indent + str_line);
            if (view.Visibility == ViewStates.Gone) return;
            if (view is AdapterView list && !(view is Spinner))
                for (int i = 0; i < list.Count; i++) sb.AppendLine(str_indent + "  " + i + ": " + list.RowText(i));
            if (view is ViewGroup group)
                foreach (View child in group.children)
                    if (!(view is ViewFlipper f) || f.CurrentView == child) Describe(child, sb, str_indent + "  ");
        }
        #endregion
    }
}
