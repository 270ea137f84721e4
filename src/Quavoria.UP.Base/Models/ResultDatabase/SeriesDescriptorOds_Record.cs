/*
 * Describes one data series by name, alias, test stand and type plus its measurement coordinates,
 * all as text set through the constructor.
 */
namespace Quavoria.UP.Base.Models.ResultDatabase
{
	public class SeriesDescriptorOds_Record
	{
		#region Construction
		/// <summary>
		/// The parameter order puts ipParam before location; all ten properties are set directly
		/// and none is derived.
		/// </summary>
		public SeriesDescriptorOds_Record ( string name, string aliasName, string testStand, string type, string mode, string instrument, string ipParam, string location, string channel, string sensor )
		{
			Name = name;
			AliasName = aliasName;
			TestStand = testStand;
			Type = type;
			Mode = mode;
			Instrument = instrument;
			IpParam = ipParam;
			Location = location;
			Channel = channel;
			Sensor = sensor;
		}
        #endregion
        #region Properties
        public string Name { get; set; }
        public string AliasName { get; set; }
        public string TestStand { get; set; }
        public string Type { get; set; }
        public string Mode { get; set; }
        public string Instrument { get; set; }
        public string IpParam { get; set; }
        public string Location { get; set; }
        public string Channel { get; set; }
        public string Sensor { get; set; }
        #endregion
    }
}
