namespace QuariDex {
  internal sealed class CapturedArt {
    /// <summary>
    /// Holds the captured artwork as SVG alongside its export report.
    /// </summary>
    public string Svg;
    public ExportReport Rep;
  }
}
