/*
 * Button control view model that wraps a control pair and can carry a fixed selected flag for
 * display.
 */
using ObbeRio.Model;

namespace ObbeRio.ViewModel.Controls
{
    public class ButtonControlViewModel : ControlViewModel
    {
        public bool IsSelected { get; }

        public ButtonControlViewModel(ControlPair control, bool isSelected) : base(control)
        {
            IsSelected = isSelected;
        }

        public ButtonControlViewModel(ControlPair control) : base(control) { }
    }
}
