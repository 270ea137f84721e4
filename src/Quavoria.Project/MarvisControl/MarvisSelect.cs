/*
 * A plain data holder pairing a list of key/value selector items with a list of integer ids.
 */
using System.Collections.Generic;

namespace Quavoria.Project.MarvisControl
{
    public class MarvisSelect
    {
        public class SelectorItem
        {
            public SelectorItem()
            {

            }
            public SelectorItem(string key, string value)
            {
                this.Key = key;
                this.Value = value;
            }

            public string Key { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them at once.
        /// </summary>
        public MarvisSelect()
        {
            Selectors = new List<SelectorItem>();
            PidList = new List<int>();
        }

        public List<SelectorItem> Selectors { get; set; }
        public List<int> PidList { get; set; }
    }
}
