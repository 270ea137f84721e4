/*
 * Rebuilds a string by matching it with a regular expression and joining converted capture groups.
 * RegExpGroups reads the group rules from a parameter string and applies them to a Match, and
 * RegexpMatch ties a pattern to those rules, returning the input unchanged whenever either is
 * missing. ProductionTime wraps a string so that collections can sort by its text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
    // convert a string using a transformation
    // conversion string as provided by the parameter file is transformed to xml

    public class RegExpGroups
    {
        List<GroupConverter> m_groupConverters;

        /// <summary>
        /// Curly braces stand in for angle brackets, so a rule string like {g n="1"/}{g n="2"
        /// format="int" param="000"/} becomes two elements under a root. Every descendant element,
        /// whatever its name or depth, yields one converter in document order. Invalid XML leaves
        /// the list empty, so Convert then returns an empty string. A non-numeric n attribute
        /// throws out of this constructor, because the loop runs outside the try.
        /// </summary>
        public RegExpGroups(string xgs)
        {
            XElement rdGroups = null;
            m_groupConverters = new List<GroupConverter>();
            try
            {
                rdGroups = XElement.Parse(String.Format("<root> {0} </root>",
                    xgs.Replace("{", "<").Replace("}", ">")));
            }
            catch
            {
                return;
            }
            foreach (XElement e in rdGroups.Descendants())
            {
                m_groupConverters.Add(new GroupConverter(
                    (string)e.Attribute("n"),
                    (string)e.Attribute("format"),
                    (string)e.Attribute("param")));
            }
        }

        /// <summary>
        /// Concatenates the converted text of each rule in order; a rule whose group number is out
        /// of range or whose capture is empty adds nothing. With the example rules above and
        /// captures "AB" and "7", the result is "AB007".
        /// </summary>
        public string Convert(Match m)
        {
            string retVal = "";
            foreach (GroupConverter gc in m_groupConverters)
            {
                string cs = m.Groups[gc.MatchGroup].Value;
                if (gc.MatchGroup >= m.Groups.Count || string.IsNullOrEmpty(cs))
                {
                    continue;
                }
                retVal += gc.Convert(cs);
            }
            return retVal;
        }

        private class GroupConverter
        {
            Func<string, string> convertFunction;
            int m_matchGroup;
            public int MatchGroup
            {
                get { return m_matchGroup; }
            }

            public GroupConverter(string matchGroup, string format0, string param0)
            {
                // A missing n selects group 0, the whole match.
                m_matchGroup = (!String.IsNullOrEmpty(matchGroup)) ? int.Parse(matchGroup.ToString()) : 0;
                string format = (!String.IsNullOrEmpty(format0)) ? format0 : "";
                string param = (!String.IsNullOrEmpty(param0)) ? param0 : "";

                // "int" parses the capture with int.Parse, which throws on non-digit text, and
                // reformats it with param as a numeric format string. "const" with a param emits
                // that constant in place of the capture, but only when the group captured
                // something. Any other format copies the capture.
                if (format == "int")
                {
                    if (!String.IsNullOrEmpty(param))
                    {
                        convertFunction = (input) => int.Parse(input).ToString(param);
                    }
                    else
                    {
                        convertFunction = (input) => int.Parse(input).ToString();
                    }
                }
                else if (format == "const")
                {
                    if (!String.IsNullOrEmpty(param))
                    {
                        convertFunction = (input) => param;
                    }
                    else
                    {
                        convertFunction = (input) => input;
                    }
                }
                else
                {
                    convertFunction = (input) => input;
                }
            }

            public string Convert(string s)
            {
                return convertFunction(s);
            }
        }
    }
    public class RegexpMatch
    {
        Regex m_regex;
        RegExpGroups m_reGrouping;
        // cleanup of serial numbers

        public RegexpMatch(string regexp, string grouping)
        {
            if (!String.IsNullOrEmpty(regexp))
            {
                m_regex = new Regex(regexp);
            }

            if (!String.IsNullOrEmpty(grouping))
                m_reGrouping = new RegExpGroups(grouping);
        }

        /// <summary>
        /// Returns the input unchanged when the pattern or the rules are missing, when the pattern
        /// does not match, or when it defines no explicit group, since Groups.Count includes group
        /// 0.
        /// </summary>
        public string Convert(string sc)
        {
            if (m_regex == null)
                return sc;
            if (m_reGrouping == null)
                return sc;
            string s = sc;
            Match m = m_regex.Match(sc);
            if (m.Success && m.Groups.Count > 1)
                s = m_reGrouping.Convert(m);
            return s;
        }
    }


    // to sort 'production times' by value

    public class ProductionTime : IComparable
    {
        string m_serialDate;

        public ProductionTime(string serialDate)
        {
            m_serialDate = serialDate;
        }


        /// <summary>
        /// Orders by string.CompareTo, a culture-sensitive text comparison, and does not parse any
        /// time. A null wrapped string throws here.
        /// </summary>
        private int GetCompareTo(ProductionTime other)
        {
            return m_serialDate.CompareTo(other.m_serialDate);
        }

        public int CompareTo(ProductionTime other)
        {
            return GetCompareTo(other);
        }

        public override string ToString()
        {
            return m_serialDate;
        }

        public int CompareTo(object obj)
        {
            // Any instance sorts after null; an object that is not a ProductionTime throws
            // InvalidCastException.
            if (obj == null) return 1;

            return this.GetCompareTo((ProductionTime)obj);
        }

    }
}
