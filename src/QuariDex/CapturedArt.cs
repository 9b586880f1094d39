/*
 * Pairs an SVG markup string with an ExportReport in one mutable object.
 */
namespace QuariDex {
  internal sealed class CapturedArt {
    public string Svg;
    public ExportReport Rep;
  }
}
