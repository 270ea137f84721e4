/*
 * Holds one reject entry: shift, reject text, error code, type and repair flag. Its values are
 * fixed at construction and exposed only through getters, and a subset is exported as
 * semicolon-separated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
	public class TbRejectSv_Record
	{
		public TbRejectSv_Record ( string shift, int shiftId, string rejectText, int errorCode, string type, int typeId, bool isRepaired )
		{
			this.m_shift = shift;
			this.m_shiftId = shiftId;
			this.m_rejectText = rejectText;
			this.m_errorCode = errorCode;
			this.m_type = type;
			this.m_typeId = typeId;
			m_isRepaired = isRepaired;
		}

		public string Shift { get => m_shift;  }
		public int ShiftId { get => m_shiftId ; }
		public string RejectText { get => m_rejectText ; }
		public int ErrorCode { get => m_errorCode ; }
		public string Type { get => m_type ; }
		public int TypeId { get => m_typeId ; }
		public bool IsRepaired { get => m_isRepaired ; }

		#region Public methods
		#region GetPropertyNames
		public static string GetPropertyNames()
		{
			try
			{
				// Builds the header in reflection order; an exception returns its message in place
				// of the names.
				return string.Join(";", typeof(TbRejectSv_Record).GetProperties().Where(i => IncludedProperties.Contains(i.Name)).Select(i => i.Name?.ToString()));
			}
			catch ( Exception ex )
			{
				return "Data could not be copied to the clipboard: " + ex.Message;
			}
		}
		#endregion
		#region GetFormattedText
		public string GetFormattedText()
		{
			try
			{
				// Joins the getter values of the included properties with ';', with a null text
				// giving an empty field.
				return string.Join(";", GetType().GetProperties().Where(i => IncludedProperties.Contains(i.Name)).Select(i => i.GetValue(this)?.ToString()));
			}
			catch ( Exception ex )
			{
				return "Data could not be copied to the clipboard: " + ex.Message;
			}
		}
		#endregion
		#endregion

		#region List of properties that should be copied to the clipboard
		/// <summary>
		/// ShiftId and IsRepaired are left out of the export.
		/// </summary>
		private static List<string> IncludedProperties = new List<string>()
		{
			nameof(Shift),
			nameof(RejectText),
			nameof(ErrorCode),
			nameof(Type),
			nameof(TypeId),
		};
		#endregion
		private string m_shift;
		private int m_shiftId;
		private string m_rejectText;
		private int m_errorCode;
		private string m_type;
		private int m_typeId;
		private bool m_isRepaired;
	}
}
