/*
 * Zoom modes: full page (0, default), page width, or a percent.
 */
namespace Quavoria.UP.Base.Models
{
    public enum ZoomSetting
    {
        FullPage = 0,
        PageWidth = 1,
        Percent = 2
    }
}
