/*
 * Exports the host's current selection as a single SVG string and fills an ExportReport as it
 * goes. Capture sets the document's Unit to 3 while reading and restores the old value in a
 * finally block, so the host document is left as it was even when an exception is thrown. Walk
 * recurses through groups and writes one path per exported shape, measuring from the selection's
 * top-left corner and flipping y. ForSend wraps Capture with the checks a send needs.
 */
using System.Globalization;
using System.Text;

namespace QuariDex
{
    /// <summary>
    /// Turns the host's selection into SVG in millimetres, counting what it could not write.
    /// </summary>
    internal static class SvgExport
    {
        /// <summary>
        /// Five mebibytes, 5,242,880 bytes, measured on the UTF-8 encoding.
        /// </summary>
        const int MaxBytes = 5 * 1024 * 1024;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static CapturedArt Capture(object app)
        {
            dynamic host = app;
            var doc = host.ActiveDocument;
            if (doc == null) throw new PluginException("no-document");
            int unit = doc.Unit;
            doc.Unit = 3;
            try
            {
                var range = host.ActiveSelectionRange;
                if (range == null || range.Count == 0) throw new PluginException("nothing-selected");
                // The size is read after the unit switch, so the report and the SVG header use the
                // same numbers.
                var rep = new ExportReport { WidthMm = range.SizeWidth, HeightMm = range.SizeHeight, Document = doc.Title, AppVersion = host.Version };
                var svg = new StringBuilder();
                // Width and height carry "mm", and the viewBox repeats the same numbers, so one
                // SVG user unit equals one millimetre; a 115 by 50 selection gives width="115mm"
                // and viewBox="0 0 115 50".
                svg.Append("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"").Append(N(rep.WidthMm)).Append("mm\" height=\"").Append(N(rep.HeightMm))
                    .Append("mm\" viewBox=\"0 0 ").Append(N(rep.WidthMm)).Append(' ').Append(N(rep.HeightMm)).Append("\">");
                Walk(range, (double)range.LeftX, (double)range.TopY, rep, svg);
                return new CapturedArt { Svg = svg.Append("</svg>").ToString(), Rep = rep };
            }
            finally
            {
                doc.Unit = unit;
            }
        }

        public static CapturedArt ForSend(object app)
        {
            var art = Capture(app);
            // A selection made only of hidden, raster, outline-only or unsupported shapes captures
            // fine, but it is refused here.
            if (art.Rep.Shapes == 0) throw new PluginException("nothing-to-send");
            if (Encoding.UTF8.GetByteCount(art.Svg) > MaxBytes) throw new PluginException("svg-too-large");
            return art;
        }

        /// <summary>
        /// Checks run in this order: visibility, then type 7 (whose Shapes are walked), then type 5
        /// (counted as raster), then fill. A hidden group therefore counts as one skip and is not
        /// entered. A shape with neither fill nor outline is dropped without being counted.
        /// </summary>
        static void Walk(dynamic shapes, double left, double top, ExportReport rep, StringBuilder svg)
        {
            foreach (var shape in shapes)
            {
                int type = shape.Type;
                if (!shape.Visible)
                {
                    rep.SkippedHidden++;
                    continue;
                }
                if (type == 7)
                {
                    Walk(shape.Shapes, left, top, rep, svg);
                    continue;
                }
                if (type == 5)
                {
                    rep.SkippedRaster++;
                    continue;
                }
                int fill = shape.Fill.Type;
                if (fill == 0)
                {
                    if (shape.Outline.Type != 0) rep.StrokeOnly++;
                    continue;
                }
                var curve = shape.DisplayCurve;
                // Only fill type 1, written below as one uniform colour, reaches the SVG; any
                // other fill, or a missing curve, adds a note and a count.
                if (fill != 1 || curve == null)
                {
                    rep.Unsupported++;
                    rep.Notes.Add(fill != 1 ? "shape type " + type + ": fill type " + fill + " is not exported" : "shape type " + type + ": no curve");
                    continue;
                }

                svg.Append("<path d=\"");
                foreach (var path in curve.SubPaths)
                {
                    var first = true;
                    foreach (var seg in path.Segments)
                    {
                        // Points are moved relative to the selection's left and top, and y is
                        // flipped: with left 0 and top 70, a node at 10,60 becomes "10 10".
                        if (first) Point(svg.Append('M'), seg.StartNode.PositionX - left, top - seg.StartNode.PositionY);
                        first = false;
                        // Segment type 1 becomes a cubic curve through both control points; every
                        // other type becomes a straight line to the end node.
                        if (seg.Type == 1)
                        {
                            Point(svg.Append('C'), seg.StartingControlPointX - left, top - seg.StartingControlPointY);
                            Point(svg.Append(' '), seg.EndingControlPointX - left, top - seg.EndingControlPointY);
                            svg.Append(' ');
                        }
                        else
                        {
                            svg.Append('L');
                        }
                        Point(svg, seg.EndNode.PositionX - left, top - seg.EndNode.PositionY);
                    }
                    // Open subpaths are still written, and only counted.
                    if (path.Closed) svg.Append('Z');
                    else rep.OpenPaths++;
                }
                // The even-odd rule lets inner subpaths, such as the counters of letters, cut
                // holes in the outer ones.
                svg.Append("\" fill=\"").Append((string)shape.Fill.UniformColor.HexValue).Append("\" fill-rule=\"evenodd\"/>");
                if (type == 6) rep.Texts++;
                rep.Shapes++;
            }
        }

        static void Point(StringBuilder svg, double x, double y)
        {
            svg.Append(N(x)).Append(' ').Append(N(y));
        }

        static string N(double v)
        {
            // At most three decimals, with trailing zeros dropped and a dot separator: 12.5 gives
            // "12.5", and 1/3 gives "0.333".
            return v.ToString("0.###", Inv);
        }
    }
}
