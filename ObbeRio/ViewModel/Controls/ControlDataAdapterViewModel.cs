/*
 * Builds the ordered list of control view models for one device and works out the grid size they
 * take up. Control pairs first get zero row, column and span rewritten to 1. Values,
 * SingleTextFromList and RadioOption pairs are then grouped so each group becomes one list
 * control, while every other type gets a view model of its own. The result is sorted by row then
 * column, and a final pass counts rows and columns and inserts Empty placeholders where a gap lies
 * between neighbours on the same row.
 */
using System.Collections.Generic;
using System.Linq;
using ObbeRio.Model;
using ObbeRio.Model.Data;

namespace ObbeRio.ViewModel.Controls
{
    public class ControlDataAdapterViewModel
    {
        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;
        public List<ControlViewModel> Controls { get; private set; }
        /// <summary>
        /// Both stay 1 unless there are at least two controls, so zero or one control gives a 1 by
        /// 1 grid.
        /// </summary>
        public int ColumnCount { get; private set; } = 1;
        public int RowCount { get; private set; } = 1;

        public ControlDataAdapterViewModel(string deviceRef)
        {
            // The device ref must already be in the device map.
            var device = DataStore.DeviceMap[deviceRef];
            Controls = new List<ControlViewModel>();
            var valueControls = new List<ControlPair>();
            var singleTextControls = new List<ControlPair>();
            var radioOptionControls = new List<ControlPair>();
            // Index, within each group, of the pair whose ControlValue equals the device's current
            // value; it stays 0 when none matches, and the last match wins on duplicates.
            var initialValueControl = 0;
            var initialSingleTextControl = 0;
            var initialRadioOptionControl = 0;

            foreach (var controlPair in device.ControlPairs)
            {
                // Zero location fields are rewritten to 1 on the pair objects held by the device,
                // not on copies, so the change outlives this constructor.
                if (controlPair.ControlLocRow == 0)
                {
                    controlPair.ControlLocRow = 1;
                }

                if (controlPair.ControlLocColumn == 0)
                {
                    controlPair.ControlLocColumn = 1;
                }

                if (controlPair.ControlLocColumnSpan == 0)
                {
                    controlPair.ControlLocColumnSpan = 1;
                }

                switch (controlPair.ControlType)
                {
                    // Values, SingleTextFromList and RadioOption pairs are only collected here;
                    // each group becomes a single list control after the loop.
                    case EControlType.Values:
                        valueControls.Add(controlPair);
                        if (controlPair.ControlValue == device.Value)
                        {
                            initialValueControl = valueControls.Count - 1;
                        }
                        break;
                    case EControlType.SingleTextFromList:
                        singleTextControls.Add(controlPair);
                        if (controlPair.ControlValue == device.Value)
                        {
                            initialSingleTextControl = singleTextControls.Count - 1;
                        }
                        break;
                    case EControlType.RadioOption:
                        radioOptionControls.Add(controlPair);
                        if (controlPair.ControlValue == device.Value)
                        {
                            initialRadioOptionControl = radioOptionControls.Count - 1;
                        }
                        break;
                    case EControlType.Button:
                    case EControlType.ButtonScript:
                        Controls.Add(new ButtonControlViewModel(controlPair));
                        break;
                    case EControlType.ValuesRangeSlider:
                        Controls.Add(new SliderControlViewModel(controlPair));
                        break;
                    case EControlType.ValuesRange:
                        // ValuesRange builds a drop list from the pair's numeric range, and the
                        // device value truncated to int picks the selected item.
                        Controls.Add(new ListControlViewModel(controlPair, (int)device.Value));
                        break;
                    case EControlType.TextBoxNumber:
                        Controls.Add(new ControlViewModel(controlPair));
                        break;
                    case EControlType.ColorPicker:
                        Controls.Add(new ColorPickerControlViewModel(controlPair));
                        break;
                    case EControlType.TextBoxString:
                        Controls.Add(new ControlViewModel(controlPair));
                        break;
                    case EControlType.NotSpecified:
                    default:
                        Controls.Add(new ControlViewModel(controlPair));
                        break;
                }
            }

            if (valueControls.Count > 0)
            {
                Controls.Add(new ListControlViewModel(valueControls, initialValueControl, EControlType.Values));
            }

            if (singleTextControls.Count > 0)
            {
                Controls.Add(new ListControlViewModel(singleTextControls, initialSingleTextControl,
                    EControlType.SingleTextFromList));
            }

            if (radioOptionControls.Count > 0)
            {
                Controls.Add(new ListControlViewModel(radioOptionControls, initialRadioOptionControl,
                    EControlType.RadioOption));
            }

            // OrderBy and ThenBy are stable, so controls sharing a row and column keep their
            // insertion order.
            Controls = Controls.OrderBy(c => c.ControlLocRow)
                .ThenBy(c => c.ControlLocColumn)
                .ToList();

            if (Controls.Count > 1)
            {
                var firstControl = this.Controls[0];
                // Grid width starts at the first control's right edge, so column 3 with span 2
                // gives 2 + 2 = 4.
                var columnCount = (firstControl.ControlLocColumn > 0 ? firstControl.ControlLocColumn - 1 : 0) + (firstControl.ControlLocColumnSpan > 0 ? firstControl.ControlLocColumnSpan : 1);
                var rowCount = 1;

                for (int index = 1; index < Controls.Count; index++)
                {
                    var control = this.Controls[index];
                    var locColSpan = control.ControlLocColumnSpan > 0 ? control.ControlLocColumnSpan : 1;
                    var prevControl = this.Controls[index - 1];

                    // The test is true whenever the control's right edge (column - 1 + span) is at
                    // least the current width, so the width never shrinks; width 4 and a control
                    // at column 4 span 2 gives 3 + 2 = 5.
                    if (control.ControlLocColumn + control.ControlLocColumnSpan > columnCount)
                    {
                        columnCount = (control.ControlLocColumn > 0 ? control.ControlLocColumn - 1 : 0) + locColSpan;
                    }

                    // Every change of row counts one more row and skips gap filling, so rows are
                    // counted by changes between neighbours, not by their numbers; rows 1 and 5
                    // give 2.
                    if (control.ControlLocRow != prevControl.ControlLocRow)
                    {
                        rowCount++;
                        continue;
                    }

                    // Two controls at the same row and column are treated as stacked and counted
                    // as an extra row.
                    if (control.ControlLocColumn == prevControl.ControlLocColumn)
                    {
                        rowCount++;
                        continue;
                    }

                    // Column where the previous control ends, e.g. column 1 with span 2 gives 3.
                    var nextLocCol = prevControl.ControlLocColumn + prevControl.ControlLocColumnSpan;

                    // A gap before this control is filled by an Empty placeholder spanning it, so
                    // a previous control at column 1 span 1 and this one at column 4 yield a
                    // filler at column 2 span 2.
                    if (control.ControlLocColumn != nextLocCol)
                    {
                        var newControl = new ControlViewModel(new ControlPair
                        {
                            ControlType = EControlType.Empty,
                            ControlLocRow = control.ControlLocRow,
                            ControlLocColumn = nextLocCol,
                            ControlLocColumnSpan = control.ControlLocColumn - nextLocCol
                        });

                        // The insert shifts this control to index + 1, and the extra increment
                        // steps past it so the next pass compares the following control with this
                        // one; the loop bound reads Count again and so covers the added item.
                        Controls.Insert(index, newControl);
                        index++;
                    }
                }

                ColumnCount = columnCount;
                RowCount = rowCount;
            }
        }
    }
}
