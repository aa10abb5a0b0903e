namespace ObbeRio.ViewModel.ControlTypes
{
    /// <summary>
    /// What a control pair is used for (ControlPair.ControlUse)
    /// </summary>
    public class ControlUseGroup
    {
        /// <summary>
        /// Only the factory methods create instances, and each call gives a new one, so compare
        /// ControlUse rather than references.
        /// </summary>
        public int ControlUse { get; }

        private ControlUseGroup(int controlUse)
        {
            ControlUse = controlUse;
        }

        public static ControlUseGroup HeatSetpoint() { return new ControlUseGroup(12); }
        public static ControlUseGroup CoolSetpoint() { return new ControlUseGroup(13); }
    }
}
