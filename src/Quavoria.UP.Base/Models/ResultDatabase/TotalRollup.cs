/*
 * Rolls up unit counts from a list of records by type and bench and appends total rows to that
 * same list. Evaluate first feeds every record to AddRecord, which sums all, good and bad units
 * per type-bench pair, registers each name with its id and widens the covered date range. Then it
 * appends one total row per bench, one per type and a grand total. After that it ranks types by
 * their total count and benches by a converted name. Finally it writes those ranks into every
 * record's sort keys, with key 1 left for total rows so real names rank from 2.
 */
using System;
using System.Collections.Generic;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
public class TotalRollup
{
    #region UnitCount

    protected class UnitCount
    {
        public int m_all;
        public int m_ok;
        public int m_nok;

        public UnitCount()
        { m_all = m_ok = m_nok = 0; }
    }

    #endregion

    #region TwoStringKey

    public class TwoStringKey
    {
        string m_sa;
        string m_sb;

        #region Public Methods

        public TwoStringKey( string sa, string sb )
        { m_sa = sa; m_sb = sb; }

        #endregion

        #region Equality Comparer

        public class EqualityComparer : IEqualityComparer<TwoStringKey>
        {
            #region Public Methods

            /// <summary>
            /// Plain string equality, so matching is case-sensitive and both parts must match.
            /// </summary>
            public bool Equals( TwoStringKey x, TwoStringKey y)
            { return  (x.m_sa == y.m_sa && x.m_sb == y.m_sb); }

            /// <summary>
            /// Hashing a key with a null type or bench name throws NullReferenceException, so
            /// records need both names set.
            /// </summary>
            public int GetHashCode( TwoStringKey x )
            { return  (x.m_sa.GetHashCode() ^ x.m_sb.GetHashCode()); }

            #endregion
        }

        #endregion
    }

    #endregion

    #region Rollup Counters
    protected Dictionary<TwoStringKey,UnitCount> m_rollupCount;
    /// <summary>
    /// Bench names in raw string order with their id and later rank; bench total rows are appended
    /// in this order.
    /// </summary>
    protected SortedList<string,SortKeyAndId> m_benchNames;
    protected Dictionary<string,SortKeyAndId> m_typeNames;
    protected List<StringAndQuantity> m_typeQuantity;
    // Period covered by the records; the total rows carry it.
    protected DateTime m_dateFrom;
    protected DateTime m_dateUntil;
    #endregion

    #region Sort Helper

    public class SortKeyAndId
    {
        public int SortKey { get; set;}
        public int ItemId { get; set; }

        public SortKeyAndId(int sortKey, int itemId)
        {
            SortKey = sortKey;
            ItemId = itemId;
        }
    }

    #endregion

    #region String and Quantity

    public class StringAndQuantity
    {
        public string Name { get; set; }
        public int Quantity { get; set; }
        
        public StringAndQuantity( string name, int quantity )
        {
            Name = name;
            Quantity = quantity;
        }
    }

    #endregion

    #region Bench Name Sorting

    /// <summary>
    /// Used only to build ranking names for benches; names stored here and on records stay
    /// unconverted.
    /// </summary>
    private RegexpMatch m_regBenchSort;

    #endregion

    #region Public Methods

    public TotalRollup( RegexpMatch regBenchSort )
    {
        m_regBenchSort = regBenchSort;
        // The comparer is required because TwoStringKey does not override Equals or GetHashCode;
        // without it every new key instance would be a separate entry and no lookup would match.
        m_rollupCount = new Dictionary<TwoStringKey,UnitCount>(new TwoStringKey.EqualityComparer());
        m_typeNames = new Dictionary<string,SortKeyAndId>();
        m_benchNames = new SortedList<string,SortKeyAndId>();
        m_typeQuantity = new List<StringAndQuantity>();
    }

    /// <summary>
    /// Appends rows to the caller's list: benches + types + 1, e.g. 3 benches and 2 types add 6
    /// rows. Counts, names and type quantities are never cleared, so state carries over between
    /// calls.
    /// </summary>
    public void Evaluate( List<TestResultCountOds_Record> trs )
    {
        foreach( TestResultCountOds_Record r in trs )
        {
            AddRecord( r );
        }
        AddRollupDataAndProvideSortIndex( trs );
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Records with the same type and bench merge by adding their counts; the first id seen for a
    /// name is kept and later ids for that name are ignored.
    /// </summary>
    protected void AddRecord( TestResultCountOds_Record r )
    {
        TwoStringKey k = new TwoStringKey(r.TypeName,r.BenchName);
        UnitCount cnt = null;
        if( m_rollupCount.ContainsKey(k) == true )
        {
            cnt = m_rollupCount[k];
        }
        else
        {
            cnt = new UnitCount();
            m_rollupCount.Add(k,cnt);
        }
        cnt.m_all += r.AllUnits;
        cnt.m_ok += r.GoodUnits;
        cnt.m_nok += r.BadUnits;
        if( m_benchNames.ContainsKey(r.BenchName) != true )
        {
            m_benchNames.Add(r.BenchName,new SortKeyAndId(0,r.BenchId));
        }
        if( m_typeNames.ContainsKey(r.TypeName) != true )
        {
            m_typeNames.Add(r.TypeName,new SortKeyAndId(0,r.TypeId));
        }
        // default(DateTime) means not yet set, so the first record always sets the start;
        // m_dateUntil starts at DateTime.MinValue, so the greater-than test alone finds the latest
        // end.
        if( m_dateFrom == default(DateTime) || r.DateFrom < m_dateFrom )
        {
            m_dateFrom = r.DateFrom;
        }
        if( r.DateUntil > m_dateUntil )
        {
            m_dateUntil = r.DateUntil;
        }
    }

    protected void AddRollupDataAndProvideSortIndex( List<TestResultCountOds_Record> trs )
    {
        // Order matters: AddRollupEntries fills m_typeQuantity, which SortInternalNames ranks, and
        // only then can SortIndexForTestRecords copy the ranks onto records.
        AddRollupEntries( trs );
        SortInternalNames();
        SortIndexForTestRecords( trs );
    }

    protected void SortInternalNames()
    {
        m_typeQuantity.Sort((StringAndQuantity q1, StringAndQuantity q2) => { 
            return q2.Quantity.CompareTo(q1.Quantity); });
        
        // Types rank by descending total units, e.g. A = 50 and B = 80 give B key 2 and A key 3;
        // List.Sort is unstable, so equal totals have no fixed order.
        int idx = 2;
        foreach( var ent in m_typeQuantity )
        {
            m_typeNames[ent.Name].SortKey = idx++;
        }

        idx = 2;
        SortedList<string,SortKeyAndId> tmp = new SortedList<string,SortKeyAndId>();
        foreach( KeyValuePair<string,SortKeyAndId> kvp in m_benchNames )
        {
            // Benches are ordered by converted name; colliding converted names get "1" appended
            // until unique, e.g. two benches converting to "B7" become "B7" and "B71".
            string name = m_regBenchSort.Convert(kvp.Key);
            while( tmp.ContainsKey(name) == true )
            {
                name += "1";
            }
            tmp.Add(name,kvp.Value);
        }
        // tmp holds the same SortKeyAndId objects as m_benchNames, so ranks set here are visible
        // through m_benchNames.
        foreach( KeyValuePair<string,SortKeyAndId> kvp in tmp )
        {
            kvp.Value.SortKey = idx++;
        }
    }

    /// <summary>
    /// Runs over the list after totals were appended, so it also fixes the keys of total rows,
    /// which were still 0 when set; a total row's "Total" side keeps key 1 unless a real type or
    /// bench has that name.
    /// </summary>
    protected void SortIndexForTestRecords( List<TestResultCountOds_Record> trs )
    {
        foreach( TestResultCountOds_Record r in trs )
        {
            if( m_benchNames.ContainsKey(r.BenchName) == true )
            {
                r.BenchSortKey = m_benchNames[r.BenchName].SortKey;
            }
            if( m_typeNames.ContainsKey(r.TypeName) == true )
            {
                r.TypeSortKey = m_typeNames[r.TypeName].SortKey;
            }
        }
    }

    protected void AddRollupEntries( List<TestResultCountOds_Record> trs )
    {
        int tAll=0, tNok=0, tOk=0;
        // Each bench row sums all types for that bench; the grand totals accumulate only in this
        // loop, so each pair is counted once.
        foreach( KeyValuePair<string,SortKeyAndId> b in m_benchNames )
        {
            int all = 0, nok = 0, ok = 0;
            foreach( KeyValuePair<string,SortKeyAndId> t in m_typeNames )
            {
                TwoStringKey k = new TwoStringKey(t.Key,b.Key);
                if( m_rollupCount.ContainsKey(k) == true )
                {
                    UnitCount cnt = m_rollupCount[k];
                    ok += cnt.m_ok;
                    nok += cnt.m_nok;
                    all += cnt.m_all;
                    tOk += cnt.m_ok;
                    tNok += cnt.m_nok;
                    tAll += cnt.m_all;
                }
            }
            TestResultCountOds_Record r = new TestResultCountOds_Record(b.Key,"Total",ok,nok,all,-1,b.Value.ItemId,m_dateFrom,m_dateUntil);
            // SortKey is still 0 here; SortIndexForTestRecords overwrites it after ranking.
            r.BenchSortKey = m_benchNames[b.Key].SortKey;
            r.TypeSortKey = 1;
            trs.Add(r);
        }
        // Type rows sum across benches, and each type's unit total is also recorded in
        // m_typeQuantity for ranking.
        foreach( KeyValuePair<string,SortKeyAndId> t in m_typeNames ) 
        {
            int all = 0, nok = 0, ok = 0;
            foreach( KeyValuePair<string,SortKeyAndId> b in m_benchNames )
            {
                TwoStringKey k = new TwoStringKey(t.Key,b.Key);
                if( m_rollupCount.ContainsKey(k) == true )
                {
                    UnitCount cnt = m_rollupCount[k];
                    ok += cnt.m_ok;
                    nok += cnt.m_nok;
                    all += cnt.m_all;
                }
            }
            TestResultCountOds_Record r = new TestResultCountOds_Record("Total",t.Key,ok,nok,all,t.Value.ItemId,-1,m_dateFrom,m_dateUntil);
            r.TypeSortKey = m_typeNames[t.Key].SortKey;
            r.BenchSortKey = 1;
            trs.Add(r);
            m_typeQuantity.Add(new StringAndQuantity(r.TypeName,all));
        }
        // Grand total row carries sort key 1 on both axes.
        TestResultCountOds_Record rTotal = new TestResultCountOds_Record("Total","Total",tOk,tNok,tAll,-1,-1,m_dateFrom,m_dateUntil);
        rTotal.TypeSortKey = 1;
        rTotal.BenchSortKey = 1;
        trs.Add(rTotal);
    }

    #endregion
}
}
