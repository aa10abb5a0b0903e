using System;

namespace ObbeRio.Model.EventArguments
{
    public class LoginProgressEventArgs : EventArgs
    {
        public string Text { get; }
        /// <summary>
        /// Progress of the current step: [0] done, [1] of; null when unknown
        /// </summary>
        public int[] StepProgress { get; }
        /// <summary>
        /// Progress of the whole login: [0] done, [1] of; null when unknown
        /// </summary>
        public int[] OverallProgress { get; }

        /// <summary>
        /// The arrays are stored by reference. Example: stepProgress [2, 5] means 2 of 5 done.
        /// </summary>
        public LoginProgressEventArgs(string text, int[] stepProgress, int[] overallProgress)
        {
            Text = text;
            StepProgress = stepProgress;
            OverallProgress = overallProgress;
        }

        /// <summary>
        /// Text and both progress arrays are null, that is, progress is unknown.
        /// </summary>
        public LoginProgressEventArgs()
        {
        }
    }
}
