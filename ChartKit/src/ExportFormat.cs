/*
 * Names four output formats: PNG, SVG, PDF and JPEG.
 */
namespace ChartKit
{
    public enum ExportFormat
    {
        PNG,
        SVG,
        PDF,
        JPEG
    }
}
