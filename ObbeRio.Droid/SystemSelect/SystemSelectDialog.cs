/*
 * Shows the licensed systems in a list dialog where a row either selects a system or toggles which
 * license is the default. NewInstance stores the SystemList as JSON in the fragment's arguments;
 * OnCreateDialog builds the view around an empty adapter, and OnCreateView then fills that adapter
 * from the arguments, so it relies on the adapter already existing. The adapter handles row clicks
 * itself, updates its own default highlight, wraps the chosen system in an HsmSystem and raises
 * ItemClick. The dialog listens only while resumed and forwards each click to the listener, and
 * IsListenerDone keeps a selection from also being reported as a cancel.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using ObbeRio.Model.Systems;
using ObbeRio.Util;
using Newtonsoft.Json;
using Android.Support.V7.Widget;
using Android.Support.Design.Widget;

namespace ObbeRio.Droid.SystemSelect
{
    /// <summary>
    /// RecyclerView adapter over the system list that raises ItemClick with the clicked system
    /// attached.
    /// </summary>
    class BrowseSystemsAdapter : RecyclerView.Adapter
    {
        List<BravoBexSystem> Systems;
        /// <summary>
        /// License of the default system; an empty string means no default.
        /// </summary>
        string DefaultSystem;

        public event EventHandler<SystemListClickEventArgs> ItemClick;

        public override int ItemCount => Systems.Count;

        public BrowseSystemsAdapter(List<BravoBexSystem> systems, string defaultSystem)
        {
            Systems = systems;
            DefaultSystem = defaultSystem;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.system_list_row, parent, false);
            // Each holder is handed OnSystemClick as its click callback, so every row reports back
            // through this adapter.
            return new SystemViewHolder(itemView, OnSystemClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var system = Systems[position];

            SystemViewHolder vh = holder as SystemViewHolder;

            vh.SystemName.Text = system.FriendlyName;
            vh.LicenseId.Text = system.License;

            // A filled heart marks the row whose license matches DefaultSystem, and an outlined
            // heart marks every other row.
            if (system.License == DefaultSystem)
                vh.Default.SetImageResource(Resource.Drawable.ic_favorite_deep_orange_500_36dp);
            else
                vh.Default.SetImageResource(Resource.Drawable.ic_favorite_border_deep_orange_500_36dp);
        }

        public void SetAllSystems(List<BravoBexSystem> systems, string defaultSystem)
        {
            Systems = systems;
            DefaultSystem = defaultSystem;
            // Rebinds every row so names and hearts match the new list and default.
            NotifyDataSetChanged();
        }

        void OnSystemClick(SystemListClickEventArgs args)
        {
            if (!args.IsSelectingSystem)
            {
                // Toggling the current default clears it, and any other license becomes the new
                // default: with default "A", toggling "A" gives "", and toggling "B" gives "B".
                DefaultSystem = DefaultSystem == args.License ? "" : args.License;
                NotifyDataSetChanged();
            }

            // The system is looked up by license and attached for both kinds of click.
            var selectedSystem = Systems.Find(s => s.License == args.License);
            args.System = new HsmSystem(selectedSystem);
            ItemClick?.Invoke(this, args);
        }
    }

    public class SystemSelectDialog : AppCompatDialogFragment
    {
        /// <summary>
        /// Argument bundle keys shared by NewInstance and OnCreateView.
        /// </summary>
        const string KEY_SYSTEM_LIST = "KEY_SYSTEM_LIST";
        const string KEY_DEFAULT_SYSTEM = "KEY_DEFAULT_SYSTEM";

        public interface ISystemSelectDialogListener
        {
            void OnSelectSystem(HsmSystem system);
            void OnToggleDefaultSystem(string systemLicense);
            void OnCancelSystemSelect();
        }

        RecyclerView Recycler;
        BrowseSystemsAdapter Adapter;

        int LayoutResource => Resource.Layout.select_system;

        SystemList Systems;
        string DefaultSystem;

        ISystemSelectDialogListener listener;
        // A dialog the system recreated has no listener handed to it: its activity listens
        public ISystemSelectDialogListener Listener { get => listener ?? Activity as ISystemSelectDialogListener; set => listener = value; }

        // The listener hears once how the dialog ended: a selection, or one cancel
        bool IsListenerDone;

        /// <summary>
        /// With no arguments bundle, OnCreateView skips filling the adapter and the list stays
        /// empty.
        /// </summary>
        public static SystemSelectDialog NewInstance(ISystemSelectDialogListener listener)
        {
            return new SystemSelectDialog
            {
                Listener = listener
            };
        }

        public static SystemSelectDialog NewInstance(ISystemSelectDialogListener listener, SystemList systemList, string defaultSystem)
        {
            var dialog = new SystemSelectDialog
            {
                Listener = listener
            };
            // The list is stored as a JSON string because the bundle holds strings, and the
            // arguments are kept when the system recreates the fragment.
            var systemsSerialized = JsonConvert.SerializeObject(systemList);
            var bundle = new Bundle();
            bundle.PutString(KEY_SYSTEM_LIST, systemsSerialized);
            bundle.PutString(KEY_DEFAULT_SYSTEM, defaultSystem);
            dialog.Arguments = bundle;
            return (dialog);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = new Android.Support.V7.App.AlertDialog.Builder(Activity);

            var factory = Activity.LayoutInflater;

            var view = factory.Inflate(LayoutResource, null);
            // Starts empty; OnCreateView fills it from the arguments.
            Adapter = new BrowseSystemsAdapter(new List<BravoBexSystem>(), "");
            Recycler = view.FindViewById<RecyclerView>(Resource.Id.system_list);

            RecyclerView.LayoutManager layoutManager = new LinearLayoutManager(Android.App.Application.Context);
            Recycler.HasFixedSize = true;
            Recycler.SetLayoutManager(layoutManager);
            Recycler.SetAdapter(Adapter);

            dialog.SetTitle("Select a system");
            dialog.SetView(view);

            return dialog.Create();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var args = Arguments;

            if (args != null)
            {
                try
                {
                    Systems = JsonConvert.DeserializeObject<SystemList>(args.GetString(KEY_SYSTEM_LIST));
                    DefaultSystem = args.GetString(KEY_DEFAULT_SYSTEM);
                    Adapter.SetAllSystems(Systems.Systems, DefaultSystem);
                }
                catch (Exception e)
                {
                    HsLog.Log(this, e.Source);
                    throw;
                }
            }

            // The base returns no view, so the dialog shows the view set on the AlertDialog in
            // OnCreateDialog.
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Subscribing in OnResume and removing in OnPause keeps one handler attached while
            // visible and stops clicks from reaching the listener while paused.
            Adapter.ItemClick += OnListItemClick;
        }

        public override void OnPause()
        {
            base.OnPause();
            Adapter.ItemClick -= OnListItemClick;
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            CancelSystemSelectOnce();
            base.OnCancel(dialog);
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            CancelSystemSelectOnce();
            base.OnDismiss(dialog);
        }

        // Back sends both a cancel and a dismissal, and a selection a dismissal: the listener hears of one cancel at most
        void CancelSystemSelectOnce()
        {
            if (!IsListenerDone)
            {
                IsListenerDone = true;
                Listener.OnCancelSystemSelect();
            }
        }

        void OnListItemClick(object sender, SystemListClickEventArgs args)
        {
            if (args.IsSelectingSystem)
            {
                // Set before Dismiss, because the dismissal it triggers calls
                // CancelSystemSelectOnce, which must then report nothing.
                IsListenerDone = true;
                Listener.OnSelectSystem(args.System);
                Dismiss();
            }
            else
                Listener.OnToggleDefaultSystem(args.License);
        }
    }
}
