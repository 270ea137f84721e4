/*
 * Pairs a zoom mode with a percentage; the percent is 0 when the constructor gets only a mode.
 */
namespace Quavoria.UP.Base.Models
{
    public class ZoomSettings
    {
        public ZoomSetting ZoomMode { get; set; }
        public int ZoomPercent { get; set; }

        public ZoomSettings()
        {

        }

        public ZoomSettings(ZoomSetting zoomMode, int zoomPercent = 0)
        {
            this.ZoomMode = zoomMode;
            this.ZoomPercent = zoomPercent;
        }
    }
}
