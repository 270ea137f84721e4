using Quavoria.UP.Base.LangResources;
using System.Collections.Generic;

namespace Quavoria.UP.Base.Models.ParameterDatabase
{
	/// <summary>
	/// Group of GrexBase entries and the instruments they apply to.
	/// </summary>
	public class GrexBaseGroup
	{
		public int Id { get; set; }							// to be assigned by database
		public string Name { get; set; }						// identifier name (string)
		public bool IsLimitGrex { get; set; }					// flag which denotes if this entry holds limit boundaries
		public bool IsAdditionalGrex { get; set; }				// flag which denotes if this entry holds data of additional tables
		public List<GrexBase> LinkedGrexBases { get; set; }     // linked data base entries
		public List<int> LinkedInstrumentIds { get; set; }      // linked instruments

		public GrexBaseGroup()
		{
			LinkedGrexBases = new List<GrexBase>();
			LinkedInstrumentIds = new List<int>();
		}
		/// <summary>
		/// The lists are stored as passed, so the caller still shares them and null stays null.
		/// </summary>
		public GrexBaseGroup(int id, string name, List<GrexBase> linkedGrexBases, List<int> linkedInstrumentIds)
		{
			Id = id;
			Name = name;
			LinkedGrexBases = linkedGrexBases;
			LinkedInstrumentIds = linkedInstrumentIds;
		}
	}

	/// <summary>
	/// Describes one database column of a GrexBase table and how it is shown, linked and given
	/// default values.
	/// </summary>
	public class GrexColumn
	{
		public int Id { get; set; }								// Primary key, assigned to column by database
		public string GrexBaseName { get; set; }				// for display purpose only - link GrexBase
		public int GrexBaseId { get; set; }						// Primary key GrexBase
		public int ParameterId { get; set; }					// Primary key DbParameter
		public string DataType { get; set; }					// INT, NVARCHAR of database column
		public string ColumnName { get; set; }					// name of column in database table
		public string Index { get; set; }						// an inexing string
		public bool IsNullable { get; set; }					// database column defined to be nullable, if so, NULL can be stored without default value
		public bool IsDisplayColumn { get; set; }				// the column will be shown to the user (false for columns containing 'Default'-Data)
		public bool IsDataColumn { get; set; }					// the column holds a datatype (false for columns containing a 'Grenz'-Link)
		public bool IsReferenceLocalized { get; set; }			// the values of this column reference a localized table value
		/// <summary>
		/// ReferencedTable is shared by the localized and foreign key kinds of reference; the two
		/// flags say how to read it.
		/// </summary>
		public string ReferencedTable { get; set; }				// if IsReferenceLocalized or IsReferenceFkConstraint: referenced table (otherwise NULL)
		public string ReferencedColumn { get; set; }			// if ISReferenceFkConstraint: referenced column of referenced table 
		public string ReferenceColumnDisplay { get; set; }		// if IsReferenceLocalized: display column of referenced column of referenced table 
		public bool IsReferenceFkConstraint { get; set; }		// the column will be shown to the user as drop down combobox with values of referenced table
		public bool FkConstraintUpdate { get; set; }			// true if the ForeignKey constraint has an active UPDATE CASCADE policy
		public bool FkConstraintDelete { get; set; }			// true if the ForeignKey constraint has an active DELETE CASCADE policy
		public string MinBound { get; set; }					// if 'Grenz'-Link MinBound limit is denoted by this column
		public string MaxBound { get; set; }					// if 'Grenz'-Link MaxBound limit is denoted by this column
		public string DefaultValue { get; set; }				// if 'Default'-Link this value is automatically inserted if no DefaultValue was defined in grid
		public bool ExpandDefault { get; set; }					// if true the DefaultValue will be replaced (expanded)
		public string ExpandByReference { get; set; }			// expand default value by a reference by this table and column
		public int ColumnLength { get; set; }					// maximum length of this column
		public bool IsLimitColumn { get; set; }					// the column is just a limit link

		public GrexColumn()
		{}
	}

	/// <summary>
	/// Rule for filling in a column default from another table. The comments on the fields describe
	/// the shape of the lookup query.
	/// </summary>
	public class GrexExpansion
	{
		public int GrexBaseId { get; set; }						// Primary key - GrexBase reference
		public int ParameterId { get; set; }					// Primary key - Parameter reference
		public string ColumnName { get; set; }					// column name of column to expand
		public string FilterTable { get; set; }					// expand column by value of this table (table, or dbo.table for static filter)
		public string FilterColumn { get; set; }				// filter column
		public bool FilterBitmask { get; set; }					// use filter column as bitmask -> (_GUTEILE_REASON & MO.IdentityCode_Master) == '0'
		public string ReferencedTable { get; set; }				// reference ReferencedTable.ReferencedColumn on JoinColumn
		/// <summary>
		/// The expansion reads this column by name, so it has to be named 'Value'.
		/// </summary>
		public string ReferencedColumn { get; set; }			// (ReferencedTable.ReferencedColumn MUST BE 'Value'!)
		public string JoinColumn { get; set; }					// SELECT TOP 1 [ReferencedTable.ReferencedColumn] FROM [ReferencedTable] JOIN [FilterTable] ON ([JOIN TABLE] = [JoinColumn]) WHERE [FilterTable.FilterColumn = @int/@string]
		public GrexExpansion()
		{ }
	}

	/// <summary>
	/// One parameter table with its columns and the instruments it serves.
	/// </summary>
	public class GrexBase
	{
		
		public int Id { get; set; }                         // to be assigned by database
		public string Name { get; set; }                    // identifier name as string via XML (or others)
		public int GrexBaseGroupId { get; set; }
		public bool IsLimitTable { get; set; }              // flag which denotes if this entry holds limit boundaries
		/// <summary>
		/// Only meaningful when IsLimitTable is set; either min or max.
		/// </summary>
		public string LimitType { get; set; }               // type of limit table if 'IsLimitTable' -> min || max
		public List<int> LinkedInstrumentIds { get; set; }  // linked instruments
		public List<GrexColumn> Columns { get; set; }		// columns assigned

		public GrexBase()
		{
			LinkedInstrumentIds = new List<int>();
			Columns = new List<GrexColumn>();
		}
		public GrexBase(int id, string name)
		{
			Id = id;
			Name = name;
			LinkedInstrumentIds = new List<int>();
			Columns = new List<GrexColumn>();
		}
		/// <summary>
		/// The given list is kept as is, so null is stored and later adds reach the caller's list.
		/// </summary>
		public GrexBase(int id, string name, List<int> linkedInstrumentIds)
		{
			Id = id;
			Name = name;
			LinkedInstrumentIds = linkedInstrumentIds;
			Columns = new List<GrexColumn>();
		}
	}

	/// <summary>
	/// Full lookup key for a parameter. Each part carries both an id and a name.
	/// </summary>
	public class Clavis
	{
		public IdNameItem Instrument		{ get; set; }
		public IdNameItem Parameter			{ get; set; }
		public IdNameItem Mode				{ get; set; }
		public IdNameItem Location			{ get; set; }
		public IdNameItem Channel			{ get; set; }
		public IdNameItem Signal			{ get; set; }

		public Clavis()
		{ }
		public Clavis(IdNameItem instrument, IdNameItem parameter, IdNameItem mode, IdNameItem location,
			IdNameItem channel, IdNameItem signal)
		{
			Instrument		= instrument;
			Parameter	= parameter;
			Mode		= mode;
			Location	= location;
			Channel		= channel;
			Signal		= signal;
		}

	}
}
