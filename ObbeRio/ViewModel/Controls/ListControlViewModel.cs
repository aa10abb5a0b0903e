/*
 * Presents a device control as a selectable list. One constructor merges several control pairs of
 * the same type into one list placed at the smallest row and column among them. The other expands
 * a single pair's numeric range into items labelled with the range prefix and suffix. In both, one
 * item is selected and its label becomes the control label, and a chosen position is sent to the
 * data store as that item's value.
 */
using System;
using System.Collections.Generic;
using ObbeRio.Model;
using ObbeRio.Util;

namespace ObbeRio.ViewModel.Controls
{
    public class ListControlViewModel : ControlViewModel
    {
        public List<ListHsMobileControlItem> ControlItems { get; }
        
        private ListHsMobileControlItem SelectedItem { get; set; }

        /// <summary>
        /// The list must hold at least one pair and the first pair's ref is used for the whole
        /// group; the adapter only builds groups with at least one pair.
        /// </summary>
        public ListControlViewModel(List<ControlPair> controlItems, int initialSelection, EControlType controlType)
        {
            Ref = controlItems[0].Ref;
            ControlType = controlType;
            DeviceName = !DataStore.DeviceMap.ContainsKey(Ref)
                ? "???"
                : DataStore.DeviceMap[Ref].Name;
            // Zero locations are skipped when taking minima, and int.MaxValue left over means none
            // was found, which falls back to 1 below; rows 0, 3 and 2 give 2.
            var rowMin = int.MaxValue;
            var colMin = int.MaxValue;
            // Span is the largest nonzero span in the group and never less than 1.
            var colSpanMax = 1;

            ControlItems = new List<ListHsMobileControlItem>();

            foreach (var item in controlItems)
            {
                ControlItems.Add(new ListHsMobileControlItem(item.Label, item.ControlValue));

                if (item.ControlLocRow != 0 && rowMin > item.ControlLocRow)
                {
                    rowMin = item.ControlLocRow;
                }

                if (item.ControlLocColumn != 0 && colMin > item.ControlLocColumn)
                {
                    colMin = item.ControlLocColumn;
                }

                if (item.ControlLocColumnSpan != 0 && colSpanMax < item.ControlLocColumnSpan)
                {
                    colSpanMax = item.ControlLocColumnSpan;
                }
            }

            // initialSelection must be a valid index into the group, which holds when it comes
            // from the adapter's running count.
            SelectedItem = ControlItems[initialSelection];

            ControlLocRow = rowMin == int.MaxValue ? 1 : rowMin;
            ControlLocColumn = colMin == int.MaxValue ? 1 : colMin;
            ControlLocColumnSpan = colSpanMax;
            LabelText = SelectedItem.Label;
        }

        public ListControlViewModel(ControlPair control, int currentValue) : base(control)
        {
            var values = DropListRangeCalculator(control.Range.RangeStart, control.Range.RangeEnd, control.Range.RangeStatusDivisor);
            ControlItems = new List<ListHsMobileControlItem>();

            foreach (var value in values)
            {
                ControlItems.Add(new ListHsMobileControlItem(control.Range.RangeStatusPrefix + value + control.Range.RangeStatusSuffix, value));
                // Compares the double value exactly with the int device value; when several match
                // the last wins, and when none match the first item is selected below.
                if (value == currentValue)
                {
                    SelectedItem = ControlItems[ControlItems.Count - 1];
                }
            }

            if (SelectedItem == null)
            {
                SelectedItem = ControlItems[0];
            }

            LabelText = SelectedItem.Label;
        }

        /// <summary>
        /// position indexes ControlItems; an out-of-range position or a failing store call is
        /// logged instead of thrown.
        /// </summary>
        public void ControlDeviceByPosition(int position)
        {
            try
            {
                DataStore.ControlDeviceByValue(Ref, ControlItems[position].Value);
            }
            catch (Exception e)
            {
                HsLog.Log(e, "Error while trying to control device " + Ref + " by control at position " + position);
            }
        }

        /// <summary>
        /// Builds the drop list values from start to end in steps. With no divisor the step is the
        /// smallest power of two giving fewer than 500 steps: a range of 0 to 1000 tries 1 and 2,
        /// then stops at 4 for 250 steps. At most 1000 items are made. The first value and the last
        /// step inside the range are kept as they are, and values between them are rounded to whole
        /// numbers.
        /// </summary>
        private double[] DropListRangeCalculator(double StartValue, double EndValue, double Divisor)
        {
            double Divider = 0;
            int DividerPower = 0;
            double DividerCalc;
            double NumRange;
            double _StartValue, _EndValue;
            List<double> ListRange = new List<double>();
            bool revparsed = false;

            //there was a divide by 0 error when start and end were 0.
            if (StartValue == EndValue)
            {
                ListRange.Add(StartValue);
                return ListRange.ToArray();
            }

            //determine the difference, if the difference is greater then 0 it needs to be reverse calculated for range.
            if (StartValue > EndValue)
            {
                revparsed = true;
                _StartValue = StartValue;
                _EndValue = EndValue;
            }
            else
            {
                _StartValue = StartValue;
                _EndValue = EndValue;
            }

            //do the range calculation.
            if (revparsed == true)
            {
                NumRange = _StartValue - _EndValue;
            }
            else
            {
                NumRange = _EndValue - _StartValue;
            }

            // An infinite span gives an empty list.
            if (NumRange == double.PositiveInfinity)
            {
                return ListRange.ToArray();
            }

            if (Divisor == 0)
            {
                Divider = 0;
                DividerPower = 0;

                do
                {
                    Divider = Math.Pow(2, DividerPower);
                    DividerPower++;
                    DividerCalc = (NumRange) / (Divider);
                }
                while (DividerCalc >= 500);
            }
            else
            {
                Divider = Divisor;
            }

            //if reverse calc set divide calc to be negative
            if (revparsed == true)
            {
                // For example 10 down to 0 with divisor 5 steps by -5 and gives 10, 5, 0.
                Divider = Divider * (-1);
            }

            //do the list box item calculation
            int LoopCounter = 0;
            for (double counter = _StartValue; revparsed ? counter >= _EndValue : counter <= _EndValue; counter += Divider)
            {
                LoopCounter++;
                if (LoopCounter > 1000) { break; }

                if (counter == _StartValue)
                {
                    ListRange.Add(counter);
                }
                else if (revparsed ? counter + Divider < _EndValue : counter + Divider > _EndValue)
                {
                    ListRange.Add(counter);
                }
                else
                {
                    ListRange.Add(Convert.ToDouble(Convert.ToInt32(counter)));
                }
            }

            return ListRange.ToArray();
        }

        /// <summary>
        /// One list entry: the text shown and the value sent to the device when it is picked;
        /// ToString returns the label.
        /// </summary>
        public class ListHsMobileControlItem
        {
            public string Label { get; set; }

            public double Value { get; set; }

            public ListHsMobileControlItem(string label, double value)
            {
                Label = label;
                Value = value;
            }

            public ListHsMobileControlItem(int value)
            {
                Value = value;
                Label = Value.ToString();
            }

            public override string ToString()
            {
                return Label;
            }
        }
    }
}
