/*
 * Holds unit counts (good, warnings, bad, all, not evaluated) for one result group named by
 * Identifier, which ITranslateProperty also reads and writes. It derives the rejected percentage
 * from the counts unless a nonzero value has been stored.
 */
using Quavoria.UP.Base.Interfaces;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
	public class ResultCountOverviewOds_Record : ITranslateProperty
	{
		#region <Public>
		#region Interface ITranslateProperty
		public string TranslateProperty
		{
			get => Identifier;
			set => Identifier = value;
		}
		#endregion
		#endregion
		#region Construction
		/// <summary>
		/// Leaves Identifier null and Warnings at 0, so Id reports 2.
		/// </summary>
		public ResultCountOverviewOds_Record ( int goodUnits, int badUnits, int allUnits, int notEvaluatedUnits = 0 )
		{
			GoodUnits = goodUnits;
			BadUnits = badUnits;
			AllUnits = allUnits;
			NotEvaluatedUnits = notEvaluatedUnits;
		}
		public ResultCountOverviewOds_Record ( string identifier, int goodUnits, int warnings, int badUnits, int allUnits, int notEvaluatedUnits = 0 )
		{
			Identifier = identifier;
			GoodUnits = goodUnits;
			Warnings = warnings;
			BadUnits = badUnits;
			AllUnits = allUnits;
			NotEvaluatedUnits = notEvaluatedUnits;
			// Assigns the field's initial 0, so the percentage keeps being computed from the
			// counts.
			PercentNok = this.percentNok;
		}
		public ResultCountOverviewOds_Record ( ResultCountOverviewOds_Record other )
		{
			Identifier = other.Identifier;
			GoodUnits = other.GoodUnits;
			Warnings = other.Warnings;
			BadUnits = other.BadUnits;
			AllUnits = other.AllUnits;
			NotEvaluatedUnits = other.NotEvaluatedUnits;
			// Reads through the getter, so a computed percentage is stored in the copy and no
			// longer follows later count changes.
			PercentNok = other.PercentNok;
		}
		public object DeepClone() => new ResultCountOverviewOds_Record(this);
		#endregion
		#region Properties
		/// <summary>
		/// Returns 1 only for the identifier "RepOverall" and 2 for every other value, including
		/// null.
		/// </summary>
		public int Id { get => Identifier == "RepOverall" ? 1 : 2; }
		public string Identifier { get; set; }
		public int GoodUnits { get; set; }
		public int Warnings { get; set; }
		public int BadUnits { get; set; }
		public int AllUnits { get; set; }
		public int NotEvaluatedUnits { get; set; }
		public float PercentNok
		{
			get
			{
				// A stored 0 means not set, so the getter computes bad over good + warnings + bad:
				// 5 bad, 90 good and 5 warnings give 5 %. AllUnits and NotEvaluatedUnits are not
				// used, and a sum of zero or less gives 0.
				if(percentNok == 0f)
				{
					if(BadUnits + GoodUnits + Warnings <= 0)
					{
						return (0f);
					}
					else
					{
						return (float)BadUnits / (float)(GoodUnits + Warnings + BadUnits) * 100.0f;
					}
				}
				else
				{
					return percentNok;
				}
			}
			set
			{
				percentNok = value;
			}
		}
		private float percentNok = 0;
		#endregion

	}
}
