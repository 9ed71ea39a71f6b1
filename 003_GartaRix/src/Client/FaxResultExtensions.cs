namespace GartaRix.Client
{
    public static class FaxResultExtensions
    {
        /// <summary>
        /// True for the results a redial may cure: a busy line or device, or no answer.
        /// </summary>
        public static bool IsBusyResult(this FaxResult result)
        {
            return result == FaxResult.LineBusy || result == FaxResult.DeviceBusy || result == FaxResult.NoAnswer;
        }
    }
}
