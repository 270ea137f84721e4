/*
 * Thematic model naming one serial plus Instrument, IpParam, Mode, Location and Channel, all as
 * strings; GetSingleValuesOfSerial and its DO variant take it.
 */
using Quavoria.UP.Base.Models;

namespace Quavoria.UP.Base.Interfaces
{
    public interface ISingleValuesOfSerial : IThematicModel
    {
        #region Public Properties

        public string Serial { get; set; }
        public string Instrument { get; set; }
        public string IpParam { get; set; }
        public string Mode { get; set; }
        public string Location { get; set; }
        public string Channel { get; set; }

        #endregion
    }
}
