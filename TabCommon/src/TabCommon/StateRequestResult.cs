namespace TabCommon
{
    /// <summary>
    /// Checks if the Configuration or data has changed
    /// </summary>
    public class StateRequestResult
    {
        /// <summary>
        /// new state
        /// </summary>
        public string state { get; set; }
        /// <summary>
        /// the new id for the data request
        /// </summary>
        public int ConfID { get; set; }
        /// <summary>
        /// event password to validate the new key
        /// </summary>
        public string EventPass { get; set; }
        /// <summary>
        /// test event data
        /// </summary>
        public string Events { get; set; }
        /// <summary>
        /// the new key
        /// </summary>
        public int EventKey { get; set; }
    }
}
