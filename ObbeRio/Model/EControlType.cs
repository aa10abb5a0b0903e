namespace ObbeRio.Model
{
    /// <summary>
    /// How a control pair is shown; sent by the system as its name (or number)
    /// </summary>
    public enum EControlType
    {
        /// <summary>
        /// The numbers must match the system's numeric values. 4 and 8 are absent, so renumbering
        /// would misread numeric input.
        /// </summary>
        Empty = 0,
        NotSpecified = 1,
        Values = 2,
        SingleTextFromList = 3,
        Button = 5,
        ValuesRange = 6,
        ValuesRangeSlider = 7,
        TextBoxNumber = 9,
        TextBoxString = 10,
        RadioOption = 11,
        ButtonScript = 12,
        ColorPicker = 13
    }
}
