/*
 * A form fragment for event widgets. When the view is created it fills the name field and three
 * checkboxes from the view model. When the hosting activity asks for the widget data, it writes
 * the user's choices back onto the view model's widget.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Util;
using ObbeRio.Model;
using ObbeRio.Model.Devices;
using ObbeRio.ViewModel.Dashboards;
using ObbeRio.ViewModel.Devices;


namespace ObbeRio.Droid.WidgetCreateEdit
{
    public class EventWidgetCreateEditFragment : WidgetCreateEditFragment
    {
        /// <summary>
        /// Set only by NewInstance and kept in a plain field, not in the fragment's arguments, so a
        /// fragment rebuilt by the system has it null.
        /// </summary>
        EventWidgetViewModel ViewModel;

        TextView TextSourceName;
        EditText InputName;

        CheckBox CheckName;
        CheckBox CheckImageStatus;
        CheckBox CheckConfirmControl;

        /// <summary>
        /// Use this instead of the constructor; a fragment made any other way has no view model and
        /// shows no form.
        /// </summary>
        public static EventWidgetCreateEditFragment NewInstance(EventWidgetViewModel viewModel)
        {
            EventWidgetCreateEditFragment fragment = new EventWidgetCreateEditFragment();
            fragment.ViewModel = viewModel;

            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Recreated by the system without its view model: no form, the activity puts a new one in its place
            if (ViewModel == null)
            {
                return null;
            }
            View view = inflater.Inflate(Resource.Layout.widget_edit_event, container, false);

            TextSourceName = view.FindViewById<TextView>(Resource.Id.text_source_name);

            CheckName = view.FindViewById<CheckBox>(Resource.Id.checkName);
            InputName = view.FindViewById<EditText>(Resource.Id.inputName);

            CheckImageStatus = view.FindViewById<CheckBox>(Resource.Id.checkImageStatus);

            CheckConfirmControl = view.FindViewById<CheckBox>(Resource.Id.checkConfirmControl);

            CheckName.Checked = ViewModel.IsNameVisible;

            CheckImageStatus.Checked = ViewModel.IsImageVisible;

            // Read straight from the widget, while the other two checkboxes start from view model
            // properties.
            CheckConfirmControl.Checked = ViewModel.Widget.ConfirmBeforeControl;

            TextSourceName.Text = ViewModel.SourceName;
            InputName.Text = ViewModel.NameText;

            return view;
        }

        /// <summary>
        /// Needs OnCreateView to have run with a view model, since it reads the bound views. It
        /// changes the view model's widget in place and returns that same object, not a copy.
        /// </summary>
        public override Widget GetWidgetData()
        {
            ViewModel.Widget.Name = InputName.Text;

            ViewModel.Widget.ShowName = CheckName.Checked;
            ViewModel.Widget.ShowStatusImage = CheckImageStatus.Checked;

            ViewModel.Widget.ConfirmBeforeControl = CheckConfirmControl.Checked;

            return ViewModel.Widget;
        }
    }
}
