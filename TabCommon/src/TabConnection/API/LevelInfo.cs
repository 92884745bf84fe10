using System.Collections.Generic;

namespace TabConnection.API
{
    /// <summary>
    /// Contains informations about <see cref="TabCommon.Level"/>
    /// </summary>
    public class LevelInfo
    {
        /// <inheritdoc cref="TabCommon.Level.Name" />
        public string Name { get; set; }

        /// <summary>
        /// List of Codes which are provided for <see cref="TabCommon.Level"/>. (<b>Hint:</b> Key = ID, Value = Code)
        /// </summary>
        public Dictionary<int, string> Codes { get; set; }

        /// <summary>
        ///  <inheritdoc cref="TabCommon.Level.Color"/>
        /// </summary>
        public string Color { get; set; }
    }

    /// <summary>
    /// Response of provided levels by FDA server with a <see cref="Dictionary{TKey,TValue}">Dictionary</see>&lt;int, <see cref="LevelInfo"/>&gt; named <see cref="Levels" />.
    /// </summary>
    public class GetLevelResponse
    {
        /// <summary>
        /// Provided levels. (<b>Hint:</b> Key = LevelID, Value = LevelInfo)
        /// </summary>
        public Dictionary<int, LevelInfo> Levels;
    }
}
