/*
 * Turns an SVG string into a frozen WPF DrawingImage for previews by walking the element tree
 * recursively. Render parses the document, reads the viewBox and hands a default style to Draw for
 * each top-level child. Draw copies the inherited style and overrides it with the element's own
 * fill, stroke, stroke-width and round caps. Each group or drawn shape then goes into its own
 * DrawingGroup, which carries the element's opacity and transform. Only those named attributes are
 * read, so CSS in a style attribute has no effect. Any exception anywhere makes Render return
 * null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace QuariDex
{
    /// <summary>
    /// Draws an SVG locally as a preview image. Handles path/rect/circle/ellipse/line/polygon
    /// with fill + stroke, groups, opacity and simple transforms.
    /// </summary>
    internal static class SvgThumb
    {
        /// <summary>
        /// Paint state passed down the tree. Copy makes a member-wise clone, so a child's overrides
        /// never leak back to its parent or its siblings.
        /// </summary>
        private sealed class Style
        {
            public string Fill;
            public string Stroke;
            public double StrokeWidth;
            public PenLineCap Cap;

            public Style Copy() => (Style)MemberwiseClone();
        }

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Returns null when the root element is not svg, or when parsing or drawing throws, for
        /// example on malformed XML, a bad number or a short viewBox.
        /// </summary>
        public static ImageSource Render(string svg)
        {
            try
            {
                var root = XDocument.Parse(svg).Root;
                if (root == null || root.Name.LocalName != "svg")
                {
                    return null;
                }

                // Without a viewBox the drawing uses 0 0 80 44. Values may be separated by spaces
                // or commas. Fewer than four numbers throws at vb[3], and the catch turns that
                // into null.
                var vb = (Attr(root, "viewBox") ?? "0 0 80 44").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(D).ToArray();

                var group = new DrawingGroup();
                // A transparent rectangle spanning the viewBox is added first, so the drawing's
                // bounds cover the whole viewBox even when the shapes fill only part of it. This
                // keeps the preview's framing and aspect.
                group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(vb[0], vb[1], vb[2], vb[3]))));

                // Initial paint follows the SVG defaults: black fill, no stroke, width 1, flat
                // caps.
                Style initial = new Style { Fill = "#000000", Stroke = "none", StrokeWidth = 1, Cap = PenLineCap.Flat };
                foreach (var child in root.Elements())
                {
                    Draw(child, initial, group);
                }

                group.ClipGeometry = new RectangleGeometry(new Rect(vb[0], vb[1], vb[2], vb[3]));
                // Freezing makes the drawing and the image immutable, so they can be shared across
                // threads.
                group.Freeze();
                var image = new DrawingImage(group);
                image.Freeze();
                return image;
            }
            catch
            {
                return null;
            }
        }

        private static void Draw(XElement el, Style inherited, DrawingGroup parent)
        {
            var style = inherited.Copy();
            if (Attr(el, "fill") != null) style.Fill = Attr(el, "fill");
            if (Attr(el, "stroke") != null) style.Stroke = Attr(el, "stroke");
            // Parsed as a bare number, so a value with a unit suffix such as "2px" throws and the
            // whole render returns null.
            if (Attr(el, "stroke-width") != null) style.StrokeWidth = D(Attr(el, "stroke-width"));
            // Only "round" changes the cap. Any other value keeps the inherited cap.
            if (Attr(el, "stroke-linecap") == "round") style.Cap = PenLineCap.Round;

            // Each element gets its own wrapper holding its opacity and transform. Those settings
            // then reach the element and, for a group, all its descendants, but never its
            // siblings.
            var wrapper = new DrawingGroup();
            var opacity = Attr(el, "opacity");
            if (opacity != null) wrapper.Opacity = D(opacity);
            var t = ParseTransform(Attr(el, "transform"));
            if (t != null) wrapper.Transform = t;

            var name = el.Name.LocalName;
            // A group's children inherit the group's merged style. The wrapper is added even when
            // the group is empty.
            if (name == "g")
            {
                foreach (var child in el.Elements())
                {
                    Draw(child, style, wrapper);
                }

                parent.Children.Add(wrapper);
                return;
            }

            Geometry geom = null;
            switch (name)
            {
                case "rect":
                    // If only ry is given, it also serves as rx. The ry argument below falls back
                    // to rx, so rx="4" alone gives corner radii of 4 and 4. A missing width or
                    // height throws, which makes Render return null.
                    var rx = D(Attr(el, "rx") ?? Attr(el, "ry") ?? "0");
                    geom = new RectangleGeometry(
                        new Rect(D(Attr(el, "x") ?? "0"), D(Attr(el, "y") ?? "0"), D(Attr(el, "width")), D(Attr(el, "height"))),
                        rx, D(Attr(el, "ry") ?? rx.ToString(Inv)));
                    break;
                case "circle":
                    {
                        var r = D(Attr(el, "r"));
                        geom = new EllipseGeometry(new Point(D(Attr(el, "cx") ?? "0"), D(Attr(el, "cy") ?? "0")), r, r);
                        break;
                    }
                case "ellipse":
                    geom = new EllipseGeometry(new Point(D(Attr(el, "cx") ?? "0"), D(Attr(el, "cy") ?? "0")), D(Attr(el, "rx")), D(Attr(el, "ry")));
                    break;
                case "line":
                    geom = new LineGeometry(new Point(D(Attr(el, "x1") ?? "0"), D(Attr(el, "y1") ?? "0")), new Point(D(Attr(el, "x2") ?? "0"), D(Attr(el, "y2") ?? "0")));
                    // A line has no area, so its fill is forced off. It shows only when it has a
                    // stroke.
                    style.Fill = "none";
                    break;
                case "polygon":
                    {
                        var nums = Regex.Split((Attr(el, "points") ?? "").Trim(), @"[\s,]+")
                            .Where(x => x.Length > 0).Select(D).ToArray();
                        // Fewer than four numbers (two points) leaves geom null, and the element
                        // is skipped. With an odd count, the last number is dropped by the integer
                        // division below.
                        if (nums.Length < 4)
                        {
                            break;
                        }
                        var pts = Enumerable.Range(0, nums.Length / 2)
                            .Select(i => nums[i * 2].ToString(Inv) + "," + nums[i * 2 + 1].ToString(Inv));
                        // Example: points "0,0 10,0 10,10" becomes "F1 M0,0 L10,0 L10,10 Z", a
                        // closed triangle with the nonzero fill rule.
                        geom = Geometry.Parse("F1 M" + string.Join(" L", pts) + " Z");
                        break;
                    }
                case "path":
                    var d = Attr(el, "d");
                    if (string.IsNullOrWhiteSpace(d))
                    {
                        break;
                    }
                    // The path data is passed to WPF's geometry mini-language. The prefix F0
                    // selects the even-odd fill rule and F1 the nonzero rule. Data that WPF cannot
                    // parse throws, so Render returns null.
                    geom = Geometry.Parse((Attr(el, "fill-rule") == "evenodd" ? "F0 " : "F1 ") + d);
                    break;
            }

            if (geom == null)
            {
                return;
            }

            // BrushOf yields null for a colour it cannot convert, so an unknown fill simply draws
            // no fill.
            var fill = style.Fill == "none" ? null : BrushOf(style.Fill);
            Pen pen = null;
            if (style.Stroke != "none" && style.StrokeWidth > 0)
            {
                var sb = BrushOf(style.Stroke);
                if (sb != null)
                {
                    pen = new Pen(sb, style.StrokeWidth)
                    {
                        StartLineCap = style.Cap,
                        EndLineCap = style.Cap,
                        LineJoin = PenLineJoin.Round,
                    };
                }
            }

            // An element with neither a usable fill nor a stroke is dropped together with its
            // wrapper.
            if (fill == null && pen == null)
            {
                return;
            }

            wrapper.Children.Add(new GeometryDrawing(fill, pen, geom));
            parent.Children.Add(wrapper);
        }

        private static Brush BrushOf(string color)
        {
            try
            {
                // Relies on WPF's BrushConverter, which accepts named colours and # hex forms.
                var brush = (Brush)new BrushConverter().ConvertFromInvariantString(color);
                brush.Freeze();
                return brush;
            }
            catch
            {
                return null;
            }
        }

        private static Transform ParseTransform(string t)
        {
            if (string.IsNullOrWhiteSpace(t))
            {
                return null;
            }

            var group = new TransformGroup();
            // Only translate, rotate and scale are recognised. Other functions in the attribute,
            // such as matrix or skewX, are passed over without effect.
            foreach (Match m in Regex.Matches(t, @"(translate|rotate|scale)\s*\(([^)]*)\)"))
            {
                var args = Regex.Split(m.Groups[2].Value.Trim(), @"[\s,]+").Where(x => x.Length > 0).Select(D).ToArray();
                switch (m.Groups[1].Value)
                {
                    case "translate":
                        group.Children.Add(new TranslateTransform(args.Length > 0 ? args[0] : 0, args.Length > 1 ? args[1] : 0));
                        break;
                    case "rotate":
                        // With a centre given, the rotation turns about (cx, cy), as in SVG
                        // rotate(a cx cy). Otherwise it turns about the origin.
                        group.Children.Add(args.Length >= 3 ? new RotateTransform(args[0], args[1], args[2]) : new RotateTransform(args.Length > 0 ? args[0] : 0));
                        break;
                    case "scale":
                        // A single argument scales both axes equally.
                        group.Children.Add(new ScaleTransform(args.Length > 0 ? args[0] : 1, args.Length > 1 ? args[1] : (args.Length > 0 ? args[0] : 1)));
                        break;
                }
            }

            // SVG applies the rightmost function to the element first, while a WPF TransformGroup
            // applies its children in order, so the list is reversed. Example: "translate(10,0)
            // scale(2)" scales point (1,0) to (2,0), then moves it to (12,0).
            var reversed = new TransformGroup();
            for (int i = group.Children.Count - 1; i >= 0; i--)
            {
                reversed.Children.Add(group.Children[i]);
            }

            return reversed;
        }

        private static string Attr(XElement el, string name)
        {
            // Returns null when the attribute is absent, which callers pair with ?? to supply
            // defaults.
            return el.Attribute(name)?.Value;
        }

        private static double D(string s)
        {
            // Invariant culture with NumberStyles.Float accepts a sign, a decimal point and an
            // exponent such as "1.5e2". A null or non-numeric string throws, and Render's catch
            // turns that into null.
            return double.Parse(s, NumberStyles.Float, Inv);
        }
    }
}
