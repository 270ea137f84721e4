/*
 * Holds an ExtClavisId, four IdNameItem references, two flags and a Comment string, and reports
 * validation through IDataErrorInfo. Validation looks only at Id, which must be positive. Comment
 * and the references are not checked even when they are null or empty. GetValidationError writes
 * each result to the error field, so IDataErrorInfo.Error shows the outcome of the latest indexer
 * call or IsValid read.
 */
using System;
using System.ComponentModel;

namespace Quavoria.UP.Base.Models.ParameterDatabase
{
    public class ClavisIndexLimitInfo : IDataErrorInfo
    {
        string IDataErrorInfo.Error => error;

        string IDataErrorInfo.this[string propertyName] => GetValidationError(propertyName);

        public int Id { get; set; }
        public int ExtClavisId { get; set; }
        public IdNameItem LimitType { get; set; }
        public IdNameItem Evaluation { get; set; }
        public IdNameItem EvalEnum { get; set; }
        public bool StoreLimit { get; set; }
        public IdNameItem Code { get; set; }
        public bool OverrideProtected { get; set; }
        public string Comment { get; set; }

        public ClavisIndexLimitInfo()
        {
        }

        /// <summary>
        /// Sets every property except Id, which stays 0 and makes IsValid false until it is
        /// assigned.
        /// </summary>
        public ClavisIndexLimitInfo(
            int extClavisId,
            IdNameItem limitType,
            IdNameItem evaluation,
            IdNameItem evalEnum,
            bool storeLimit,
            IdNameItem code,
            bool overrideProtected,
            string comment
        )
        {
            ExtClavisId = extClavisId;
            LimitType = limitType;
            Evaluation = evaluation;
            EvalEnum = evalEnum;
            StoreLimit = storeLimit;
            Code = code;
            OverrideProtected = overrideProtected;
            Comment = comment;
        }

        /// <summary>
        /// Adding a name here also needs a matching branch in GetValidationError. Otherwise the
        /// name passes the IndexOf test, error is reset to null, and the name always validates.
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
        /// Resetting error before the check means a passing Id clears any message left by an
        /// earlier failure.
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

        /// <summary>
        /// Reads the named property by reflection and converts it to double. Values at or below 0
        /// give the "missing!" message, while NaN compares false with 0 and passes.
        /// </summary>
        private string ValidateDouble(string propertyName)
        {
            if (IsInvalid(Convert.ToDouble(GetType().GetProperty(propertyName).GetValue(this, null))))
                return propertyName + " missing!";

            return null;
        }

        /// <summary>
        /// IsDateMissing returns false for every date, so this returns null whenever the conversion
        /// succeeds. Convert.ToDateTime throws if the property value cannot be converted.
        /// </summary>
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

        /// <summary>
        /// Negative values are rejected and zero is accepted. IsInvalidExcludeZero is the stricter
        /// variant that also rejects zero.
        /// </summary>
        private static bool IsInvalid(int value)
        {
            return value < 0;
        }

        private static bool IsInvalidExcludeZero(int value)
        {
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
