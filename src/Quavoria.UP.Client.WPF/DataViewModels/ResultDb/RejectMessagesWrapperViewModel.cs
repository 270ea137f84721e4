/*
 * Shows one reject-message record read-only in a list, adding a WavName kept only here plus
 * selection and enabled flags. Two clipboard helpers build semicolon-separated text for the
 * properties named in IncludedProperties. The static one gives a header line of names and the
 * instance one gives a line of values, both in the same order, so the lines line up as columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb
{
    public class RejectMessagesWrapperViewModel : ViewModelBase
    {
        private readonly RejectMessageOds_Record _rejectMessage;

        private bool isSelected;
        private bool isEnabled;

        /// <summary>
        /// rejectMessage is not checked for null, and the forwarding getters read it directly.
        /// </summary>
        public RejectMessagesWrapperViewModel(RejectMessageOds_Record rejectMessage)
        {
            _rejectMessage = rejectMessage;
        }

        public int PkIdent
        {
            get { return _rejectMessage.PkIdent; }
        }

        public string Serial
        {
            get { return _rejectMessage.Serial; }
        }

        /// <summary>
        /// Exposes the record's DateTime field under the name Timestamp, which is the name the
        /// clipboard list uses.
        /// </summary>
        public DateTime Timestamp
        {
            get { return _rejectMessage.DateTime; }
        }
        public string WavName { get; set; }


        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value == isSelected) return;
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (value == isEnabled) return;
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public RejectMessageOds_Record GetBaseObject()
        {
            return _rejectMessage;
        }

        #region ClipBoard methods

        /// <summary>
        /// The order of this list sets the column order of both clipboard lines; a name with no
        /// matching public property is left out.
        /// </summary>
        private static List<string> IncludedProperties = new List<string>() { "PkIdent", "Serial", "Timestamp", "WavName" };

        /// <summary>
        /// Gives "PkIdent;Serial;Timestamp;WavName". On any exception the error text is returned in
        /// place of the header instead of being thrown.
        /// </summary>
        public static string GetPropertyNames()
        {

            string buf;
            try
            {
                var props = typeof(RejectMessagesWrapperViewModel).GetProperties()
                                .Where(i => IncludedProperties.Contains(i.Name))
                                .OrderBy(i => IncludedProperties.IndexOf(i.Name))
                                .Select(i => i.Name?.ToString());
                buf = string.Join(";", props);
            }
            catch (Exception e)
            {
                buf = "Data could not be copied to the clipboard: " + e.Message;
            }
            return buf;
        }

        public string GetFormattedText()
        {
            string buf;
            try
            {
                // Values are turned into text with ToString, and the Timestamp follows the current
                // culture. A null value, such as an unset WavName, becomes an empty field, because
                // string.Join writes null as empty.
                var props = GetType().GetProperties()
                                .Where(i => IncludedProperties.Contains(i.Name))
                                .OrderBy(i => IncludedProperties.IndexOf(i.Name))
                                .Select(i => i.GetValue(this)?.ToString());
                buf = string.Join(";", props);
            }
            catch (Exception e)
            {
                buf = "Data could not be copied to the clipboard: " + e.Message;
            }
            return buf;
        }
        #endregion
    }
}
