namespace TabCommon
{
    /// <summary>
    /// MapKey data
    /// </summary>
    public class MapKeyInfo
    {
        /// <summary>
        /// BMZ number
        /// </summary>
        public int bmz { get; set; }
        /// <summary>
        /// device group on the BMZ
        /// </summary>
        public int gruppe { get; set; }
        /// <summary>
        /// device on the BMZ
        /// </summary>
        public int melder { get; set; }
        /// <summary>
        /// Template Link or TabConf Content for a BMZ Key
        /// </summary>
        public string link { get; set; }

        public int LoopNumber { get; set; }
        public int DeviceAddress { get; set; }
        /// <summary>
        /// hex value of the device
        /// </summary>
        public int DeviceType { get; set; }
        /// <summary>
        /// hex value of the device
        /// </summary>
        public int UnitTyp { get; set; }
        public string DeviceTypSub { get; set; }
        /// <summary>
        /// BMZ Number
        /// </summary>
        public int NotifierBMZNumber { get; set; }
        /// <summary>
        /// Tab conf if no Template Link is available
        /// </summary>
        public string TabConf { get; set; }
        /// <summary>
        /// Text
        /// </summary>
        public string[] text { get; set; }
        /// <summary>
        /// Outgoing data direction
        /// </summary>
        public int outGoing { get; set; }
        /// <summary>
        /// Button Text German
        /// </summary>
        public string ButtonTextDE { get; set; }
        /// <summary>
        /// Button Text English
        /// </summary>
        public string ButtonTextEN { get; set; }

        public string dateTime { get; set; }
        public int eventCode { get; set; }
        public string eventCodeText { get; set; }

        public string GetInfoBoxText()
        {
            // A non-empty link takes priority. The text entries are used only when there is no
            // link.
            string info = "";

            if (!string.IsNullOrEmpty(link))
            {
                info = link;
            }
            else if (text != null)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    // Skips null and empty entries. The final Trim removes the trailing separator,
                    // e.g. ["a","","b"] gives "a b".
                    if (!string.IsNullOrEmpty(text[i]))
                        info += text[i] + " ";
                }
            }

            return info.Trim();
        }
    }
}
