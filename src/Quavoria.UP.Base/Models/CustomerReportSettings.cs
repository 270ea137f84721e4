/*
 * Holds plain colour data: a ColorThreshold ties a lower and upper bound to a CustomColor, which
 * is a name and a code string. The parameterless constructors let both classes be built empty and
 * filled by setters, as XML serialization requires.
 */
using Quavoria.Project;
using System.Xml.Serialization;

namespace Quavoria.UP.Base.Models
{
    public class ColorThreshold
    {
        public double UpperThreshold { get; set; }
        public double LowerThreshold { get; set; }
        public CustomColor Color { get; set; }

        public ColorThreshold() { }

        /// <summary>
        /// The arguments come lower bound first, which is the reverse of the property declaration
        /// order.
        /// </summary>
        public ColorThreshold(double lowerThreshold, double upperThreshold, CustomColor color)
        {
            this.LowerThreshold = lowerThreshold;
            this.UpperThreshold = upperThreshold;
            this.Color = color;
        }
    }

    public class CustomColor
    {
        public string Name { get; set; }
        public string Code { get; set; }

        public CustomColor()
        {

        }

        public CustomColor(string name, string code)
        {
            this.Name = name;
            this.Code = code;
        }
    }
}
