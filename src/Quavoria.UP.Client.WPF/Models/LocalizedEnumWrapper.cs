/*
 * A plain data holder that pairs an enum member's name and base name with a resource key and an
 * optional sort position.
 */
namespace Quavoria.UP.Client.WPF.Models
{
    public class LocalizedEnumWrapper
    {
        public int SortId { get; set; }
        public string EnumName { get; set; }
        public string EnumBaseName { get; set; }
        public string ResourceKeyName { get; set; }

        /// <summary>
        /// Leaves every property at its default: null strings and a SortId of 0.
        /// </summary>
        public LocalizedEnumWrapper()
        {
        }

        /// <summary>
        /// SortId stays 0 here unless it is set afterwards.
        /// </summary>
        public LocalizedEnumWrapper(string enumName, string enumBaseName, string resourceKey)
        {
            EnumName = enumName;
            EnumBaseName = enumBaseName;
            ResourceKeyName = resourceKey;
        }

        public LocalizedEnumWrapper(string enumName, string enumBaseName, string resourceKey, int sortId)
        {
            EnumName = enumName;
            EnumBaseName = enumBaseName;
            ResourceKeyName = resourceKey;
            SortId = sortId;
        }
    }
}
