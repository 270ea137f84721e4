/*
 * Carries a ClavisId, three IdNameItem references and a Measure flag, and validates itself through
 * IDataErrorInfo. Only Id is checked, so ClavisId, the IdNameItem properties and Measure may hold
 * any value, including null, without failing validation. IsValid and the interface indexer both
 * route through GetValidationError. The Error property returns whatever result that method stored
 * last.
 */
using System;
using System.ComponentModel;

namespace Quavoria.UP.Base.Models.ParameterDatabase
{
    public class ClavisIndexExtended : IDataErrorInfo
    {
        string IDataErrorInfo.Error => error;

        string IDataErrorInfo.this[string propertyName] => GetValidationError(propertyName);

        public int Id { get; set; }
        public int ClavisId { get; set; }
        public IdNameItem BaseType { get; set; }
        public IdNameItem BenchGroup { get; set; }
        public bool Measure { get; set; }
        public IdNameItem Store { get; set; }

        public ClavisIndexExtended()
        {
        }

        /// <summary>
        /// Copies the arguments but not Id, so an object built here fails IsValid until Id is given
        /// a positive value.
        /// </summary>
        public ClavisIndexExtended(
            int clavisId,
            IdNameItem baseType,
            IdNameItem benchGroup,
            bool measure,
            IdNameItem store)
        {
            ClavisId = clavisId;
            BaseType = baseType;
            BenchGroup = benchGroup;
            Measure = measure;
            Store = store;
        }

        private static readonly string[] ValidatedProperties = { "Id" };

        /// <summary>
        /// True only when every name in ValidatedProperties yields null. Reading it also rewrites
        /// error, which changes what IDataErrorInfo.Error reports.
        /// </summary>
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
        /// Array.IndexOf compares strings case-sensitively, so "id" is treated as unvalidated and
        /// returns null.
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

        /// <summary>
        /// Reads the named property by reflection from the runtime type and converts it with
        /// Convert.ToInt32. A name without a public property makes GetProperty return null and the
        /// GetValue call throw. An Id of -5 or 0 yields "Id missing!", while 1 passes.
        /// </summary>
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

        /// <summary>
        /// Null, empty and whitespace-only values all count as missing. For example, "  " trims to
        /// empty and returns true.
        /// </summary>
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
