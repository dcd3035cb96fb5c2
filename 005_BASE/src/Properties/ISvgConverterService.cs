using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Managers
{
    // Renders SVG text to an image of size x size pixels; the client registers one in ImageResources.SvgConverterService.
    public interface ISvgConverterService
    {
        Image Convert(string svgContent, string imageName, int size);
    }
}
