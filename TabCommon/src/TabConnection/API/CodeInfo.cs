namespace TabConnection.API
{
    /// <summary>
    /// Contains informations about a <see cref="TabCommon.DarstellungCodeItem"/> (Used at Device information)
    /// </summary>
    public class CodeInfo
    {
        /// <inheritdoc cref="TabCommon.DarstellungCodeItem.Code"/>
        public string Code { get; set; }

        /// <inheritdoc cref="TabCommon.DarstellungCodeItem.Name"/>
        public string Name { get; set; }
    }
}
