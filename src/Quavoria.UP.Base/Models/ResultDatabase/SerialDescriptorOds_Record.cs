/*
 * Describes one serial's measurement channel by serial, mode, instrument, location, IpParam and
 * channel, all as text.
 */
namespace Quavoria.UP.Base.Models.ResultDatabase
{
	public class SerialDescriptorOds_Record
	{
		#region Construction
		public SerialDescriptorOds_Record ( string serial, string mode, string instrument, string location, string ipParam, string channel )
		{
			Serial = serial;
			Mode = mode;
			Instrument = instrument;
			Location = location;
			IpParam = ipParam;
			Channel = channel;
		}
        #endregion
        #region Properties
        public string Serial { get; set; }
        public string Mode { get; set; }
        public string Instrument { get; set; }
        public string Location { get; set; }
        public string IpParam { get; set; }
        public string Channel { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public string Sensor { get; set; }
        #endregion
    }
}
