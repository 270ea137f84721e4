/*
 * Holds an Id and a Clavis and reports its validation state through IDataErrorInfo, checking only
 * Id. The interface indexer and IsValid both go through GetValidationError. GetValidationError
 * stores its result in the error field, and the Error property returns that field, so Error
 * reflects whichever check ran last. Id must be above zero to pass.
 */
using System;
using System.ComponentModel;

namespace Quavoria.UP.Base.Models.ParameterDatabase
{
    public class ClavisIndex : IDataErrorInfo
    {
        string IDataErrorInfo.Error => error;

        string IDataErrorInfo.this[string propertyName] => GetValidationError(propertyName);

        public int Id { get; set; }
        public Clavis Clavis { get; set; }

        /// <summary>
        /// Leaves Id at 0, which IsValid rejects until Id is set to a positive value.
        /// </summary>
        public ClavisIndex()
        {
        }

        /// <summary>
        /// Sets only Clavis, so Id stays 0 and the object is invalid until Id is assigned.
        /// </summary>
        public ClavisIndex(Clavis clavis)
        {
            Clavis = clavis;
        }

        /// <summary>
        /// These are the names that IsValid checks and the only names GetValidationError answers
        /// for. Each must match a public property, because the Validate helpers look the property
        /// up by reflection.
        /// </summary>
        private static readonly string[] ValidatedProperties = { "Id" };

        public bool IsValid
        {
            get
            {
                foreach (var property in ValidatedProperties)
                    if (GetValidationError(property) != null)
                        return false;

                return true;
            }
        }

        private string error;

        /// <summary>
        /// For names outside ValidatedProperties it returns null and leaves error untouched. For
        /// "Id" it resets error first, so a corrected Id clears an earlier message. Example: Id 0
        /// gives "Id missing!" and Id 7 gives null.
        /// </summary>
        private string GetValidationError(string propertyName)
        {
            if (Array.IndexOf(ValidatedProperties, propertyName) < 0)
                return null;

            error = null;

            if (propertyName == "Id")
                error = ValidateIntZero("Id");

            return error;
        }

        private string ValidateString(string propertyName)
        {
            if (IsStringMissing(GetType().GetProperty(propertyName).GetValue(this, null)))
                return propertyName + " missing!";

            return null;
        }

        private string ValidateInt(string propertyName)
        {
            if (IsInvalid(Convert.ToInt32(GetType().GetProperty(propertyName).GetValue(this, null))))
                return propertyName + " missing!";

            return null;
        }

        private string ValidateIntZero(string propertyName)
        {
            if (IsInvalidExcludeZero(Convert.ToInt32(GetType().GetProperty(propertyName).GetValue(this, null))))
                return propertyName + " missing!";

            return null;
        }

        private string ValidateDouble(string propertyName)
        {
            if (IsInvalid(Convert.ToDouble(GetType().GetProperty(propertyName).GetValue(this, null))))
                return propertyName + " missing!";

            return null;
        }

        private string ValidateDatetime(string propertyName)
        {
            if (IsDateMissing(Convert.ToDateTime(GetType().GetProperty(propertyName).GetValue(this, null))))
                return propertyName + " missing!";

            return null;
        }

        private static bool IsStringMissing(object value)
        {
            if (value == null)
                return true;

            return string.IsNullOrEmpty(value.ToString()) || value.ToString().Trim() == string.Empty;
        }

        private static bool IsInvalid(int value)
        {
            return value < 0;
        }

        private static bool IsInvalidExcludeZero(int value)
        {
            // Zero counts as invalid here, unlike IsInvalid(int), which accepts 0 and rejects only
            // negatives.
            return value <= 0;
        }

        private static bool IsInvalid(double value)
        {
            return value <= 0;
        }

        private static bool IsDateMissing(DateTime value)
        {
            return false;
        }
    }
}
