/*
 * Builds T-SQL text for a Microsoft SQL Server result database and runs it through the passed
 * IDbManager. Results come back as DataTables or DataSets, or, in the DO variants, as records
 * converted by WebPalFunctions. Most methods start from a fixed SELECT, append the WHERE string
 * that dbManager.DbCommands builds from the model's QueryObjectList, add fixed conditions with
 * WHERE or AND depending on whether that string was empty, and end with GROUP BY or ORDER BY.
 * Several methods change the shared QueryObjectList while they run, and the multi-database methods
 * switch dbManager.ConnectionString per line. Some reports are one batch that creates, fills and
 * reads temporary tables.
 */
using Quavoria.UP.Base.FileDownload;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Quavoria.UP.Database.Models
{
    /// <summary>
    /// This class offers methods, which can be used on a Microsoft SQL Server result database.
    /// </summary>
    public class MsSqlResultDbCommands : MsSqlDbCommands, IResultDbCommands
    {
        /// <summary>
        /// This constructor calls the default constructor of the base class <see cref="MsSqlDbCommands">MsSqlDbCommands class</see>.
        /// </summary>
        public MsSqlResultDbCommands()
        {
        }

        #region interface IRepetitiveAnalysis
        /// <summary>
        /// This method returns the count of repetitions from the results in the database.<br></br>
        /// The method uses the parameters set in the interface IRepetitiveAnalysis.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="repetitiveAnalysisModel"></param>
        /// <returns></returns>
        public DataTable GetRepetitionCount(IDbManager dbManager, IRepetitiveAnalysis repetitiveAnalysisModel)
        {
            // Each MainData row is reduced to its ISO week from dbo.IsoWeek and to its day.
            // dateadd(DAY, 0, datediff(day, 0, [Time])) counts whole days from day 0 and adds them
            // back, which drops the time part, so a reading at 14:35 becomes 00:00 of the same
            // day. Serials are then counted per week, day, Ordinal and Result inside the derived
            // table that the outer SELECT * reads.
            string query = "SELECT * FROM (SELECT dbo.IsoWeek([Time]) as CWeek, dateadd(DAY, 0, datediff(day, 0, [Time])) as CDay, COUNT(Serial) As Number, Ordinal, Result FROM MainData";

            // With no other filters the repetition filter is the whole where string.
            string whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, repetitiveAnalysisModel.QueryObjectList, 0, false);
            if (String.IsNullOrEmpty(whereString))
            {
                // With MaxRepetitions 3, rows with Ordinal 1, 2 or 3 are counted and rows with
                // Ordinal 4 or higher are dropped.
                whereString = " WHERE Ordinal <= " + repetitiveAnalysisModel.MaxRepetitions.ToString();
            }
            else
            {
                // A non-empty filter string already holds the WHERE keyword, so the limit is
                // joined with AND and narrows the filtered rows.
                whereString = whereString + " AND Ordinal <= " + repetitiveAnalysisModel.MaxRepetitions.ToString();
            }
            string overallQuery = query + whereString;

            // The closing parenthesis and alias q end the derived table, so the grouping happens
            // inside it and the outer query only sorts by the aliases CWeek and CDay. GROUP BY
            // repeats the full week and day expressions because SQL Server does not accept
            // select-list aliases there.
            string theRest = @" GROUP BY dbo.IsoWeek(Time), dateadd(DAY, 0, datediff(day, 0, [Time])), Ordinal, Result) q
                               ORDER BY CWeek, CDay, Ordinal";
            overallQuery = overallQuery + theRest;
            return dbManager.GetDataTable("Data", overallQuery);
        }
        #endregion
        #region interface IThematicModel
        /// <summary>
        /// This method returns a data table which restricts the amount of tested good and bad unts (also b and h unit) to the
        /// criterias set in the the interface IThematicModel object.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="tm"></param>
        /// <returns></returns>
        public DataTable GetTestCount(IDbManager dbManager, IThematicModel tm)
        {
            // IsBaseType decides whether units are grouped by MainData.BaseType or MainData.Type.
            // The same flag picks the lookup table for TypeName and the GROUP BY column below, so
            // all three places follow one choice.
            bool bBaseType = tm.QueryObjectList.IsBaseType();

            // The outer SELECT wraps the grouped rows as main and resolves TypeName and BenchName
            // per row with correlated subqueries. This keeps the name columns out of the GROUP BY
            // of the inner query.
            string query = " SELECT main.*, " + (
                bBaseType ?
                "(SELECT BaseTypeId.[Text] FROM BaseTypeId WHERE Id = main.TypeId) as TypeName," :
                "(SELECT TypeId.[Name] FROM TypeId WHERE Id = main.TypeId) as TypeName,")
                + "(SELECT BenchId.[Name] FROM BenchId WHERE Id = main.BenchId) as BenchName FROM (";

            if (bBaseType)
            {
                query += "SELECT MainData.BaseType as TypeId,";
            }
            else
            {
                query += "SELECT MainData.Type as TypeId,";
            }
            // dbo.HasResult is summed per group: matches for 1 give GoodUnits, and matches for 2
            // and 4 together give BadUnits. COUNT(*) counts every row whatever its result.
            // DateFrom and DateUntil are the earliest and latest Time in the group.
            query += @"MainData.TestBench as BenchId, SUM(dbo.HasResult(MainData.Result,1)) AS GoodUnits, SUM(dbo.HasResult(MainData.Result,2)) + SUM(dbo.HasResult(MainData.Result,4)) AS BadUnits, COUNT(*) AS AllUnits,  MIN([Time]) as DateFrom, MAX([Time]) as DateUntil FROM MainData";

            // The filter string is placed between FROM MainData and GROUP BY, so it must be a full
            // WHERE clause or empty.
            string whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, tm.QueryObjectList, 0, false);
            string fullQuery = query + whereString;

            // The grouping column matches the TypeId column chosen above, which gives one row per
            // type or base type and test bench.
            if (bBaseType)
            {
                fullQuery += @" GROUP BY MainData.BaseType, MainData.TestBench ";

            }
            else
            {
                fullQuery += @" GROUP BY MainData.[Type], MainData.TestBench";
            }

            // Closes the derived table that the outer SELECT opened with FROM (.
            fullQuery += ") main";
            return dbManager.GetDataTable("Data", fullQuery);
        }

        /// <summary>
        /// This method gets the data for the overall count of good and bad units and the count of the filtered
        /// counts for good and bad units, where filtering is done by the properties in QueryObjects. <br></br>
        /// This call is needed for <see cref="WPFResultKpis">WPFResultKpis</see> and is generally called in the method 
        /// GetTestCountOverview.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="tm"></param>
        /// <returns>returns the query string</returns>
        private string GetTestCountOverall(IDbManager dbManager, IThematicModel tm)
        {
            
            // GoodUnits is reported net of warnings. The inner sum counts every good result and
            // the outer select subtracts the rows flagged by dbo.IsWarning, so 100 good units of
            // which 7 carry a warning give GoodUnits 93 and Warnings 7. The literal 'Overall' in
            // Category marks this row once it is combined with the Filtered row. The LEFT JOIN
            // keeps units that have no ErrorData rows.
            string query = @"SELECT q.Category, (q.GoodUnits - q.Warnings) As GoodUnits, q.BadUnits, q.Warnings, q.NotEvaluatedUnits, q.AllUnits FROM (SELECT 'Overall' as Category,
                                    SUM(dbo.HasResult(MainData.Result, 1)) AS GoodUnits,
                                    SUM(dbo.HasResult(MainData.Result, 3)) AS NotEvaluatedUnits,
                                    SUM(dbo.HasResult(MainData.Result, 2)) + SUM(dbo.HasResult(MainData.Result, 4)) AS BadUnits,
                                    SUM(dbo.IsWarning(ErrorData.FkIdent, MainData.Result)) as Warnings,
                                    COUNT(*) AS AllUnits
                                    FROM MainData LEFT JOIN ErrorData ON MainData.PkIdent = ErrorData.FkIdent";

            // Only filters with these two targets stay in force for the overall row; every other
            // query object is switched off in the loop below.
            List<QueryObjectTarget> queryObjectTargets = new List<QueryObjectTarget> { QueryObjectTarget.Time, QueryObjectTarget.LastNMeasurements };

            // Remembers the targets that were already Omit on entry, so that the restore loop
            // further down does not switch them on.
            List<QueryObjectTarget> inactiveTargets = new List<QueryObjectTarget>();
            tm.QueryObjectList.QueryObjects.Select(i => { return i.Target; }).ToList();

            // Every filter except Time and LastNMeasurements is switched to Omit, so that the overall row
            // is limited only by date and TOP N. Targets that were already Omit are remembered so
            // they are left that way afterwards.
            foreach (var qo in tm.QueryObjectList.QueryObjects) 
            {
                if (qo.SqlWhereConstruction == SqlWhere.Omit) 
                {
                    inactiveTargets.Add(qo.Target);
                }

                if (!queryObjectTargets.Contains(qo.Target)) 
                {
                    qo.SqlWhereConstruction = SqlWhere.Omit;
                }
            }

            // The additional where conditions are removed from the list itself and are not put
            // back at the end. Later queries built from the same list therefore run without them.
            if (tm.QueryObjectList.SqlAdditionalWhereConditions.Count > 0)
            {
                tm.QueryObjectList.SqlAdditionalWhereConditions.Clear();
            }

            string whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, tm.QueryObjectList, 0, false);
            // The ErrorData.Nr condition keeps, for each unit, either the unmatched row of the
            // LEFT JOIN (Nr IS NULL) or its error rows with Nr 0, instead of one row per error
            // entry. The trailing ') q' closes the derived table whose outer select computes the
            // net GoodUnits.
            whereString += (String.IsNullOrEmpty(whereString) ? " WHERE" : " AND") + " (ErrorData.Nr = 0 OR ErrorData.Nr IS NULL)) q";

            // Puts the list back into its active state. Every target other than Time and
            // LastNMeasurements that was not Omit on entry is set to AndConcatenation, whatever
            // construction it had before.
            foreach (var qo in tm.QueryObjectList.QueryObjects) 
            {
                // The single & evaluates both Contains calls; the outcome is the same as with &&.
                if (!queryObjectTargets.Contains(qo.Target) & !inactiveTargets.Contains(qo.Target))
                {
                    qo.SqlWhereConstruction = SqlWhere.AndConcatenation;
                }
            }

            return query + whereString;
        }

        /// <summary>
        /// This method gets the data for the overall count of good and bad units and the count of the filtered
        /// counts for good and bad units, where filtering is done by the properties in QueryObjects. <br></br>
        /// This call is needed for <see cref="WPFResultKpis">WPFResultKpis</see> and is called in the method 
        /// GetTestCountOverview.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="tm"></param>
        /// <returns>returns the query string</returns>
        private string GetTestCountFiltered(IDbManager dbManager, IThematicModel tm)
        {
            // useProxyQuery becomes true only when the first LastNMeasurements object is a
            // TopNQueryObject that is both active and marked UseAsProxy. In that case no proxy
            // subquery is built, and the Filtered row is made from the full filter list in one
            // WHERE clause.
            bool useProxyQuery = false;
            if (tm.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.LastNMeasurements; })) 
            {
                // Only the first query object with this target is examined. If it is not a
                // TopNQueryObject, useProxyQuery stays false.
                if (tm.QueryObjectList.QueryObjects
                    .Where(i => { return i.Target == QueryObjectTarget.LastNMeasurements; })
                    .First() is TopNQueryObject topNQueryObject) 
                {
                    if (topNQueryObject.IsActive & topNQueryObject.UseAsProxy) 
                    {
                        useProxyQuery = true;
                    }
                }
            }

            string query = "";
            string proxyQuery = "";
            string whereString = "";

            //Invert selection for proxy query
            if (!useProxyQuery) 
            {
                // Generate a proxy query, to use a where-clause like "PkIdent IN (query)"

                proxyQuery = "SELECT PkIdent FROM MainData LEFT JOIN ErrorData ON MainData.PkIdent = ErrorData.FkIdent";

                // As in GetTestCountOverall, only the Time and LastNMeasurements filters stay
                // active while the proxy WHERE is built. The proxy therefore selects the units
                // that the time range and the last-N limit pick on their own.
                List<QueryObjectTarget> queryObjectTargets = new List<QueryObjectTarget> { QueryObjectTarget.Time, QueryObjectTarget.LastNMeasurements };

                // Holds the targets already Omit on entry, so that the restore loop below leaves
                // them off.
                List<QueryObjectTarget> inactiveTargets = new List<QueryObjectTarget>();
                tm.QueryObjectList.QueryObjects.Select(i => { return i.Target; }).ToList();

                foreach (var qo in tm.QueryObjectList.QueryObjects)
                {
                    if (qo.SqlWhereConstruction == SqlWhere.Omit)
                    {
                        inactiveTargets.Add(qo.Target);
                    }

                    if (!queryObjectTargets.Contains(qo.Target))
                    {
                        qo.SqlWhereConstruction = SqlWhere.Omit;
                    }
                }

                // The cleared additional conditions stay cleared, so the main Filtered WHERE built
                // later from the same list no longer contains them either.
                if (tm.QueryObjectList.SqlAdditionalWhereConditions.Count > 0)
                {
                    tm.QueryObjectList.SqlAdditionalWhereConditions.Clear();
                }

                whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, tm.QueryObjectList, 0, false);
                // The proxy applies the same ErrorData.Nr condition as the counting query, over
                // the same LEFT JOIN.
                whereString += (String.IsNullOrEmpty(whereString) ? " WHERE" : " AND") + " (ErrorData.Nr = 0 OR ErrorData.Nr IS NULL)";

                // All other filters that were active on entry are switched back on as
                // AndConcatenation before the main WHERE is built. That WHERE then holds the full
                // filter set again.
                foreach (var qo in tm.QueryObjectList.QueryObjects)
                {
                    if (!queryObjectTargets.Contains(qo.Target) & !inactiveTargets.Contains(qo.Target))
                    {
                        qo.SqlWhereConstruction = SqlWhere.AndConcatenation;
                    }
                }

                // The proxy gets no closing parenthesis here; it is placed inside PkIdent IN ( ...
                // ) when the Filtered query is closed below.
                proxyQuery += whereString;
            }

            // Generate query

            query = @"SELECT q.Category, (q.GoodUnits - q.Warnings) As GoodUnits, q.BadUnits, q.Warnings, q.NotEvaluatedUnits, q.AllUnits FROM (SELECT 'Filtered' as Category,
                                    SUM(dbo.HasResult(MainData.Result, 1)) AS GoodUnits,
                                    SUM(dbo.HasResult(MainData.Result, 3)) AS NotEvaluatedUnits,
                                    SUM(dbo.HasResult(MainData.Result, 2)) + SUM(dbo.HasResult(MainData.Result, 4)) AS BadUnits,
                                    SUM(dbo.IsWarning(ErrorData.FkIdent, MainData.Result)) as Warnings,
                                    COUNT(*) AS AllUnits
                                    FROM MainData LEFT JOIN ErrorData ON MainData.PkIdent = ErrorData.FkIdent";

            // This WHERE string is built from the list with every user filter active, since the
            // non-proxy branch restored them above.
            whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, tm.QueryObjectList, 0, false);

            // With an active proxy TopN object, the last-N limit is already part of this WHERE
            // string, so the derived table is closed directly.
            if (useProxyQuery)
            {
                whereString += (String.IsNullOrEmpty(whereString) ? " WHERE" : " AND") + " (ErrorData.Nr = 0 OR ErrorData.Nr IS NULL)) q";
            }
            else 
            {
                // Otherwise the rows must also lie in the PkIdent set of the proxy query, which
                // was limited by time and last-N only. The other filters then narrow that set
                // instead of being applied together with the last-N selection.
                whereString += (String.IsNullOrEmpty(whereString) ? " WHERE" : " AND") + " (ErrorData.Nr = 0 OR ErrorData.Nr IS NULL) AND PkIdent IN (" + proxyQuery + ")) q";
            }
            return query + whereString;
        }

        /// <summary>
        /// This method returns count of good and bad units and the count of the filtered
        /// counts for good and bad units, where filtering is done by the properties in QueryObjects and <br></br>
        /// the overall count of good and bad units. 
        /// This call is needed for <see cref="WPFResultKpis">WPFResultKpis</see>.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="tm"></param>
        /// <returns>returns an a datatable</returns>
        public DataTable GetTestCountOverview(IDbManager dbManager, IThematicModel tm)
        {
            // The Filtered query is built first. Each builder switches filters to Omit and
            // restores them, so the list is back in its active state between the two calls.
            string queryFiltered = GetTestCountFiltered(dbManager, tm);
            // UNION puts the Overall and Filtered rows into one table. Their Category values
            // differ, so the duplicate removal of UNION never merges them. No ORDER BY fixes which
            // row comes first.
            string queryOverall = GetTestCountOverall(dbManager, tm) + " UNION " + queryFiltered;
            return dbManager.GetDataTable("TestCountOverview", queryOverall);
        }

        /// <summary>
        /// This method returns count of good and bad units and the count of the filtered
        /// counts for good and bad units, where filtering is done by the properties in QueryObjects and <br></br>
        /// the overall count of good and bad units, where the result is in an object, which is defined for output.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="tm"></param>
        /// <returns>returns an a datatable</returns>
        public List<ResultCountOverviewOds_Record> GetTestCountOverviewDO(IDbManager dbManager, IThematicModel tm)
        {
            DataTable resset = GetTestCountOverview(dbManager, tm);
            // A null table becomes an exception here, so WebPalFunctions is only called with a
            // table.
            if (resset == null)
            {
                throw new Exception("GetTestCountOverview returned a null object.");
            }
            return WebPalFunctions.GetTestCountOverview(resset);
        }

        #endregion
        #region interface ITopNRejects
        /// <summary>
        /// This method returns the optionally filtered, TopN errors grouped<br></br>
        /// by the selection in the filter provider from a Microsoft SQL Server.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="topNRejectsModel"></param>
        /// <returns></returns>
        public DataTable GetTopNRejects(IDbManager dbManager, ITopNRejects topNRejectsModel)
        {
            string whereString = "";
            string groupByTarget = "";
            string groupBy = "";

            // check for groupby query object target
            if (topNRejectsModel.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.TopNGroupBy; }))
            {
                if (topNRejectsModel.QueryObjectList.QueryObjects
                    .Where(i => { return i.Target == QueryObjectTarget.TopNGroupBy; })
                    .First() is GroupByQueryObject ob)
                {
                    dbManager.DbCommands.GetSqlWherePartString(ob);
                    // GroupByTarget follows the Cnt column in the select list and GroupBy follows
                    // GROUP BY, so every column named in GroupByTarget must also be covered by
                    // GroupBy.
                    groupByTarget = ob.GroupByTarget;
                    groupBy = ob.GroupBy;
                }
            }

            whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, topNRejectsModel.QueryObjectList, 0, false);
            // Only error rows with Nr 0 are counted.
            whereString += (String.IsNullOrEmpty(whereString) ? " WHERE" : " AND") + " ErrorData.Nr = 0";

            // Additional where condition depending on the "IsCallback" field.
            if (topNRejectsModel is ThematicModel model) 
            {
                // For a ThematicModel with IsCallback set, rows are further limited to
                // MainData.Result 2 or 4. These are the two result values that the count methods
                // add up as BadUnits.
                if (model.IsCallback) 
                {
                    if (String.IsNullOrEmpty(whereString))
                    {
                        whereString = " WHERE MainData.Result IN (2,4) ";
                    }
                    else 
                    {
                        whereString += " AND MainData.Result IN (2,4) ";
                    }
                }
            }

            // TOP with ORDER BY Cnt DESC returns the N largest groups. With TopNCount 3 and groups
            // of 40, 25, 25 and 10, the first three come back. COUNT(DISTINCT MainData.PkIdent)
            // counts units, so a unit with several matching error rows in one group counts once.
            // The inner joins drop error rows whose ids have no match in any joined lookup table.
            string query = @" SELECT TOP " + topNRejectsModel.TopNCount.ToString() + " COUNT(DISTINCT MainData.PkIdent) AS Cnt," + groupByTarget + @" FROM ErrorData 
                                            INNER JOIN MainData ON ErrorData.FkIdent = MainData.PkIdent 
                                            INNER JOIN ErrorCodes ON ErrorCodes.PkInternCode = ErrorData.FkInternCode
                                            INNER JOIN TypeId ON MainData.[Type] = TypeId.Id
                                            INNER JOIN BaseTypeId ON MainData.BaseType = BaseTypeId.Id
                                            INNER JOIN BenchId ON MainData.TestBench = BenchId.Id
                                            INNER JOIN LocationId ON ErrorData.FkLocation = LocationId.Id
                                            INNER JOIN ModeId ON ErrorData.FkMode = ModeId.Id
                                            INNER JOIN InstrumentId ON ErrorData.FkInstrument = InstrumentId.Id
                                            INNER JOIN InstrParamId ON ErrorData.FkParameter = InstrParamId.Id
                                            INNER JOIN InstanceId ON ErrorData.FkChannel = InstanceId.Id " + whereString + @" GROUP BY " + groupBy + @" ORDER BY Cnt DESC";
            return dbManager.GetDataTable("TopNRejects", query);
        }
        #endregion
        #region interfaceIRejectMessages
        /// <summary>
        /// This method returns error messages for a measurement result<br></br>
        /// from a Microsoft SQL Server database.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="rejectMessagesModel"></param>
        /// <returns></returns>
        public DataTable GetRejectMessages(IDbManager dbManager, IRejectMessages rejectMessagesModel)
        {
            /*
             * Temporary table #TR is needed because T-SQL has only table-views which are 
             * substituting the fields Text with the referenced text form the referenced tables.
             * This representation is not possible, because the error messages are needed.
             * In addition there is a troublesome bug in the data type nTEXT which is needed for the
             * error messages in MainData due to the length of the messages. There is an
             * odd mapping error in which the referential sorting data are being used for calculationg the 
             * TEXT order instead of the TEXT content. This leads to the problem that no partitioning is posible
             * Therefore the DB stored procedure spDSUpdateMainDataCache.sql wihap a partition is used to 
             * pre select the first error of a serial.
            */
            #region query part1

            string query = @"CREATE TABLE #TR
                    (
                        MainData_PkIdent			int, 
                        BenchID_BenchGroup			int, 
                        BenchID_LongName			nvarchar(50),
                        MainData_Type				int, 
                        TypeID_LongName			nvarchar(50), 
                        BaseTypeID_Text			nvarchar(80), 
                        BaseTypeID_Id				int, 
                        MainData_Serial			nvarchar(200), 
                        MainData_Time				DATETIME, 
                        ErrorData_Nr				int, 
                        MainData_ThisLast			int,
                        MainData_TimeOfNextMeasurement DATETIME,
                        MainData_Result			int,
                        ResultID_Text				nvarchar(50),
                        MainData_Ordinal			int, 
                        ErrorData_FkInternCode		int, 
                        ErrorCodes_Text			nvarchar(200),
                        ModeId_Text				nvarchar(80),
                        ErrorData_FehlerWert		float, 
                        ErrorData_FehlerGrenze		float, 
                        UnitId_Text				nvarchar(50), 
                        InstrumentId_Text			nvarchar(80),
                        InstanceId_Text			nvarchar(80),
                        LocationId_Text			nvarchar(80), 
                        InstrParamId_Text			nvarchar(80),
                        ErrorData_FehlerPosition	float, 
                        FirstErrorTbl_FkInternCode int, 
                        MainData_TestKind			int, 
                        TestKindID_Text			nvarchar(40)
                    ) ";
            #endregion

            #region query part2
            // Part two fills #TR from a derived table main. The WHERE string added later is
            // followed by ') main', so it must be a WHERE clause or empty. The error lookups are
            // inner-joined inside the parenthesized group, and that group is left-joined to
            // MainData. A unit without error data therefore still appears once with null error
            // columns. Bench, type and base type names are resolved per row by correlated
            // subqueries, and dbo.FirstError is evaluated for every row of main.
            query += @"

                        INSERT INTO  #TR
                                    (
                                     MainData_PkIdent,			
                                     BenchID_BenchGroup,			
                                     BenchID_LongName,
                                     MainData_Type,				
                                     TypeID_LongName,			
                                     BaseTypeID_Text,			
                                     BaseTypeID_Id,				
                                     MainData_Serial,			
                                     MainData_Time,				
                                     ErrorData_Nr,				
                                     MainData_ThisLast,	
                                     MainData_TimeOfNextMeasurement,		
                                     MainData_Result,			
                                     ResultID_Text,				
                                     MainData_Ordinal,			
                                     ErrorData_FkInternCode,		
                                     ErrorCodes_Text,			
                                     ModeId_Text,				
                                     ErrorData_FehlerWert,		
                                     ErrorData_FehlerGrenze	,		
                                     UnitId_Text,				
                                     InstrumentId_Text,			
                                     InstanceId_Text,				
                                     LocationId_Text,			
                                     InstrParamId_Text,			
                                     ErrorData_FehlerPosition,
                                     FirstErrorTbl_FkInternCode,		
                                     MainData_TestKind,			
                                     TestKindID_Text			
                                    )
            
                                    SELECT 
                                    main.PkIdent , 
                                        (SELECT BenchID.BenchGroup FROM BenchID WHERE Id = main.TestBench) , 
                                        (SELECT BenchID.LongName FROM BenchID WHERE Id = main.TestBench)  , 
                                        main.Type,
                                        (SELECT TypeId.LongName FROM TypeId WHERE Id = main.Type)  , 
                                        (SELECT BaseTypeID.Text FROM BaseTypeID WHERE Id = main.BaseType), 
                                        main.BaseType, 
                                        main.Serial , 
                                        main.Time, 
                                        main.Nr, 
                                        main.ThisLast, 
                                        main.TimeOfNextMeasurement, 
                                        main.Result , 
                                        main.ResultText , 
                                        main.Ordinal, 
                                        main.FkInternCode, 
                                        main.ErrorText,
                                        main.Mode , 
                                        main.FehlerWert, 
                                        main.FehlerGrenze, 
                                        main.Unit, 
                                        main.Instrument, 
                                        main.Channel, 
                                        main.Location, 
                                        main.IpParam, 
                                        main.FehlerPosition,
                                        main.FirstError,  
                                        main.TestKind, 
                                        main.TestKindName 

                                    FROM 
                                    (SELECT MainData.PkIdent , 
                                                MainData.Type,
                                                MainData.BaseType,
			                                    MainData.TestBench,
                                                MainData.Serial , 
                                                MainData.Time, 
                                                ErrorData.Nr, 
                                                MainData.ThisLast, 
                                                MainData.TimeOfNextMeasurement, 
                                                MainData.Result , 
                                                ResultID.Text as ResultText, 
                                                MainData.Ordinal, 
                                                ErrorData.FkInternCode, 
                                                ec.Text as ErrorText,
                                                m.Text as Mode, 
                                                ErrorData.FehlerWert, 
                                                ErrorData.FehlerGrenze, 
                                                ui.Text AS Unit, 
                                                i.Text AS Instrument, 
                                                ic.Text AS Channel, 
                                                l.Text AS Location, 
                                                ip.Text AS IpParam, 
                                                ErrorData.FehlerPosition,
                                                dbo.FirstError(MainData.PkIdent) as FirstError,  
                                                MainData.TestKind, 
                                                TestKindID.Text as TestKindName

                                     FROM MainData
                                     LEFT OUTER JOIN ([ErrorData] 
                                         INNER JOIN [ModeId] m On ErrorData.FkMode = m.Id
                                         INNER JOIN InstrumentId i ON ErrorData.FkInstrument = i.Id  
                                         INNER JOIN LocationId l ON ErrorData.FkLocation = l.Id  
                                         INNER JOIN InstrParamId ip ON ErrorData.FkParameter = ip.Id  
                                         INNER JOIN InstanceId ic ON ErrorData.FkChannel = ic.Id  
                                         INNER JOIN ErrorCodes ec ON ErrorData.FkInternCode = ec.PkInternCode  
                                         INNER JOIN UnitId ui ON ErrorData.FkUnit = ui.Id  
                                     )  ON MainData.PkIdent = ErrorData.FkIdent  
             
                                     INNER JOIN ResultID ON MainData.Result = ResultID.Id  
                                     INNER JOIN TestKindID ON MainData.TestKind = TestKindID.Id";
            #endregion

            // RejectsOnly adds a dbo.HasErrorEntry condition to the caller's QueryObjectList, and
            // the list keeps it after this method returns. It only reaches the query when no
            // serial is given, because the serial branch does not read the list.
            if (rejectMessagesModel.RejectsOnly)
            {
                AdditionalWhereCondition aw = new AdditionalWhereCondition("dbo.HasErrorEntry(ErrorData.FkIdent) = ", 1, false);
                aw.Identifier = "HasErrorEntries";
                rejectMessagesModel.QueryObjectList.AddAdditionalWhereConditions(aw);
            }

            string whereString = "";

            // Added the serial identifier to the where string to provide the possibility to use filters.
            if (!string.IsNullOrEmpty(rejectMessagesModel.Serial))
            {
                // When a serial is given, the filter list is not used and only MainData.Serial is
                // matched. Quotes in the serial are doubled by EscapeSqlString.
                whereString = " WHERE MainData.Serial = '" + EscapeSqlString(rejectMessagesModel.Serial) + "'";
            }
            else
            {
                whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, rejectMessagesModel.QueryObjectList, 0, false);


                // The ErrorSequence condition is added only when both a LastNMeasurements
                // TopNQueryObject and an ErrorSequence StaticSqlQueryObject exist and both are
                // active.
                if (rejectMessagesModel.QueryObjectList.ContainsQueryObject(QueryObjectTarget.LastNMeasurements)
                    && rejectMessagesModel.QueryObjectList.ContainsQueryObject(QueryObjectTarget.ErrorSequence))
                {
                    if (rejectMessagesModel.QueryObjectList.GetQueryObjectByKey(QueryObjectTarget.LastNMeasurements) is TopNQueryObject topNQobject
                        && rejectMessagesModel.QueryObjectList.GetQueryObjectByKey(QueryObjectTarget.ErrorSequence) is StaticSqlQueryObject staticSqlQueryObject)
                    {
                        if (topNQobject.IsActive && staticSqlQueryObject.IsActive)
                        {
                            // The static SQL object is rendered on its own. A non-empty part opens
                            // the clause with WHERE or is joined with AND, depending on whether
                            // the filter string was empty; an empty part adds nothing.
                            string whereStringPart = dbManager.DbCommands.GetSqlWherePartString(staticSqlQueryObject, dbManager, null, null);
                            if (!string.IsNullOrEmpty(whereStringPart))
                            {
                                if (string.IsNullOrEmpty(whereString))
                                {
                                    whereString = " WHERE " + whereStringPart;
                                }
                                else
                                {
                                    whereString += " AND " + whereStringPart;
                                }
                            }
                        }
                    }
                }

            }

            // Closes the derived table main and ends the INSERT. The SELECT that follows reads #TR
            // within the same batch.
            query += whereString + ") main ";

            #region query part3
            // Part three returns the #TR rows under their display names. For each row it adds the
            // last test (ThisLast = 1) and the first test (Ordinal = 1) that have the same serial
            // and type. COLLATE Latin1_General_CI_AS makes the serial comparison case-insensitive,
            // whatever collation the temporary table's column received.
            query += @" SELECT 
                    #TR.MainData_PkIdent AS PkIdent, 
                    #TR.BenchID_BenchGroup AS BenchGroup, 
                    #TR.BenchID_LongName AS Bench, 
                    #TR.TypeID_LongName AS Type, 
                    #TR.BaseTypeID_Text AS BaseType, 
                    #TR.BaseTypeID_Id AS BaseTypeId, 
                    #TR.MainData_Serial AS Serial, 
                    #TR.MainData_Time AS Time, 
                    #TR.ErrorData_Nr AS ErrorSequenceNr, 
                    #TR.MainData_ThisLast AS ThisLast, 
                    #TR.MainData_TimeOfNextMeasurement AS TimeOfNextMeasurement, 
                    #TR.MainData_Result AS ResultIdx, 
                    #TR.ResultID_Text AS Result, 
                    #TR.MainData_Ordinal AS Repeated, 
                    #TR.ErrorData_FkInternCode AS ErrorCode, 
                    #TR.ErrorCodes_Text AS ErrorText,
                    #TR.ModeId_Text AS Mode, 
                    #TR.ErrorData_FehlerWert AS Value, 
                    #TR.ErrorData_FehlerGrenze AS Limit, 
                    #TR.UnitId_Text AS Unit, 
                    #TR.InstrumentId_Text AS Instrument, 
                    #TR.InstanceId_Text AS Channel, 
                    #TR.LocationId_Text AS Location, 
                    #TR.InstrParamId_Text AS IpParam, 
                    #TR.ErrorData_FehlerPosition AS Position,  
                    #TR.FirstErrorTbl_FkInternCode AS FirstError, 
                    #TR.MainData_TestKind AS TestKindId, 
                    #TR.TestKindID_Text AS TestKindName,
 
                    lastTestMd.Result AS ThisLastResult, 
                    lastTestMd.Ordinal As ThisLastRepeated,
                    lastTestMd.Time AS TimeOfLastTest,
                    firstTestMd.Time AS TimeOfFirstTest
 
                From #TR
                LEFT JOIN  MainData lastTestMd ON (lastTestMd.Serial = [#TR].MainData_Serial collate Latin1_General_CI_AS)
                                    AND lastTestMd.Type = [#TR].MainData_Type  AND lastTestMd.ThisLast = 1  
                LEFT JOIN  MainData firstTestMd ON (firstTestMd.Serial = [#TR].MainData_Serial collate Latin1_General_CI_AS)
                                    AND firstTestMd.Type = [#TR].MainData_Type AND firstTestMd.Ordinal = 1 ";
            #endregion

            // An ORDER BY string from the filter list replaces the default. Without one, the
            // newest tests come first.
            string orderBy = dbManager.DbCommands.GetSqlOrderByString(rejectMessagesModel.QueryObjectList);
            if (String.IsNullOrEmpty(orderBy))
            {
                query += " ORDER BY [Time] DESC";
            }
            else
            {
                query += orderBy;
            }

            return dbManager.GetDataTable("RejectMessages", query);
        }

        /// <summary>
        /// This method returns additional information for a measurement result<br></br>
        /// from a Microsoft SQL Server database.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="rejectMessagesModel"></param>
        /// <returns></returns>
        public DataTable GetAdditionalInfo(IDbManager dbManager, IRejectMessages rejectMessagesModel)
        {
            #region query part1
            // DISTINCT collapses the duplicates that the LEFT JOIN with ErrorData makes when a
            // unit has several error rows, leaving one row per unit, key and value. AdditionalKeys
            // and AdditionalValues are inner-joined after the LEFT JOIN with AdditionalInfo, so
            // units without additional info rows do not appear.
            string query = @"SELECT DISTINCT
                            MainData.PkIdent,
                            AdditionalKeys.Name AS KeyName, 
                            AdditionalValues.Name AS Info,
                            BenchId.Name AS TbName
                            FROM  MainData
                            LEFT JOIN ErrorData ON MainData.PkIdent = ErrorData.FkIdent
                            LEFT JOIN AdditionalInfo ON MainData.PkIdent = AdditionalInfo.FkIdent
                            INNER JOIN BenchId ON MainData.TestBench = BenchId.Id
                            INNER JOIN AdditionalKeys ON AdditionalKeys.Id = AdditionalInfo.KeyId  
                            INNER JOIN AdditionalValues ON AdditionalValues.Id = AdditionalInfo.ValueId";
            #endregion

            string whereString;

            // As in GetRejectMessages, a given serial replaces the whole filter list.
            if (!string.IsNullOrEmpty(rejectMessagesModel.Serial))
            {
                whereString = " WHERE MainData.Serial = '" + EscapeSqlString(rejectMessagesModel.Serial) + "'";
            }
            else
            {
                whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, rejectMessagesModel.QueryObjectList, 0, false);
            }
            query = query + whereString;

            // IncludedKeys is emptied once this WHERE string exists, so keys left on the shared
            // list by earlier calls do not carry over to later queries.
            rejectMessagesModel.QueryObjectList.ClearIncludedKeys();

            return dbManager.GetDataTable("AdditionalInfo", query);
        }

        /// <summary>
        /// This method returns additional information for a measurement result<br></br>
        /// from a Microsoft SQL Server database in a defined object.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="rejectMessagesModel"></param>
        /// <returns></returns>
        public List<AdditionalInfoOds_Record> GetAdditionalInfoDO(IDbManager dbManager, IRejectMessages rejectMessagesModel, FMLine line)
        {
            DataTable resset = GetAdditionalInfo(dbManager, rejectMessagesModel);
            // Turns a null table into an exception before the line is passed on to
            // WebPalFunctions.GetAdditionalInfo.
            if (resset == null)
            {
                throw new Exception("GetAdditionalInfo returned a null object.");
            }
            return WebPalFunctions.GetAdditionalInfo(resset, line);
        }
        #endregion
        #region interfaceIRejectsByShift
        /// <summary>
        /// This method returns the segregatin of RC by shift times from a Microsoft SQL Server.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="rejectsByShiftModel"></param>
        /// <returns></returns>
        public DataTable GetRejectsByShift(IDbManager dbManager, IRejectsByShift rejectsByShiftModel)
        {
            // IsBaseType picks both the TypeId column and the table used for TypeName, as in
            // GetTestCount.
            bool bBaseType = rejectsByShiftModel.QueryObjectList.IsBaseType();

            // The outer SELECT adds TypeName per row from BaseTypeId or TypeId, matching the
            // column chosen for TypeId below.
            string query = " SELECT main.*, " + (
                bBaseType ?
                "(SELECT BaseTypeId.[Text] FROM BaseTypeId WHERE Id = main.TypeId) as TypeName " :
                "(SELECT TypeId.[Name] FROM TypeId WHERE Id = main.TypeId) as TypeName ")
                + "FROM (";

            // Each error row becomes one output row with its error text and code, plus the shift
            // name and shift id that dbo.ShiftName2 and dbo.ShiftId2 compute from MainData.Time.
            // Nothing is aggregated, so the table holds one row per error row.
            query += "SELECT ErrorCodes.Text as RejectMessage, ErrorCodes.PkInternCode as ErrorCode, dbo.ShiftName2(MainData.Time) AS ShiftName, dbo.ShiftId2(MainData.Time) AS ShiftId, ";
            if (bBaseType)
            {
                query += "MainData.BaseType as TypeId ";
            }
            else
            {
                query += "MainData.[Type] as TypeId ";
            }


            // Inner joins keep only units that have error rows with a known error code.
            query += "FROM ErrorCodes INNER JOIN ErrorData ON ErrorCodes.PkInternCode = ErrorData.FkInternCode INNER JOIN MainData " +
                                        " ON ErrorData.FkIdent = MainData.PkIdent ";

            string whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, rejectsByShiftModel.QueryObjectList, 0, false);
            // Only error rows with Nr 0 are kept.
            whereString += (String.IsNullOrEmpty(whereString) ? " WHERE" : " AND") + " ErrorData.Nr = 0";
            // ') main' closes the derived table opened in the outer SELECT.
            string fullQuery = query + whereString + ") main";
            return dbManager.GetDataTable("RejectsByShift", fullQuery);
        }

        /// <summary>
        /// This method returns the segregatin of RC by shift times from a Microsoft SQL Server in a defined object.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="rejectsByShiftModel"></param>
        /// <returns></returns>
        public List<TbRejectSv_Record> GetRejectsByShiftDO(IDbManager dbManager, IRejectsByShift rejectsByShiftModel)
        {
            // A null table is reported as an exception instead of reaching
            // WebPalFunctions.GetRejectsByShift.
            DataTable resset = GetRejectsByShift(dbManager, rejectsByShiftModel);
            if (resset == null)
            {
                throw new Exception("GetRejectsByShift returned a null object.");
            }
            return WebPalFunctions.GetRejectsByShift(resset);
        }
        #endregion
        #region interface ISingleValueStatistics
        #region interface ISingleValueStatisticsTimeSeries
        /// <summary>
        /// This method returns data for time series charting of measurement values from a Microsoft SQL Server database.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="timeSeriesModel"></param>
        /// <returns></returns>
        public DataSet GetSingleValuesTimeSeries(IDbManager dbManager, ISingleValueStatisticsTimeSeries timeSeriesModel)
        {
            DataSet dataSet = new DataSet();
            string query = "";
            string whereString = "";
            string fullQuery = "";
            // The base query pairs each ProtocolData value and its upper limit with the unit's
            // time, ordinal, serial and result.
            query = "SELECT MainData.Time AS Time, MainData.Ordinal AS Ordinal, MainData.Serial AS Serial, ProtocolData.Value AS Value, ProtocolData.ULimit AS ULimit, MainData.Result AS ResultIdx FROM ProtocolData INNER JOIN MainData ON ProtocolData.FkIdent = MainData.PkIdent ";

            // Additional where conditions are removed from the caller's list before any WHERE
            // string is built, and they are not restored.
            if (timeSeriesModel.QueryObjectList.SqlAdditionalWhereConditions.Count > 0)
            {
                timeSeriesModel.QueryObjectList.SqlAdditionalWhereConditions.Clear();
            }

            // GetSelectionPermutations returns one list of selected items per combination of the
            // MultipleSelectionTargets. Each combination gets its own query and table. An empty
            // result falls back to one query over the unsplit filter.
            List<List<IdNameTableItem>> combinations = timeSeriesModel.QueryObjectList.GetSelectionPermutations(timeSeriesModel.MultipleSelectionTargets);

            if (combinations.Count > 0)
            {
                foreach (List<IdNameTableItem> combination in combinations) 
                {
                    // Passing the combination narrows the WHERE string to the items of that one
                    // combination.
                    whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, timeSeriesModel.QueryObjectList, 0, false, combination);

                    // When the first LastNMeasurements object is a TopNQueryObject with N above 0,
                    // a second condition set is appended with AND. It is built with IncludedKeys
                    // limited to instrument, parameter, mode, location and instance. IncludedKeys
                    // is cleared right afterwards, so it must be set immediately before
                    // GetSqlWhereStringOnly.
                    if (timeSeriesModel.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.LastNMeasurements; }))
                    {
                        if (timeSeriesModel.QueryObjectList.QueryObjects
                            .Where(i => { return i.Target == QueryObjectTarget.LastNMeasurements; })
                            .First() is TopNQueryObject topNQueryObject)
                        {
                            if (topNQueryObject.N > 0)
                            {
                                timeSeriesModel.QueryObjectList.IncludedKeys = new List<QueryObjectTarget>
                                    { QueryObjectTarget.Instrument, QueryObjectTarget.Parameter, QueryObjectTarget.Mode, QueryObjectTarget.Location, QueryObjectTarget.Instance };
                                whereString += " AND " + dbManager.DbCommands.GetSqlWhereStringOnly(dbManager, timeSeriesModel.QueryObjectList, 0, true, combination);
                                timeSeriesModel.QueryObjectList.ClearIncludedKeys();
                            }
                        }
                    }

                    // Rows come back oldest first.
                    fullQuery = query + whereString + " ORDER BY [Time] ASC";
                    // The table name carries the combination's index, giving TimeSeries0,
                    // TimeSeries1 and so on in combination order.
                    DataTable d = dbManager.GetDataTable("TimeSeries" + combinations.IndexOf(combination).ToString(), fullQuery);
                    if (d != null)
                    {
                        // The TimeSeriesDescriptor extended property labels the series. One item
                        // gives its own name, and several items give their names joined with '/',
                        // so items A and B give A/B. An empty combination gets no descriptor.
                        if (combination.Count == 1)
                        {
                            d.ExtendedProperties.Add("TimeSeriesDescriptor", combination.First().Name);
                        }
                        else if(combination.Count > 1)
                        {
                            d.ExtendedProperties.Add("TimeSeriesDescriptor", String.Join("/", combination.Select(i => { return i.Name; })));
                        }
                        // Null results are skipped. The DataSet can then hold fewer tables than
                        // there are combinations, and a table's position need not match the number
                        // in its name.
                        dataSet.Tables.Add(d);
                    }
                }
            }
            else 
            {
                // Without combinations the same steps run once on the unsplit filter, and the
                // single table is named TimeSeries.
                whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, timeSeriesModel.QueryObjectList, 0, false);

                if (timeSeriesModel.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.LastNMeasurements; }))
                {
                    if (timeSeriesModel.QueryObjectList.QueryObjects
                        .Where(i => { return i.Target == QueryObjectTarget.LastNMeasurements; })
                        .First() is TopNQueryObject topNQueryObject)
                    {
                        if (topNQueryObject.N > 0)
                        {
                            timeSeriesModel.QueryObjectList.IncludedKeys = new List<QueryObjectTarget>
                                    { QueryObjectTarget.Instrument, QueryObjectTarget.Parameter, QueryObjectTarget.Mode, QueryObjectTarget.Location, QueryObjectTarget.Instance };

                            whereString += " AND " + dbManager.DbCommands.GetSqlWhereStringOnly(dbManager, timeSeriesModel.QueryObjectList, 0, true);
                            timeSeriesModel.QueryObjectList.ClearIncludedKeys();
                        }
                    }
                }

                fullQuery = query + whereString + " ORDER BY [Time] ASC";

                DataTable d = dbManager.GetDataTable("TimeSeries", fullQuery);
                dataSet.Tables.Add(d);

            }
            return dataSet;
        }

        /// <summary>
        /// This method returns data for time series charting of measurement values in a defined object from a Microsoft SQL Server database.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="timeSeriesModel"></param>
        /// <returns></returns>
        public List<SvalStatistic_Record> GetSingleValuesTimeSeriesDO(IDbManager dbManager, ISingleValueStatisticsTimeSeries timeSeriesModel)
        {
            // The DataSet and the model go straight to WebPalFunctions, with no null check in
            // between.
            return WebPalFunctions.GetSingleValueTimeSeries(GetSingleValuesTimeSeries(dbManager, timeSeriesModel), timeSeriesModel);
        }
        #endregion
        #region interface ISingleValueStatisticsBoxplot
        /// <summary>
        /// This method returns statistical data for boxplots from measurement values from a Microsoft SQL Server database.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="boxplotModel"></param>
        /// <returns></returns>
        public DataTable GetSingleValuesBoxplot(IDbManager dbManager, ISingleValueStatisticsBoxplot boxplotModel)
        {
            string whereString = "";
            string query = "";
            string groupSelectString = "";
            string mainJoinString = "";
            string groupString = "";
            string orderString = "";

            // GroupBy chooses the descriptor. Each case sets the name and id columns to select,
            // the lookup join, the GROUP BY columns and the window partition used for the limit.
            // Type, BaseType and TestBench group by MainData columns; Mode, Location, Instance and
            // Parameter group by ProtocolData foreign keys.
            switch (boxplotModel.Parameters.GroupBy)
            {
                case QueryObjectTarget.Type:
                    {
                        groupSelectString = "TypeID.Name AS Descriptor, MainData.Type AS DescriptorId,";
                        mainJoinString = "INNER JOIN TypeID ON MainData.[Type] = TypeID.Id";
                        groupString = "TypeID.Name, MainData.Type";
                        orderString = "Partition By TypeID.Name Order By TypeID.Name";
                    }
                    break;
                case QueryObjectTarget.BaseType:
                    {
                        groupSelectString = "BaseTypeID.Text AS Descriptor, MainData.BaseType AS DescriptorId,";
                        mainJoinString = "INNER JOIN BaseTypeID ON MainData.BaseType = BaseTypeID.Id ";
                        groupString = "BaseTypeID.Text, MainData.BaseType";
                        orderString = "Partition By BaseTypeID.Text Order By BaseTypeID.Text";
                    }
                    break;
                case QueryObjectTarget.TestBench:
                    {
                        groupSelectString = "BenchID.Name AS Descriptor, MainData.TestBench AS DescriptorId,";
                        mainJoinString = "INNER JOIN BenchID ON MainData.TestBench = BenchID.Id ";
                        groupString = "BenchID.Name, MainData.TestBench";
                        orderString = "Partition By BenchID.Name Order By BenchID.Name";
                    }
                    break;
                case QueryObjectTarget.Mode:
                    {
                        groupSelectString = "ModeId.Text AS Descriptor, ProtocolData.FkMode AS DescriptorId,";
                        mainJoinString = "INNER JOIN ModeId ON ProtocolData.FkMode = ModeId.Id";
                        groupString = "ModeId.Text, ProtocolData.FkMode";
                        orderString = "Partition By ModeId.Text Order By ModeId.Text";
                    }
                    break;
                case QueryObjectTarget.Location:
                    {
                        groupSelectString = "LocationId.Text AS Descriptor, ProtocolData.FkLocation AS DescriptorId,";
                        mainJoinString = "INNER JOIN LocationId ON ProtocolData.FkLocation = LocationId.Id";
                        groupString = "LocationId.Text, ProtocolData.FkLocation";
                        orderString = "Partition By LocationId.Text Order By LocationId.Text";
                    }
                    break;
                case QueryObjectTarget.Instance:
                    {
                        groupSelectString = "InstanceId.Text AS Descriptor, ProtocolData.FkChannel AS DescriptorId,";
                        mainJoinString = "INNER JOIN InstanceId ON ProtocolData.FkChannel = InstanceId.Id";
                        groupString = "InstanceId.Text, ProtocolData.FkChannel";
                        orderString = "Partition By InstanceId.Text Order By InstanceId.Text";
                    }
                    break;
                case QueryObjectTarget.Parameter:
                    {
                        groupSelectString = "InstrParamId.Text AS Descriptor, ProtocolData.FkParameter AS DescriptorId,";
                        mainJoinString = "INNER JOIN InstrParamId ON ProtocolData.FkParameter = InstrParamId.Id";
                        groupString = "InstrParamId.Text, ProtocolData.FkParameter";
                        orderString = "Partition By InstrParamId.Text Order By InstrParamId.Text";
                    }
                    break;
            }

            whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, boxplotModel.QueryObjectList, 0, false);

            // Same last-N extension as in the time series: for N above 0, the instrument,
            // parameter, mode, location and instance conditions are appended with AND, and
            // IncludedKeys is cleared again.
            if (boxplotModel.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.LastNMeasurements; }))
            {
                if (boxplotModel.QueryObjectList.QueryObjects
                    .Where(i => { return i.Target == QueryObjectTarget.LastNMeasurements; })
                    .First() is TopNQueryObject topNQueryObject)
                {
                    if (topNQueryObject.N > 0)
                    {
                        boxplotModel.QueryObjectList.IncludedKeys = new List<QueryObjectTarget>
                                    { QueryObjectTarget.Instrument, QueryObjectTarget.Parameter, QueryObjectTarget.Mode, QueryObjectTarget.Location, QueryObjectTarget.Instance };
                        whereString += " AND " + dbManager.DbCommands.GetSqlWhereStringOnly(dbManager, boxplotModel.QueryObjectList, 0, true);
                        boxplotModel.QueryObjectList.ClearIncludedKeys();
                    }
                }
            }

            // The server version decides the query form. From 2012 on, LAST_VALUE with an OVER
            // clause is available and is used for the limit; older servers get the average of the
            // upper limits.
            if (dbManager.DbCommands.ReturnSqlVersionNumber(dbManager) >= 2012)
            {
                // p1 computes count, max, min, mean and standard deviation of the values per
                // descriptor. p2 evaluates LAST_VALUE(ULimit) over a partition ordered by the
                // partition's own name. All rows in a partition are therefore peers, and the
                // default frame covers the whole partition, so every row gets the same limit. MAX
                // then reduces it to one AverLimit per descriptor. p1 and p2 are joined on
                // Descriptor and sorted by descriptor name and id.
                query = @"SELECT p1.*, p2.AverLimit FROM (SELECT " + groupSelectString + @"COUNT(ProtocolData.Value) AS Count, MAX(ProtocolData.Value) AS Max, MIN(ProtocolData.Value) AS Min, AVG(ProtocolData.Value) AS Aver, STDEV(ProtocolData.Value) AS StdDev FROM ProtocolData INNER JOIN MainData ON ProtocolData.FkIdent = MainData.PkIdent " + mainJoinString + whereString + "GROUP BY " + groupString + ") p1 INNER JOIN (SELECT Descriptor, DescriptorId, MAX(p2.LastLimitWF) as AverLimit FROM (SELECT " + groupSelectString + @"LAST_VALUE(ProtocolData.ULimit) OVER (" + orderString + @") as LastLimitWF FROM ProtocolData INNER JOIN MainData ON ProtocolData.FkIdent = MainData.PkIdent " + mainJoinString + whereString + ") p2 GROUP BY Descriptor, DescriptorId) p2 ON p1.Descriptor = p2.Descriptor ORDER BY Descriptor, DescriptorId ";
            }
            else
            {
                // The older form returns the same columns from one grouped query, with AverLimit
                // as the plain AVG of ULimit.
                query = @"SELECT " + groupSelectString + @"COUNT(ProtocolData.Value) AS Count, MAX(ProtocolData.Value) AS Max, MIN(ProtocolData.Value) AS Min, AVG(ProtocolData.Value) AS Aver, STDEV(ProtocolData.Value) AS StdDev,AVG(ProtocolData.ULimit) AS AverLimit FROM ProtocolData INNER JOIN MainData ON ProtocolData.FkIdent = MainData.PkIdent " + mainJoinString + whereString + " GROUP BY " + groupString;
            }
           
            return dbManager.GetDataTable("Boxplot", query);
        }

        /// <summary>
        /// This method returns statistical data for boxplots in a defined object from a Microsoft SQL Server database.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="boxplotModel"></param>
        /// <returns></returns>
        public List<SvalStatisticAverage_Record> GetSingleValuesBoxplotDO(IDbManager dbManager, ISingleValueStatisticsBoxplot boxplotModel)
        {
            // The table and the model are passed straight to WebPalFunctions without a null check.
            return WebPalFunctions.GetSingleValueTimeSeriesBoxplot(GetSingleValuesBoxplot(dbManager, boxplotModel), boxplotModel);
        }
        #endregion
        #region interface ISingleValueStatisticsTable
        /// <summary>
        /// This method returns data for the results and values with all segregations in a statistics table.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="tableModel"></param>
        /// <returns></returns>
        public DataSet GetSingleValuesTable(IDbManager dbManager, ISingleValueStatisticsTable tableModel)
        {
            DataSet dataSet = new DataSet();
            string query = "";
            string whereString = "";
            string fullQuery = "";

            // Each row joins the value and limit with the result text and the type, base type and
            // bench names. The inner joins drop rows whose lookup ids have no match.
            query = @"SELECT MainData.PkIdent AS PkIdent, MainData.Time AS Time, MainData.Ordinal AS Ordinal, MainData.Serial AS Serial, ProtocolData.Value AS Value, ProtocolData.ULimit AS Limit, MainData.Result AS ResultIdx, ResultId.Text AS Result, TypeId.Name AS Type, BaseTypeId.Text AS BaseType, BenchId.Name AS Bench FROM ProtocolData INNER JOIN MainData ON ProtocolData.FkIdent = MainData.PkIdent INNER JOIN ResultId ON MainData.Result = ResultId.Id INNER JOIN TypeId ON MainData.Type = TypeId.Id INNER JOIN BaseTypeId ON MainData.BaseType = BaseTypeId.Id INNER JOIN BenchId ON MainData.TestBench = BenchId.Id ";

            List<List<IdNameTableItem>> combinations = tableModel.QueryObjectList.GetSelectionPermutations(tableModel.MultipleSelectionTargets);

            if (combinations.Count > 0)
            {
                foreach (List<IdNameTableItem> combination in combinations) 
                {
                    whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, tableModel.QueryObjectList, 0, false, combination);

                    if (tableModel.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.LastNMeasurements; }))
                    {
                        if (tableModel.QueryObjectList.QueryObjects
                            .Where(i => { return i.Target == QueryObjectTarget.LastNMeasurements; })
                            .First() is TopNQueryObject topNQueryObject)
                        {
                            if (topNQueryObject.N > 0)
                            {
                                tableModel.QueryObjectList.IncludedKeys = new List<QueryObjectTarget>
                                    { QueryObjectTarget.Instrument, QueryObjectTarget.Parameter, QueryObjectTarget.Mode, QueryObjectTarget.Location, QueryObjectTarget.Instance };
                                whereString += " AND " + dbManager.DbCommands.GetSqlWhereStringOnly(dbManager, tableModel.QueryObjectList, 0, true);
                                tableModel.QueryObjectList.ClearIncludedKeys();
                            }
                        }
                    }

                    fullQuery = query + whereString;
                    // An ORDER BY string from the filter list replaces the default newest-first
                    // order.
                    string orderby = dbManager.DbCommands.GetSqlOrderByString(tableModel.QueryObjectList);
                    if (String.IsNullOrEmpty(orderby))
                    {
                        fullQuery += " ORDER BY [Time] DESC";
                    }
                    else
                    {
                        fullQuery += orderby;
                    }
                    // Tables are named Table0, Table1 and so on by combination index, and null
                    // results are left out of the DataSet.
                    DataTable d = dbManager.GetDataTable("Table" + combinations.IndexOf(combination).ToString(), fullQuery);
                    if (d != null)
                        dataSet.Tables.Add(d);
                }
            }
            else 
            {
                whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, tableModel.QueryObjectList, 0, false);
                if (tableModel.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.LastNMeasurements; })) 
                {
                    if (tableModel.QueryObjectList.QueryObjects
                        .Where(i => { return i.Target == QueryObjectTarget.LastNMeasurements; })
                        .First() is TopNQueryObject topNQueryObject) 
                    {
                        if (topNQueryObject.N > 0) 
                        {
                            tableModel.QueryObjectList.IncludedKeys = new List<QueryObjectTarget>
                                { QueryObjectTarget.Instrument, QueryObjectTarget.Parameter, QueryObjectTarget.Mode, QueryObjectTarget.Location, QueryObjectTarget.Instance };
                            whereString += " AND " + dbManager.DbCommands.GetSqlWhereStringOnly(dbManager, tableModel.QueryObjectList, 0, true);
                            tableModel.QueryObjectList.ClearIncludedKeys();
                        }
                    }
                }

                fullQuery = query + whereString;
                string orderby = dbManager.DbCommands.GetSqlOrderByString(tableModel.QueryObjectList);
                if (String.IsNullOrEmpty(orderby))
                {
                    fullQuery += " ORDER BY [Time] DESC";
                }
                else
                {
                    fullQuery += orderby;
                }
                DataTable d = dbManager.GetDataTable("Table", fullQuery);
                dataSet.Tables.Add(d);
            }
            return dataSet;
        }

        /// <summary>
        /// This method returns data for the results and values in a defined object with all segregations in a statistics table.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="tableModel"></param>
        /// <returns></returns>
        public List<SvalStatisticTable_Record> GetSingleValuesTableDO(IDbManager dbManager, ISingleValueStatisticsTable tableModel)
        {
            // The DataSet and the model are passed on unchecked to WebPalFunctions.
            return WebPalFunctions.GetSingleValueTimeSeriesTable(GetSingleValuesTable(dbManager, tableModel), tableModel);
        }
        #endregion
        #region interface IProtocolCrossReference
        /// <summary>
        /// This method returns a dataset fromas database containing parameter to measured instance cross-reference.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <returns></returns>
        public DataTable GetProtocolCrossReference(IDbManager dbManager)
        {
            // Reads ProtocolCrossReference in full, without any filter.
            string query = "SELECT * FROM ProtocolCrossReference";
            return dbManager.GetDataTable("ProtocolCrossReference", query);
        }
        #endregion
        #endregion
        #region interface IAllSingleValues
        /// <summary>
        /// This method returns data with all protocol values as a result for a single measurement unit.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="allSingleValuesModel"></param>
        /// <returns></returns>
        public DataTable GetAllSingleValues(IDbManager dbManager, IAllSingleValues allSingleValuesModel)
        {
            // Returns every protocol value of one unit with the text of its mode, instrument,
            // location, parameter, channel and unit. The LLimit column is returned under the name
            // Average. Values whose lookup ids have no match are dropped by the inner joins.
            string query = @"SELECT ModeId.Text AS Mode,
                                InstrumentId.Text AS Instrument,
                                LocationId.Text AS Location,
                                InstrParamId.Text AS IpParam,
                                InstanceId.Text AS Channel,
                                UnitId.Text AS Unit,
                                p.[Value] AS Value,
                                p.[ULimit] AS Limit,
                                p.[LLimit] AS Average,
                                p.[Position] AS Position
                                FROM ProtocolData p
                                INNER JOIN ModeId ON p.FkMode = ModeId.Id
                                INNER JOIN InstrumentId ON p.FkInstrument = InstrumentId.Id
                                INNER JOIN LocationId ON p.FkLocation = LocationId.Id
                                INNER JOIN InstrParamId ON p.FkParameter = InstrParamId.Id
                                INNER JOIN InstanceId ON p.FkChannel = InstanceId.Id
                                INNER JOIN UnitId ON p.FkUnit = UnitId.Id
                                WHERE p.FkIdent = " + allSingleValuesModel.PkIdent.ToString();
            return dbManager.GetDataTable("AllSingleValues", query);
        }

        /// <summary>
        /// This method returns data with all protocol values as a result for a single measurement unit in a defined object.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="allSingleValuesModel"></param>
        /// <returns></returns>
        public List<SValue_Record> GetAllSingleValuesDO(IDbManager dbManager, IAllSingleValues allSingleValuesModel)
        {
            DataTable resset = GetAllSingleValues(dbManager, allSingleValuesModel);
            // A null table is raised as an exception before the conversion by WebPalFunctions.
            if (resset == null)
            {
                throw new Exception("GetAllSingleValues returned a null object.");
            }

            return WebPalFunctions.GetAllSingleValues(resset);
        }
        #endregion
        #region isingleValuesOfSerial
        /// <summary>
        /// This method returns all sinlge values of a serial result from the database.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="singleValuesOfSerialModel"></param>
        /// <returns></returns>
        public DataTable GetSingleValuesOfSerial(IDbManager dbManager, ISingleValuesOfSerial singleValuesOfSerialModel)
        {
            // For one serial, returns every protocol value that matches all five text keys. Each
            // value comes with the error, if any, raised at exactly the same mode, channel,
            // location, instrument and parameter, plus the unit's last (ThisLast = 1) and first
            // (Ordinal = 1) test of the same type. Every user string is quote-escaped before it is
            // embedded, and rows run oldest first.
            string query = @"SELECT
                                MainData.time AS Time, 
                                BenchID.LongName AS Bench,
                                ErrorCodes.Text AS ErrorText,
                                ErrorCodes.PkInternCode AS ErrorCode,
                                ProtocolData.[Value] AS Value, 
                                ProtocolData.[ULimit] AS Limit, 
                                UnitId.Text AS Unit,
                                MainData.[Ordinal] AS Repeated, 
                                lastTestMd.Ordinal As ThisLastRepeated,         
                                lastTestMd.Result AS ThisLastResult,
                                MainData.ThisLast AS ThisLast,
                                firstTestMd.Time AS TimeOfFirstTest, 
                                MainData.Result AS ResultIdx,
                                ResultID.Text AS Result 

                            FROM ProtocolData
                            INNER JOIN MainData ON MainData.PkIdent = ProtocolData.FkIdent
                            INNER JOIN BenchID ON MainData.Testbench = BenchID.Id
                            INNER JOIN ResultID ON MainData.Result = ResultID.Id
                            INNER JOIN InstrumentId ON ProtocolData.FkInstrument = InstrumentId.Id
                            INNER JOIN InstrParamId ON ProtocolData.FkParameter = InstrParamId.Id
                            INNER JOIN ModeId ON ProtocolData.FkMode = ModeId.Id
                            INNER JOIN LocationId ON ProtocolData.FkLocation = LocationId.Id
                            INNER JOIN InstanceId ON ProtocolData.FkChannel = InstanceId.Id

                            LEFT OUTER JOIN ErrorData ON ErrorData.FkIdent = ProtocolData.FkIdent 
	                            AND ErrorData.FkMode = ProtocolData.FkMode 
	                            AND ErrorData.FkChannel = ProtocolData.FkChannel 
	                            AND ErrorData.FkLocation = ProtocolData.FkLocation 
	                            AND ErrorData.FkInstrument = ProtocolData.FkInstrument 
	                            AND ErrorData.FkParameter = ProtocolData.FkParameter  
                            LEFT OUTER JOIN UnitId ON ProtocolData.FkUnit = UnitId.Id
                            LEFT OUTER JOIN ErrorCodes ON ErrorCodes.PkInternCode = ErrorData.FkInternCode

                            LEFT JOIN  MainData lastTestMd ON  lastTestMd.Serial = MainData.Serial 
	                            AND lastTestMd.Type = MainData.Type  AND lastTestMd.ThisLast = 1    
                            LEFT JOIN  MainData firstTestMd ON  firstTestMd.Serial = MainData.Serial 
                                AND firstTestMd.Type = MainData.Type AND firstTestMd.Ordinal = 1

                                WHERE MainData.Serial = '" + EscapeSqlString(singleValuesOfSerialModel.Serial)
                                                        + "'  AND InstrumentId.Text = '" + EscapeSqlString(singleValuesOfSerialModel.Instrument) + "'" 
                                                        + " AND InstrParamId.Text = '" + EscapeSqlString(singleValuesOfSerialModel.IpParam) + "'" 
                                                        + " AND ModeId.Text = '" + EscapeSqlString(singleValuesOfSerialModel.Mode) + "'"
                                                        + " AND LocationId.Text = '" + EscapeSqlString(singleValuesOfSerialModel.Location) + "'"
                                                        + " AND InstanceId.Text = '" + EscapeSqlString(singleValuesOfSerialModel.Channel) + "'" + " ORDER BY MainData.Time ASC ";
            return dbManager.GetDataTable("SingleValuesOfSerial", query);
        }

        /// <summary>
        /// This method returns all single values of a serial result from the database in a defined object.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="singleValuesOfSerialModel"></param>
        /// <returns></returns>
        public List<SvalOfSerial_Record> GetSingleValuesOfSerialDO(IDbManager dbManager, ISingleValuesOfSerial singleValuesOfSerialModel)
        {
            DataTable resset = GetSingleValuesOfSerial(dbManager, singleValuesOfSerialModel);
            // A null table is raised as an exception before the conversion by WebPalFunctions.
            if (resset == null)
            {
                throw new Exception("GetSingleValuesOfSerial returned a null object.");
            }
            return WebPalFunctions.GetSingleValuesOfSerial(resset);
        }
        #endregion
        #region interface IFileDownload
        /// <summary>
        /// This method returns the list of Pkidents for the average calculation from the database.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="pkIdent"></param>
        /// <param name="averages"></param>
        /// <returns></returns>
        public List<int> GetIdsOfLastAverages(IDbManager dbManager, int pkIdent, List<AverageArchive> averages)
        {
            // The list starts with the requested id, so it is never empty and the current
            // measurement stays first.
            List<int> pkIdents = new List<int>() { pkIdent };
            // Each AverageArchive entry runs its own query. Ids found by several entries are added
            // again, since the list is not de-duplicated.
            foreach (var average in averages)
            {
                // Selects up to NrAveragesToLoad earlier measurements with the same test bench and
                // base type as pkIdent, whose Serial equals the entry's Name and whose TestKind is
                // 5. They must lie strictly before pkIdent's time and no more than DaysToInclude
                // days before it, newest first. Math.Abs makes -7 and 7 the same 7-day window, and
                // NrAveragesToLoad 3 appends at most three ids.
                string query = string.Format(@"SELECT TOP {0} PkIdent FROM MainData WHERE MainData.TestBench = (SELECT TestBench FROM MainData WHERE PkIdent = {1}) AND MainData.BaseType  =  (SELECT BaseType FROM MainData WHERE PkIdent = {1}) AND MainData.Serial  =    '{2}' AND MainData.TestKind  =  {3} AND MainData.Time < (SELECT [Time] FROM MainData WHERE PkIdent = {1}) AND MainData.Time >= (SELECT DATEADD(DD,-{4},(SELECT [Time] FROM MainData WHERE PkIdent = {1}))) ORDER BY MainData.Time DESC", new object[] { average.NrAveragesToLoad.ToString(), pkIdent, EscapeSqlString(average.Name), 5, Math.Abs(average.DaysToInclude) });
                DataTable idTable = dbManager.GetDataTable("ArchiveFileInfo", query);
                foreach (DataRow row in idTable.Rows)
                {
                    // Rows with a null PkIdent are skipped.
                    if (row["PkIdent"] != DBNull.Value)
                    {
                        pkIdents.Add(Convert.ToInt32(row["PkIdent"]));
                    }
                }
            }
            return pkIdents;
        }

        /// <summary>
        /// This method returns archive file information from the database for the given pkidents.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="pkIdents"></param>
        /// <returns></returns>
        public DataTable GetArchiveFileInfo(IDbManager dbManager, List<int> pkIdents)
        {
            // Returns the file name and offset of the archive entries for the given ids, with
            // serial, base type and bench names. Only ArchiveData rows with FkStoreModule 0 and
            // FkQuinter 0 are selected. The ids are joined with commas, so 12, 15 and 19 give IN
            // (12,15,19).
            string query = @"SELECT MainData.Serial, BaseTypeId.Text as BaseType, BenchId.Name as TestBench, Files.Name as FilePath, ArchiveData.Offset as FileOffset, ArchiveData.FkIdent as PkIdent FROM ArchiveData INNER JOIN MainData ON MainData.PkIdent = ArchiveData.FkIdent INNER JOIN BaseTypeId ON MainData.BaseType = BaseTypeId.Id INNER JOIN BenchId ON MainData.TestBench = BenchId.Id INNER JOIN Files ON ArchiveData.FkFileName = Files.Id WHERE ArchiveData.FkIdent IN (" + String.Join(",", pkIdents) + ") AND ArchiveData.FkStoreModule = 0 AND ArchiveData.FkQuinter = 0 ";
            return dbManager.GetDataTable("ArchiveFileInfo", query);
        }

        /// <summary>
        /// This method returns a list of archive file information from the database for the given pkidents.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="pkIdents"></param>
        /// <returns></returns>
        public List<ArchiveFileInfo> GetArchiveFileInfoDO(IDbManager dbManager, List<int> pkIdents)
        {
            DataTable resset = GetArchiveFileInfo(dbManager, pkIdents);
            // A null table is raised as an exception before WebPalFunctions builds the
            // ArchiveFileInfo list.
            if (resset == null)
            {
                throw new Exception("GetArchiveFileInfo returned a null object.");
            }
            return WebPalFunctions.GetArchiveFileInfos(resset);
        }
        #endregion
        #region interface IResultHistory
        /// <summary>
        /// Gets the sum of all measurements and the number of good units.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="historyCount"></param>
        /// <returns></returns>
        public DataSet GetResultHistoryCount(IDbManager dbManager, IResultHistory historyCount)
        {
            DataSet dataSet = new DataSet();

            // The weekly tables are refreshed first, subject to the 15-minute rule in
            // UpdateResultHistoryCount, so both queries below read the refreshed data.
            UpdateResultHistoryCount(dbManager, historyCount);

            // HistoryCounts0 holds one row per week, and HistoryCounts1 holds the accumulated
            // total over the same filters.
            dataSet.Tables.Add(FillResultHistoryCount(dbManager, historyCount, false, 0));
            dataSet.Tables.Add(FillResultHistoryCount(dbManager, historyCount, true, 1));

            return dataSet;
        }

        /// <summary>
        /// This method returns the count of the result history.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="historyCount"></param>
        /// <param name="bAccumulate"></param>
        /// <param name="seriesId"></param>
        /// <returns></returns>
        private DataTable FillResultHistoryCount(IDbManager dbManager, IResultHistory historyCount, bool bAccumulate, int seriesId)
        {
            string query = "";
            // The accumulated form sums over all matching weeks without grouping and returns a
            // single row. The weekly form also selects WeekNr, year and week in year, and is
            // grouped at the end.
            if (bAccumulate)
            {
                query = @"SELECT 
                       SUM(Wd.[All]) AS AllCount, 
                       SUM(Wd.[Good]) AS GoodCount,
                       SUM(Wd.[Bad]) AS BadCount
                       FROM WeeklyResults Wr
                               LEFT OUTER JOIN WeeklyResultDetails Wd ON Wd.[WeekNr] = Wr.[WeekNr]";
            }
            else
            {
                query = @"SELECT 
                       Wr.[WeekNr] AS WeekNr,
                       SUM(Wd.[All]) AS AllCount, 
                       SUM(Wd.[Good]) AS GoodCount,
                       SUM(Wd.[Bad]) AS BadCount,
                       Wr.[Year] as YearNr,
                       Wr.[WeekInYear] as WeekInYear
                       FROM WeeklyResults Wr
                       LEFT OUTER JOIN WeeklyResultDetails Wd ON Wd.[WeekNr] = Wr.[WeekNr]";
            }




            int iRepeated = 1;
            if (historyCount.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.TestRepetition; }))
            {
                QueryObject qobject = historyCount.QueryObjectList.QueryObjects
                    .Where(i => { return i.Target == QueryObjectTarget.TestRepetition; })
                    .First();

                if (qobject.StaticSqlStringEnum is TestRepetition enumeration)
                {
                    if (qobject.IsActive)
                    {
                        // The TestRepetition query object carries a TestRepetition enum value that doubles
                        // as the CountType key in WeeklyResultDetails. It defaults to 1 when the
                        // object is missing or inactive.
                        iRepeated = Convert.ToInt32(enumeration);
                    }
                }
            }

            // Both bounds default to now. A Time object whose From or Until is DateTime.MinValue
            // leaves that bound at now, so an unset From gives a range that starts in the current
            // week.
            DateTime from = DateTime.Now;
            DateTime until = DateTime.Now;
            if (historyCount.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.Time; }))
            {
                if (historyCount.QueryObjectList.QueryObjects
                    .Where(i => { return i.Target == QueryObjectTarget.Time; })
                    .First() is DateTimeQueryObject fromValue)
                {
                    if (fromValue.From != DateTime.MinValue)
                    {
                        from = fromValue.From;
                    }
                }

                if (historyCount.QueryObjectList.QueryObjects
                    .Where(i => { return i.Target == QueryObjectTarget.Time; })
                    .First() is DateTimeQueryObject untilValue)
                {
                    if (untilValue.Until != DateTime.MinValue)
                    {
                        until = untilValue.Until;
                    }
                }
            }

            // Week numbers are compared as DATEDIFF(wk, 0, date), the count of week boundaries
            // from SQL Server's day 0 to the date. The dates are written with the en-US culture,
            // so the text uses month/day/year order.
            query += " WHERE Wd.[CountType] = " + iRepeated.ToString() +
                " AND Wr.[WeekNr] >= (SELECT DATEDIFF(wk, 0, '" + from.ToString(new CultureInfo("en-Us")) + "'))" +
                " AND Wr.[WeekNr] <= (SELECT DATEDIFF(wk, 0, '" + until.ToString(new CultureInfo("en-Us")) + "'))";

            // An absent TestBench object, an empty selection or a '*' item all use the rows stored
            // with TestBench 0. Otherwise the selected ids, '*' excluded, form an IN list.
            if (historyCount.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.TestBench; }))
            {
                IdNameTableQueryObject bo = historyCount.QueryObjectList.QueryObjects
                    .Where(i => { return i.Target == QueryObjectTarget.TestBench; })
                    .First() as IdNameTableQueryObject;
                if (bo.IdNameTable.SelectedItems.Count == 0 | bo.IdNameTable.SelectedItems.Any(i => { return i.Name == "*"; }))
                {
                    query += " AND Wd.[TestBench] = 0 ";
                }
                else
                {
                    query += " AND Wd.[TestBench] IN (" +
                        String.Join(", ", bo.IdNameTable.SelectedItems
                        .Where(i => { return i.Name != "*"; })
                        .Select(j => { return j.Id; })) + ")";
                }
            }
            else 
            {
                query += " AND Wd.[TestBench] = 0 ";
            }

            // BaseType applies only when its object is visible. Selected base types are turned
            // into their type ids through TypeId.BaseType. An invisible BaseType object adds no
            // Type condition, while a missing one adds Type = 0.
            if (historyCount.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.BaseType; }))
            {
                IdNameTableQueryObject bo = historyCount.QueryObjectList.QueryObjects
                    .Where(i => { return i.Target == QueryObjectTarget.BaseType; })
                    .First() as IdNameTableQueryObject;
                if (bo.IsVisible)
                {
                    if (bo.IdNameTable.SelectedItems.Count == 0 | bo.IdNameTable.SelectedItems.Any(i => { return i.Name == "*"; }))
                    {
                        query += " AND Wd.[Type] = 0 ";
                    }
                    else
                    {
                        query += " AND Wd.[Type] IN (SELECT ID FROM TypeId WHERE BaseType IN (" +
                            String.Join(", ", bo.IdNameTable.SelectedItems
                            .Where(i => { return i.Name != "*"; })
                            .Select(j => { return j.Id; })) + "))";
                        
                    }
                }

            }
            else 
            {
                query += " AND Wd.[Type] = 0 ";
            }
            

            // A visible Type object adds its own condition on Wd.[Type]. With both objects
            // visible, the two conditions are joined by AND and a row must meet both; a wildcard
            // Type selection then adds Type = 0 next to any base-type IN list.
            if (historyCount.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.Type; }))
            {
                IdNameTableQueryObject to = historyCount.QueryObjectList.QueryObjects
                    .Where(i => { return i.Target == QueryObjectTarget.Type; })
                    .First() as IdNameTableQueryObject;
                if (to.IsVisible)
                {
                    if (to.IdNameTable.SelectedItems.Count == 0 | to.IdNameTable.SelectedItems.Any(i => { return i.Name == "*"; }))
                    {
                        query += " AND Wd.[Type] = 0 ";
                    }
                    else
                    {
                        query += " AND Wd.[Type] IN (" + String.Join(", ", to.IdNameTable.SelectedItems
                            .Where(i => { return i.Name != "*"; })
                            .Select(j => { return j.Id; })) + ")";
                    }
                }
            }


            // Only the weekly form is grouped, and it is sorted newest week first.
            if (!bAccumulate)
            {
                query += " GROUP BY Wr.[WeekNr],  Wr.[Year], Wr.[WeekInYear] ";
                query += " ORDER BY Wr.[WeekNr] DESC";
            }

            // The table name gets seriesId, so GetResultHistoryCount receives HistoryCounts0 and
            // HistoryCounts1.
            return dbManager.GetDataTable("HistoryCounts" + seriesId.ToString(), query);
        }

        /// <summary>
        /// This method updates the weekly result history data in the database.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="historyCount"></param>
        private void UpdateResultHistoryCount(IDbManager dbManager, IResultHistory historyCount)
        {
            // ParamSea stores the time of the last weekly-data run under the key WeekData.LastRun.
            string query = "SELECT [TimeVal] FROM ParamSea WHERE [Key] = 'WeekData.LastRun'";

            DateTime dLast = DateTime.Now;

            object o = dbManager.ExecuteScalarReturnObject(query);
            // A DBNull value means no run time is recorded, and then no update is started at all.
            if (o != DBNull.Value)
            {
                dLast = Convert.ToDateTime(o);
            }
            else
            {
                return;
            }

            // Unless UpdateHistoryData is set, the update is skipped when the last run was less
            // than 15 minutes ago. A run 10 minutes ago returns here; one 20 minutes ago goes on.
            if (!historyCount.Parameters.UpdateHistoryData)
            {
                TimeSpan d = DateTime.Now - dLast;
                if (d.TotalMinutes < 15)
                {
                    return;
                }
            }

            // From and until follow the same MinValue rule as in FillResultHistoryCount and
            // default to now.
            DateTime from = DateTime.Now;

            if (historyCount.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.Time; }))
            {
                if (historyCount.QueryObjectList.QueryObjects
                    .Where(i => { return i.Target == QueryObjectTarget.Time; })
                    .First() is DateTimeQueryObject fromValue)
                {
                    if (fromValue.From != DateTime.MinValue)
                    {
                        from = fromValue.From;
                    }
                }
            }


            DateTime until = DateTime.Now;

            if (historyCount.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.Time; }))
            {
                if (historyCount.QueryObjectList.QueryObjects
                    .Where(i => { return i.Target == QueryObjectTarget.Time; })
                    .First() is DateTimeQueryObject untilValue)
                {
                    if (untilValue.Until != DateTime.MinValue)
                    {
                        until = untilValue.Until;
                    }
                }
            }

            // Parameters are collected on dbManager and used by ExecuteStoredProcedure at the end,
            // so every AddParameterWithValueAndType call has to come before that call.
            dbManager.AddParameterWithValueAndType("@startTime", SqlDbType.DateTime, from, ParameterDirection.Input);
            dbManager.AddParameterWithValueAndType("@endTime", SqlDbType.DateTime, until, ParameterDirection.Input);

            if (!historyCount.Parameters.UpdateHistoryData)
            {
                // @fixDaysOffset 2 goes only to the fill procedure, not to the update procedure.
                dbManager.AddParameterWithValueAndType("@fixDaysOffset", SqlDbType.Int, 2, ParameterDirection.Input);
            }

            if (historyCount.QueryObjectList.QueryObjects.Any(i => { return i.Target == QueryObjectTarget.TestRepetition; }))
            {
                if (historyCount.QueryObjectList.QueryObjects
                    .Where(i => { return i.Target == QueryObjectTarget.TestRepetition; })
                    .First() is StaticSqlQueryObject staticSqlValue)
                {
                    // The repetition parameters are sent only when the TestRepetition object is a
                    // StaticSqlQueryObject with at least one parameter. Otherwise neither
                    // @maxMinutes nor @maxOrdinal is passed.
                    if (staticSqlValue.Parameters != null && staticSqlValue.Parameters.Count > 0)
                    {
                        int iMaxOrdinal = 0;
                        // Defaults used for keys missing from Parameters: MaxMinutes 180, MaxRep 0
                        // and NrRep 0.
                        int iMaxMinutes = 180;
                        int iNrRep = 0;

                        //maximaum searching time
                        if (staticSqlValue.Parameters.Any(i => { return i.Key == "MaxMinutes"; }))
                        {
                            iMaxMinutes = Convert.ToInt32(staticSqlValue.Parameters
                                .Where(i => { return i.Key == "MaxMinutes"; })
                                .First().ObjectValue);
                        }
                        //maximum repetition
                        if (staticSqlValue.Parameters.Any(i => { return i.Key == "MaxRep"; }))
                        {
                            iMaxOrdinal = Convert.ToInt32(staticSqlValue.Parameters
                                .Where(i => { return i.Key == "MaxRep"; })
                                .First().ObjectValue);
                        }
                        //maximum count of missing repetitions
                        if (staticSqlValue.Parameters.Any(i => { return i.Key == "NrRep"; }))
                        {
                            iNrRep = Convert.ToInt32(staticSqlValue.Parameters
                                .Where(i => { return i.Key == "NrRep"; })
                                .First().ObjectValue);
                        }
                        // A positive NrRep overrides MaxRep. NrRep 2 gives @maxOrdinal 3, whatever
                        // MaxRep held.
                        if (iNrRep > 0)
                        {
                            iMaxOrdinal = iNrRep + 1;
                        }

                        dbManager.AddParameterWithValueAndType("@maxMinutes", SqlDbType.Int, iMaxMinutes, ParameterDirection.Input);
                        dbManager.AddParameterWithValueAndType("@maxOrdinal", SqlDbType.Int, iMaxOrdinal, ParameterDirection.Input);
                    }
                }
            }

            // dbo.spDsFillWeeklyData runs in the normal case and dbo.spDsUpdateWeeklyData when
            // UpdateHistoryData is set. Both receive 1800 as the second argument.
            if (!historyCount.Parameters.UpdateHistoryData)
            {
                dbManager.ExecuteStoredProcedure("dbo.spDsFillWeeklyData", 1800);
            }
            else
            {
                dbManager.ExecuteStoredProcedure("dbo.spDsUpdateWeeklyData", 1800);
            }
        }
        #endregion
        #region interface IResultHistoryRejects
        /// <summary>
        /// Gets the overall count that is the sum of all measurements and the count of failed units from the database with an additional grouping.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="historyRejects"></param>
        /// <returns></returns>
        public DataTable GetResultHistoryRejects(IDbManager dbManager, IResultHistoryRejects historyRejects)
        {
            // Create temp table
            string query = CreateTempHsrTable(dbManager);

        // Fill temp table either with TopErrorGroup or TopN
        if (historyRejects.RejectsParameters.TopNOrErrorGroups) 
            {
                // TopNOrErrorGroups true groups units by the TopN most frequent error codes; false
                // groups them by dbo.TopErrorGroup. CreateSumsAndNames makes the same choice and
                // reads #TOPN for the names in the first case, so the two must agree.
                query += FillTempHsrTableWithRejectsFromTopN(dbManager, historyRejects);
            }
            else
            {
                query += FillTempHsrTableWithRejectsFromAceErrorSelection(dbManager, historyRejects);
            }

            // Create Sum over all wekks; names for fcGroupID; SUM up for each day
            query += CreateSumsAndNames(dbManager, historyRejects);

            // WeeklyOrDaily true replaces the day rows with week sums; otherwise the day rows
            // stay.
            if (historyRejects.RejectsParameters.WeeklyOrDaily)
            {
                query += SumUpDaysToWeeks(dbManager);
            }

            // StartOfWeek counts the weeks from day 6 to the first of January of mYear, adds mWeek
            // - 1 weeks, and applies that count to day 7 with DATEADD(wk, ..., 7). Sorting by
            // year, week, day and group puts the total rows, whose year, week and day are 0,
            // first.
            query += @" SELECT *, DATEADD(wk, DATEDIFF(wk, 6, '1/1/' + CAST(mYear as nvarchar)) + (mWeek-1), 7) AS StartOfWeek FROM #HCR
                    ORDER BY mYear, mWeek, mDay, FcGroupId";
            // The whole batch of temp table creation, filling, summing, naming and the final
            // SELECT is sent as one command, so the temporary tables exist for all its steps.
            return dbManager.GetDataTable("HistoryCounts", query);
        }

        /// <summary>
        /// This method creates a temporary table.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <returns></returns>
        private string CreateTempHsrTable(IDbManager dbManager) 
        {
            // #HCR holds one row per ISO year, week, day and group id. Negative FcGroupId values
            // are the fixed categories named in CreateSumsAndNames: -1 Good, -2 Other, -3 Bad and
            // -4 All. Units is the count for that group, and AllUnits is filled in later from the
            // All row.
            string query = @" CREATE TABLE #HCR (
	                    mYear int,
	                    mWeek int,
	                    mDay int,
	                    FcGroupId int,
	                    Units int,
	                    AllUnits int,
	                    FcGroupName nvarchar(100))";
            return query;
                           
        }
        
        /// <summary>
        /// This method fills the temporary table depending on "TopN".
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="historyRejects"></param>
        /// <returns></returns>
        private string FillTempHsrTableWithRejectsFromTopN(IDbManager dbManager, IResultHistoryRejects historyRejects) 
        {
            // MainData.Time is shifted by dbo.GetShiftOffset(1) minutes before the ISO year, week
            // and day are taken, so rows are bucketed by the shifted time. The same expression is
            // used in SELECT and GROUP BY.
            string dateFieldShift = @"DATEADD(minute,[dbo].[GetShiftOffset](1),MainData.[Time])";

            // #TOPN keeps the selected error codes with their counts and texts; CreateSumsAndNames
            // reads it again for the group names.
            string genNewTopErrorTable = @"
                   CREATE TABLE #TOPN (
	                Cnt int,
	                ErrorCode int,
	                Name nvarchar(100)
                    )";

            // This WHERE string is built from the full filter list before the IncludedKeys
            // additions below, and it limits the error rows to Nr 0.
            string whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, historyRejects.QueryObjectList, 0, false);
            if (String.IsNullOrEmpty(whereString)) 
            {
                whereString += " WHERE ErrorData.Nr = 0";
            }
            else 
            {
                whereString += " AND ErrorData.Nr = 0";
            }

            // TOP with ORDER BY Cnt DESC picks the N most frequent error codes among the filtered
            // rows. With TopN 3 and counts 50, 20, 20 and 5, the codes with 50 and both codes with
            // 20 are kept.
            string createTempTable = genNewTopErrorTable + @" INSERT INTO #TOPN SELECT TOP " + historyRejects.RejectsParameters.TopN.ToString() + 
                        @" COUNT(MainData.PkIdent) AS Cnt, " + @" ErrorData.FkInternCode AS ErrorCode,
                        ErrorCodes.Text as Name
                        FROM ErrorData 
                        INNER JOIN MainData ON ErrorData.FkIdent = MainData.PkIdent 
                        INNER JOIN ErrorCodes ON ErrorCodes.PkInternCode = ErrorData.FkInternCode " + whereString + 
                    @" GROUP BY ErrorData.FkInternCode, ErrorCodes.Text" + @" ORDER BY Cnt DESC";


            // Each selected code becomes its own group in the @TgeTmp table variable of type
            // TopErrorGroupTableType, with GroupId, StartErrorId and EndErrorId all set to the
            // code. dbo.TopErrorGroupVarTable assigns each MainData row a group id from that
            // table. Units are counted per shifted ISO year, week, day and group, with AllUnits 0
            // and a blank name for the later steps.
            string query = createTempTable + string.Format(@"   
                    DECLARE @TgeTmp AS TopErrorGroupTableType;
                    INSERT INTO @TgeTmp 
	                    SELECT 
	                    ErrorCode AS GroupId,
	                    Cnt AS Nr,
	                    ErrorCode AS StartErrorId,
	                    ErrorCode AS EndErrorId
                    FROM #TOPN

                INSERT INTO #HCR

                    SELECT 
                    dbo.IsoYear({0}) AS mYear,
                    dbo.IsoWeek({0}) as mWeek,
                    dbo.IsoDay({0}) as mDay,
                    dbo.TopErrorGroupVarTable(Maindata.PkIdent, @TgeTmp, 0, 1) AS FcGroupId, COUNT(*) AS Units,  
                    0 as AllUnits,
                    ' ' AS FcGroupName
                    FROM MainData", dateFieldShift);

            // These targets are added to the IncludedKeys of the caller's list before the second
            // WHERE string is built. They are not removed in this method, so the list keeps them
            // afterwards.
            historyRejects.QueryObjectList.IncludedKeys.Add(QueryObjectTarget.Time);
            historyRejects.QueryObjectList.IncludedKeys.Add(QueryObjectTarget.TestRepetition);
            historyRejects.QueryObjectList.IncludedKeys.Add(QueryObjectTarget.TestBench);
            historyRejects.QueryObjectList.IncludedKeys.Add(QueryObjectTarget.Type);
            historyRejects.QueryObjectList.IncludedKeys.Add(QueryObjectTarget.BaseType);
            historyRejects.QueryObjectList.IncludedKeys.Add(QueryObjectTarget.TestKind);

            whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, historyRejects.QueryObjectList, 0, false);
            // GROUP BY repeats the shifted date expressions and the group function, because SQL
            // Server does not accept select-list aliases there.
            query = query + whereString + " GROUP BY " + string.Format(@"
                    dbo.IsoYear({0}), 
                    dbo.IsoWeek({0}),
                    dbo.IsoDay({0}),
                    dbo.TopErrorGroupVarTable(Maindata.PkIdent, @TgeTmp, 0, 1)", dateFieldShift);

            return query;
        }
        
        /// <summary>
        /// This method fills the temporary table depending on "ErrorGroups".
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="historyRejects"></param>
        /// <returns></returns>
        private string FillTempHsrTableWithRejectsFromAceErrorSelection(IDbManager dbManager, IResultHistoryRejects historyRejects) 
        {
            // Same shifted time expression as in the TopN variant, so both fill modes bucket the
            // units alike.
            string dateFieldShift = @"DATEADD(minute,[dbo].[GetShiftOffset](1),MainData.[Time])";

            // The same six targets are added to the caller's IncludedKeys before the WHERE string
            // is built, and they stay there afterwards.
            historyRejects.QueryObjectList.IncludedKeys.Add(QueryObjectTarget.Time);
            historyRejects.QueryObjectList.IncludedKeys.Add(QueryObjectTarget.TestRepetition);
            historyRejects.QueryObjectList.IncludedKeys.Add(QueryObjectTarget.TestBench);
            historyRejects.QueryObjectList.IncludedKeys.Add(QueryObjectTarget.BaseType);
            historyRejects.QueryObjectList.IncludedKeys.Add(QueryObjectTarget.Type);
            historyRejects.QueryObjectList.IncludedKeys.Add(QueryObjectTarget.TestKind);

            string whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, historyRejects.QueryObjectList, 0, false);

            // Each MainData row gets its group from dbo.TopErrorGroup and is counted per shifted
            // ISO year, week and day. The filter string sits between FROM MainData and GROUP BY.
            string query = string.Format(@"     
                                        INSERT INTO #HCR
                                        SELECT 
                                        dbo.IsoYear({0}) AS mYear,
                                        dbo.IsoWeek({0}) as mWeek,
                                        dbo.IsoDay({0}) as mDay,
                                        dbo.TopErrorGroup(MainData.PkIdent) AS FcGroupId,
                                        COUNT(*) AS Units,  
                                        0 as AllUnits,
                                        ' ' AS FcGroupName
                                        FROM MainData ", dateFieldShift) + whereString +
                            "GROUP BY " + string.Format(@"
                                                dbo.IsoYear({0}), 
                                                dbo.IsoWeek({0}),
                                                dbo.IsoDay({0}),
                                                dbo.TopErrorGroup(MainData.PkIdent)", dateFieldShift);
            return query;
        }

        /// <summary>
        /// This method creates the sum and names of the temporary table.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="historyRejects"></param>
        /// <returns></returns>
        private string CreateSumsAndNames(IDbManager dbManager, IResultHistoryRejects historyRejects) 
        {
            // In TopN mode a group is named '<' plus its code plus '> ' followed by its error text
            // from #TOPN, so code 12 gives '<12> ' and the text. Otherwise the name comes from
            // dbo.AceErrorGroup. Only non-negative group ids are named this way.
            string setNamesCommand = historyRejects.RejectsParameters.TopNOrErrorGroups ?
                @"
                UPDATE #HCR 
                SET #HCR.FcGroupName =   '<' + CONVERT(VARCHAR,#HCR.FcGroupId) + '> ' + ( SELECT Name from #TOPN where #TOPN.ErrorCode = #HCR.FcGroupId)
                WHERE #HCR.FcGroupId >=0"
                : @"
                UPDATE #HCR 
                SET #HCR.FcGroupName = (SELECT Name from dbo.AceErrorGroup where AceErrorGroup.id = #HCR.FcGroupId)
                WHERE #HCR.FcGroupId >=0";

            // The steps depend on the rows added before them. Bad (-3) sums every group except -1,
            // -4 and -5, so Other (-2) is part of Bad. All day rows, Bad included, are then summed
            // per group into year, week and day 0. All (-4) is Good plus Bad per day, the 0 day
            // included. A day with Good 90, group 12 with 6 and Other 4 gives Bad 10, All 100 and
            // AllUnits 100 on each row. Zero-unit Bad and Other rows then fill days lacking them.
            string query = @" --Insert Bad with FcGroupId = -3, must be Not good (-1) and not All (-4) and not Not evaluated (-5)
                INSERT INTO #HCR
                SELECT mYear, mWeek,mDay,-3,
                SUM(Units),0,
                ' ' AS FcGroupName
                FROM #HCR
                WHERE FcGroupId != -1 AND FcGroupId != -4 AND FcGroupId != -5
                GROUP BY mYear, mWeek, mDay

                -- Sum up all categories into mYear = 0, mWeek =0 and mDay = 0
                INSERT INTO #HCR
                SELECT 0 AS mYear, 0 AS mWeek, 0 AS mDay, FcGroupId,
                SUM(Units) AS Units, 0 AS AllUnits,
                FcGroupName AS FcGroupName
                FROM #HCR
                GROUP BY FcGroupId, FcGroupName

                --Insert All with FcGroupId = -4: Sum up good and bad
                INSERT INTO #HCR
                SELECT mYear, mWeek,mDay,-4,
                SUM(Units),0,
                ' ' AS FcGroupName
                FROM #HCR
                WHERE  FcGroupId = -1 OR FcGroupId = -3 
                GROUP BY mYear, mWeek, mDay

                -- Set Names, use setNamesCommand
                " + setNamesCommand + @"

                UPDATE #HCR 
                SET #HCR.FcGroupName = 'Good'
                WHERE #HCR.FcGroupId =-1 

                UPDATE #HCR 
                SET #HCR.FcGroupName = 'Other'
                WHERE #HCR.FcGroupId =-2 

                UPDATE #HCR 
                SET #HCR.FcGroupName = 'All'
                WHERE #HCR.FcGroupId =-4 

                UPDATE #HCR 
                SET #HCR.FcGroupName = 'Bad'
                WHERE #HCR.FcGroupId =-3 

                --Now set the AllUnits with the entry from the All field
                UPDATE #HCR 
                SET  #HCR.AllUnits = 
                (SELECT MAX(Units) FROM #HCR H
	                WHERE H.FcGroupId =-4 
	                AND H.mYear = #HCR.mYear AND H.mWeek = #HCR.mWeek AND H.mDay = #HCR.mDay
	             )

                --Now add records with 0 Units Bad and Other 
                --categories to enable limit line data plotting also for these fields 
                --The names are not used in c# but allow for debugging of this query 
                --Insert Bad with FcGroupId = -3 and Units=0 for all week/days where there are only good units)
                INSERT INTO #HCR
                SELECT mYear, mWeek,mDay,-3,
                0,AllUnits,
                'XXBad' AS FcGroupName
                FROM #HCR
                WHERE FcGroupId = -1 and Units=AllUnits
                GROUP BY mYear, mWeek, mDay, AllUnits

                --Insert Other with FcGroupId = -2 and Units=0 for all week/days where where there are no Other errors yst)
                INSERT INTO #HCR
                SELECT mYear, mWeek,mDay,-2,
                0,AllUnits,
                'ZZOther' AS FcGroupName
                FROM #HCR
                where NOT EXISTS
                (SELECT *
                     FROM #HCR H
                   WHERE H.FcGroupId =-2 
	                AND H.mYear = #HCR.mYear AND H.mWeek = #HCR.mWeek AND H.mDay = #HCR.mDay
                )
                GROUP BY mYear, mWeek, mDay, AllUnits 
                " + setNamesCommand;
            return query;
        }

        /// <summary>
        /// This method sums up the days and and to the temporary table.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <returns></returns>
        private string SumUpDaysToWeeks(IDbManager dbManager)
        {
            // Adds one row per year, week and group with mDay 0 and the summed units, and
            // recomputes AllUnits from that week's All (-4) row. It then deletes the day rows, so
            // only rows with mDay 0 remain. All rows of 100, 120 and 80 in one week give a week
            // All of 300, and AllUnits 300 on each row of that week.
            string query = @"
                INSERT INTO #HCR
                SELECT  mYear AS mYear, mWeek, 0 AS mDay, FcGroupId as FcGroupId,
                SUM(Units) AS Units, 0 AS AllUnits,
                FcGroupName AS FcGroupName
                FROM #HCR
                GROUP BY mYear, mWeek,FcGroupId, FcGroupName

                --Now set the AllUnits with the entry from the All field
                UPDATE #HCR 
                SET  #HCR.AllUnits = 
                (SELECT MAX(Units) FROM #HCR H
	                WHERE H.FcGroupId =-4 
	                AND H.mYear = #HCR.mYear AND H.mWeek = #HCR.mWeek AND H.mDay = 0	
                 )
                -- now delete all entries where the day is not 0
                DELETE FROM #HCR WHERE mDay <> 0";
            return query;
        }
        #endregion
        #region interface ICurrentRejects
        /// <summary>
        /// Gets the current rect history data from a list of databases with an additional grouping for day and time.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="currentRejectsModel"></param>
        /// <returns></returns>
        public DataSet GetCurrentRejectsHistory(IDbManager dbManager, ICurrentRejects currentRejectsModel)
        {
            DataSet dataSet = new DataSet();

            string query;
            string whereString;
            string fullQuery;

            // Each line's ObjectValue is a connection string and dbManager is switched to it, so
            // after the loop dbManager stays on the last line's database.
            foreach (KeyValueObject line in currentRejectsModel.Lines)
            {
                // DayIndex is 1 for rows on the same day of month as the newest MainData time and
                // 0 otherwise. With the newest record at 09:00, rows from 09:00 to midnight of the
                // previous day get 0 and the later ones get 1.
                query = @" SELECT CASE 
                                           WHEN DATEPART(DAY, MainData.Time) = DATEPART(DAY, (SELECT MAX(Time) FROM MainData)) THEN 1
                                           WHEN DATEPART(DAY, MainData.Time) <> DATEPART(DAY, (SELECT MAX(Time) FROM MainData)) THEN 0 END AS DayIndex,
                                           DATEPART(DAY, MainData.Time) as Day, DATEPART(HOUR, MainData.Time) as Hour,  SUM(dbo.HasResult(MainData.Result,1)) AS GoodUnits, SUM(dbo.HasResult(MainData.Result,2)) + SUM(dbo.HasResult(MainData.Result,4)) AS BadUnits, COUNT(*) AS AllUnits FROM MainData";

                // Only rows with ThisLast = 1 in the 24 hours before the newest MainData time are
                // counted, so the window follows the data rather than the clock.
                whereString = @" WHERE ThisLast = 1 AND MainData.Time > dateadd(hh, -24, (SELECT MAX(Time) FROM MainData)) ";

                fullQuery = query + whereString;
                // Grouping by day of month and hour gives at most 25 hour buckets for a 24-hour
                // window that starts and ends partway through an hour.
                fullQuery += " GROUP BY DATEPART(DAY, MainData.Time), DATEPART(HOUR, MainData.Time)";
                fullQuery += " ORDER BY Day ASC, Hour ASC";

                dbManager.ConnectionString = line.ObjectValue.ToString();
                // Lines whose database fails TestDatabaseConnection add no table, so tables in the
                // DataSet need not match Lines by position.
                if (dbManager.TestDatabaseConnection(3).Success)
                {
                    var table = dbManager.GetDataTable("Data", fullQuery);
                    dataSet.Tables.Add(table);
                }
            }

            return dataSet;
        }

        /// <summary>
        /// Gets the current testerrors from a list of databases with an additional grouping for defined filter criteria.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="currentRejectsModel"></param>
        /// <returns></returns>
        public DataSet GetCurrentRejects(IDbManager dbManager, ICurrentRejects currentRejectsModel)
        {
            DataSet dataSet = new DataSet();

            string query;
            string whereString;
            string fullQuery;

            foreach (KeyValueObject line in currentRejectsModel.Lines)
            {
                // Counts good, bad and all units per test bench, with bad again being result
                // values 2 and 4 together.
                query = @" SELECT MainData.TestBench as BenchId, BenchId.Name as BenchName, SUM(dbo.HasResult(MainData.Result,1)) AS GoodUnits, SUM(dbo.HasResult(MainData.Result,2)) + SUM(dbo.HasResult(MainData.Result,4)) AS BadUnits,  COUNT(*) AS AllUnits FROM MainData INNER JOIN BenchID ON MainData.TestBench = BenchID.Id";

                whereString = dbManager.DbCommands.GetSqlWhereString(dbManager, currentRejectsModel.QueryObjectList, 0, false);

                if (String.IsNullOrEmpty(whereString))
                {
                    // Only rows with TestKind 1 are counted, with or without other filters.
                    whereString = " WHERE MainData.TestKind = 1";
                }
                else
                {
                    whereString += " AND MainData.TestKind = 1";
                }

                fullQuery = query + whereString;
                fullQuery += " GROUP BY MainData.TestBench, BenchId.Name";
                fullQuery += " ORDER BY BenchId.Name ASC";

                dbManager.ConnectionString = line.ObjectValue.ToString();
                if (dbManager.TestDatabaseConnection(3).Success)
                {
                    // Each table is named after the line's Key. A null result is replaced by an
                    // empty DataTable, so every reachable line adds exactly one table.
                    var table = dbManager.GetDataTable(line.Key, fullQuery);
                    if (table != null)
                    {
                        dataSet.Tables.Add(table);
                    }
                    else 
                    {
                        dataSet.Tables.Add(new DataTable());
                    }
                    
                }
            }

            return dataSet;
        }

        /// <summary>
        /// Gets the aggregates of current testerrors from a list of databases with an additional grouping for serveral aggregate fields.
        /// The aggregates are useful for seeing which other error occur if a certain error is cuased for a testbench or to get first hints
        /// on why a testbench produces rejects.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="currentRejectsModel"></param>
        /// <returns></returns>
        public DataTable CurrentRejectsAggregates(IDbManager dbManager, ICurrentRejects currentRejectsModel)
        {
            int basetype = 1;

            // The outer query groups the error rows by type, bench, mode, location, instrument,
            // parameter, channel and error. It counts them, summarises LimitDistance rounded to
            // three decimals and gives each group's time range, largest count first.
            string query = @"SELECT COUNT(*) as Nr
                                ,TypeId
                                ,TypeName
                                ,BenchId
                                ,BenchName 
                                ,Mode  
                                ,Location  
                                ,Instrument  
                                ,Parameter  
                                ,Channel 
                                ,ErrorCode 
                                ,ErrorText 
                                ,ROUND(MIN(LimitDistance),3) as MinLimitDistance
                                ,ROUND(MAX(LimitDistance), 3) as MaxLimitDistance
                                ,ROUND(AVG(LimitDistance), 3) as MeanLimitDistance
                                ,ROUND(STDEV(LimitDistance), 3) as StdLimitDistance
                                ,MIN([Time]) as DateFrom
                                ,MAX([Time]) as DateUntil
                                 FROM (";

            // building the select substring
            if (basetype != 0)
                query += @"SELECT MainData.BaseType as TypeId, BaseTypeId.Text as TypeName,";
            else
                query += @"SELECT MainData.Type as TypeId, TypeID.Name as TypeName,";

            // LimitDistance is the absolute gap between FehlerGrenze and FehlerWert, so a limit of
            // 5.0 and a value of 5.4 give 0.4. The inner joins require every lookup id, UnitId
            // included, to resolve.
            query += @"MainData.TestBench as BenchId, BenchId.Name as BenchName  ,MainData.[PkIdent] ,ModeId.[Text] as Mode
                                ,LocationId.[Text] as Location
                                ,InstrumentId.[Text] as Instrument
                                ,InstrParamId.[Text] as Parameter
                                ,InstanceId.[Text] as Channel
                                ,ErrorData.FkInternCode as ErrorCode
                                ,ErrorCodes.Text as ErrorText
                                ,MainData.[Time]
                                ,ABS(ErrorData.FehlerGrenze - ErrorData.FehlerWert) as LimitDistance
                                FROM ErrorData
                                INNER JOIN MainData ON ErrorData.FkIdent = MainData.PkIdent
                                INNER JOIN ErrorCodes ON ErrorCodes.PkInternCode = ErrorData.FkInternCode
                                INNER JOIN [TypeId] ON MainData.[Type] = TypeId.Id
                                INNER JOIN [BaseTypeId] ON MainData.[BaseType] = BaseTypeId.Id
                                INNER JOIN [BenchId] ON MainData.TestBench = BenchId.Id
                                INNER JOIN LocationId ON ErrorData.FkLocation = LocationId.Id
                                INNER JOIN ModeId ON ErrorData.FkMode = ModeId.Id
                                INNER JOIN InstrumentId ON ErrorData.FkInstrument = InstrumentId.Id
                                INNER JOIN InstrParamId ON ErrorData.FkParameter = InstrParamId.Id
                                INNER JOIN InstanceId ON ErrorData.FkChannel = InstanceId.Id
                                INNER JOIN UnitId ON ErrorData.FkUnit = UnitId.Id ";

            // The fixed Nr = 0 condition opens the WHERE clause. The filter string is appended
            // after it, with the last argument of GetSqlWhereString set to true here.
            string whereString = @" WHERE ErrorData.Nr = 0 " + dbManager.DbCommands.GetSqlWhereString(dbManager, currentRejectsModel.QueryObjectList, 0, true);

            // ') a' closes the derived table that the outer grouping reads.
            query = query + whereString + ") a";
            query += " GROUP BY TypeId, TypeName, BenchId, BenchName, Mode, Location, Instrument, Parameter, Channel, ErrorCode, ErrorText";
            query += " ORDER BY Nr DESC ";
            return dbManager.GetDataTable("Data", query);
        }

        /// <summary>
        /// This method returns a dataset from a list of databases of the max Times per bench.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="linesActivityModel"></param>
        /// <returns></returns>
        public DataSet GetLinesActivity(IDbManager dbManager, ILinesActivity linesActivityModel)
        {
            DataSet dataset = new DataSet();
            string query;

            foreach (KeyValueObject line in linesActivityModel.Lines)
            {
                // Returns one row per bench name with the newest MainData time in that line's
                // database.
                query = @"SELECT BenchId.Name as TestBench, MAX([Time]) As MaxTime
                          FROM [MainData] INNER JOIN BenchId ON MainData.TestBench = BenchId.Id
                          GROUP BY BenchId.Name";

                // Switches dbManager to the line's connection string. An unreachable line adds no
                // table, and a null result adds an empty DataTable.
                dbManager.ConnectionString = line.ObjectValue.ToString();
                if (dbManager.TestDatabaseConnection(3).Success)
                {
                    var table = dbManager.GetDataTable(line.Key, query);
                    if (table != null)
                    {
                        dataset.Tables.Add(table);
                    }
                    else
                    {
                        dataset.Tables.Add(new DataTable());
                    }
                }

            }
            return dataset;
        }

        /// <summary>
        /// This method gets the database size from a list of databases.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="databaseMonitoring"></param>
        /// <returns></returns>
        public DataSet GetDatabaseMonitoring(IDbManager dbManager, IDatabaseMonitoring databaseMonitoring) 
        {
            DataSet dataset = new DataSet();

            string query;

            foreach (KeyValueObject line in databaseMonitoring.Lines)
            {

                // The database name is read from the Database= entry of the connection string and
                // defaults to QuavoriaData_ProdDb when there is none.
                var databaseSplit = dbManager.ConnectionString = line.ObjectValue.ToString();
                // The connection string is split on ';', and the first entry containing 'Database'
                // is split on '='. With 'Server=s;Database=D1' the name is D1. The match is
                // case-sensitive, and without such an entry or without '=' a fixed default name is
                // used.
                var splitArray = databaseSplit.Split(';').ToList();

                string maindbName = "QuavoriaData_ProdDb";
                if (splitArray.Any(i => { return i.Contains("Database"); })) 
                {
                    var dbNameSplit = splitArray.Where(i => { return i.Contains("Database"); }).First().Split('=');
                    if (dbNameSplit.Length > 1) 
                    {
                        maindbName = dbNameSplit[1];
                    }
                }

                // Sizes come from master..sysaltfiles, where size counts 8 KB pages: size * 8
                // gives KB, and dividing by 1048576 gives GB, so 131072 pages are 1 GB. Files with
                // groupid 0 are log files and go to LogSize; all others go to DatabaseSize.
                query = @"SELECT @@SERVERNAME AS SqlServerInstance,
                                        db.name AS DatabaseName,
                                        SUM(CASE WHEN af.groupid = 0 THEN 0 ELSE af.size * 8 / 1048576.0E END) AS DatabaseSize,
                                        SUM(CASE WHEN af.groupid = 0 THEN af.size * 8 / 1048576.0E ELSE 0 END) AS LogSize,
                                        SUM(af.size * 8/ 1048576.0E) AS TotalSize
                            FROM        master..sysdatabases AS db
                            INNER JOIN master..sysaltfiles AS af ON af.[dbid] = db.[dbid]
                            WHERE       db.name = '" + EscapeSqlString(maindbName) + "' GROUP BY    db.name";             
                // The query has to run against master, so the Database key is replaced before the
                // connection test. Afterwards it is set back to the name read above.
                dbManager.ConnectionString = databaseSplit;
                dbManager.ReplaceKeyFromConnectionString ("Database", "master");
                if (dbManager.TestDatabaseConnection(3).Success)
                {
                    var table = dbManager.GetDataTable(line.Key, query);
                    if (table != null)
                    {
                        dataset.Tables.Add(table);
                    }
                    else
                    {
                        dataset.Tables.Add(new DataTable());
                    }
                    
                }

                dbManager.ReplaceKeyFromConnectionString("Database", maindbName);
            }
            return dataset;
        }
        #endregion

        /// <summary>
        /// Escapes a value for use inside a single-quoted SQL string literal.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlString(string value)
        {
            // Doubles every single quote so that the value stays inside its literal: ab'c becomes
            // ab''c. A null value returns null, which the surrounding string concatenation renders
            // as the empty literal ''.
            return value?.Replace("'", "''");
        }
    }
}
