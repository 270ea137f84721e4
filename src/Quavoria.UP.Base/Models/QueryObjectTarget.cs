/*
 * Identifies what a query object targets; explicit values keep each member's integer fixed under
 * casts. Undefined (0) is the default, and values run 1 to 40 without gaps.
 */
namespace Quavoria.UP.Base.Models
{
    public enum QueryObjectTarget
    {
        Undefined = 0,

        Time = 1,

        LastNMeasurements = 2,

        TestRepetition = 3,

        TestBench = 4,

        Type = 5,

        BaseType = 6,

        Serial = 7,

        ReferenceUnits = 8,

        TopNGroupBy = 9,

        ErrorCode = 10,

        ErrorSequence = 11,

        ErrorGroups = 12,

        OrderBy = 13,

        AdditionalKeys = 14,

        AdditionalInfo = 15,

        Instance = 16,

        TestKind = 17,

        ShiftNames = 18,

        ErrorPosition = 19,

        ResamplingProcedure = 20,

        ResamplingGroup = 21,

        Mode = 22,

        Location = 23,

        Signal = 24,

        Channel = 25,

        Instrument = 26,

        Parameter = 27,

        SensorGroup = 28,

        ProcessingUnit = 29,

        BlockLength = 30,

        ResamplingType = 31,

        RevisionPerBlock = 32,

        SendEveryXRevision = 33,

        Store = 34,

        Measure = 35,

        Evaluation = 36,

        #region reference database

        /// <summary>
        /// Members 37 to 40 form the reference database region.
        /// </summary>
        EvaluationEnum = 37,

        StoreLimit = 38,

        OverrideProtected = 39,

        LimitType = 40,

        #endregion

        /// <summary>
        /// Numbering jumps from 40 to 50, so 41 to 49 name no member and Enum.IsDefined is false
        /// for them.
        /// </summary>
        ErrorCategories = 50,

        TestResult = 51,

        ApplicantId = 52,

        /// <summary>
        /// The only lower-case member; Enum.Parse without ignoreCase matches ipConfigId exactly.
        /// </summary>
        ipConfigId = 53
    }
}
