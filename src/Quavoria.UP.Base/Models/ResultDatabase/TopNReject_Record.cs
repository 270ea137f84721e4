/*
 * Holds one reject entry: a count, a reject text, an error code, an optional group name and a
 * label that can change. EcRejectText builds the display caption, and SetLabel chooses whether the
 * label shows the count or the group. GetPropertyNames and GetFormattedText produce a semicolon
 * header and matching data lines from four whitelisted properties.
 */
using Quavoria.UP.Base.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quavoria.UP.Base.Models.ResultDatabase
{

    public class TopNReject_Record
    {
        int m_count;
        string m_rejectText;
        int m_errorCode;
        string m_groupName;
        string m_label;

        /// <summary>
        /// Leaves the group name and label null.
        /// </summary>
        public TopNReject_Record(int count, string rejectText, int errorCode)
        {
            m_count = count;
            m_rejectText = rejectText;
            m_errorCode = errorCode;
        }
        public TopNReject_Record(int count, string rejectText, int errorCode, string groupName, string label="")
        {
            m_count = count;
            m_rejectText = rejectText;
            m_errorCode = errorCode;
            m_groupName = groupName;
            m_label = label;
        }

        public int Count
        {
            get { return m_count; }
        }
        public string RejectText
        {
            get { return m_rejectText; }
        }
        public int ErrorCode
        {
            get { return m_errorCode; }
        }
        /// <summary>
        /// When the group name equals the reject text, only the text in angle brackets is shown;
        /// otherwise the bracketed code comes first, so code 17, text "Leak" and group "Pressure"
        /// give "&lt;17&gt; Leak". With the three-argument constructor the group name is null, so a
        /// null reject text also takes the first branch and gives "&lt;&gt;".
        /// </summary>
        public string EcRejectText {
            get
            {
                if (m_groupName == m_rejectText)
                    return "<" + m_rejectText + ">";
                else
                    return "<" + m_errorCode.ToString() + "> " + m_rejectText;
            }
        }

        public string GroupName
        {
            get { return m_groupName; }
        }

        public string Label
        {
            get { return m_label; }
        }

        /// <summary>
        /// true shows the count as text and false shows the group name, which is null for records
        /// built with the three-argument constructor.
        /// </summary>
        public void SetLabel(bool isCount)
        {
            if(isCount == true)
            {
                m_label = Count.ToString();
            } 
            else
            {
                m_label = GroupName;
            }
        }

        public void SetLabel(string label)
        {
            m_label = label;
        }

        /// <summary>
        /// Properties exported in the text. No OrderBy is applied below, so the columns follow the
        /// order GetProperties returns rather than this list.
        /// </summary>
        static List<string> IncludedProperties = new List<string>() {
            "GroupName",
            "RejectText",
            "ErrorCode",
            "Count" };

        /// <summary>
        /// Any exception is returned as a message string instead of propagating.
        /// </summary>
        public static string GetPropertyNames()
        {
            try
            {
                return string.Join(";", typeof(TopNReject_Record)
                                                            .GetProperties()
                                                            .Where(i => IncludedProperties.Contains(i.Name))
                                                            .Select(j => j.Name?.ToString()));
            }
            catch (Exception ex)
            { return "Data could not be copied to the clipboard: " + ex.Message; }
        }

        public string GetFormattedText()
        {
            try
            {
                return string.Join(";", GetType()
                                                            .GetProperties()
                                                            .Where(i => IncludedProperties.Contains(i.Name))
                                                            .Select(j => j.GetValue(this)?.ToString()));
            }
            catch (Exception ex)
            {
                return "Data could not be copied to the clipboard: " + ex.Message;
            }
        }
    }
}
