/*
 * Links a SeekBar to a slider control: SetViewModel copies the model's Max and Progress onto the
 * bar, and the value is sent back through SetSliderValue only when the user lifts their finger,
 * not while dragging.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using ObbeRio.Model;
using ObbeRio.Util;
using ObbeRio.ViewModel.Controls;

namespace ObbeRio.Droid.Devices.Views
{
    public class SliderControlViewHolder : ControlViewHolder, SeekBar.IOnSeekBarChangeListener
    {
        private SeekBar Slider;

        public SliderControlViewHolder(View itemView) : base(itemView)
        {
            Slider = itemView.FindViewById<SeekBar>(Resource.Id.device_control_slider);
            Slider.SetOnSeekBarChangeListener(this);
        }

        public void OnStartTrackingTouch(SeekBar seekBar)
        {

        }

        public void OnStopTrackingTouch(SeekBar seekBar)
        {
            // Releases are ignored when the bound model is not a SliderControlViewModel.
            if (!(ViewModel is SliderControlViewModel sliderControlViewModel))
            {
                return;
            }
            
            sliderControlViewModel.SetSliderValue(seekBar.Progress);
        }

        /// <summary>
        /// Progress changes, including those made by SetViewModel, send nothing.
        /// </summary>
        public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {
            
        }

        /// <summary>
        /// Hides the base method with new, so this version runs only when called through a
        /// SliderControlViewHolder reference; through a ControlViewHolder reference the bar is not
        /// updated.
        /// </summary>
        public new void SetViewModel(ControlViewModel viewModel)
        {
            base.SetViewModel(viewModel);

            if (!(ViewModel is SliderControlViewModel sliderControlViewModel))
            {
                return;
            }
            
            HsLog.Log(this, $"Slider set with {sliderControlViewModel.Progress}");
            // Max is set before Progress because SeekBar clamps progress to the current maximum.
            Slider.Max = sliderControlViewModel.Max;
            Slider.Progress = sliderControlViewModel.Progress;
        }
    }
}
