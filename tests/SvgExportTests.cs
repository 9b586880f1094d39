/*
 * Tests SVG capture of a stub drawing application's selection. It checks what is drawn, what each
 * kind of skipped shape adds to the report, and which empty or oversized cases throw a
 * PluginException with a code.
 */
using System.Linq;
using CorelDraw;
using QuariDex;
using Xunit;

public class SvgExportTests
{
    static Application App(params Shape[] shapes)
    {
        return new Application { ActiveDocument = new Document { Title = "sign.cdr", Selection = new ShapeRange(shapes) } };
    }

    [Fact]
    public void CapturesAMixedSelection()
    {
        // The selection holds a filled rectangle, an open text path, a stroke-only ellipse, a
        // bitmap, and a hidden rectangle. It also holds a group with a filled ellipse and a shape
        // whose fill type is unsupported.
        var app = App(
            Shape.Rectangle(10, 50, 20, 10).Filled("#FF0000"),
            Shape.Text(new Curve().Lines(false, 40, 30, 50, 30)).Filled("#00FF00"),
            Shape.Ellipse(0, 60, 10, 10).Outlined(),
            Shape.Bitmap(60, 40, 10, 10),
            Shape.Rectangle(70, 30, 10, 10).Filled("#000000").Hidden(),
            Shape.Group(
                Shape.Ellipse(20, 20, 10, 10).Filled("#0000FF"),
                new Shape { Type = 3, DisplayCurve = new Curve().Lines(true, 20, 20, 21, 21, 22, 20), Fill = new Fill { Type = 2 } }));

        var art = SvgExport.Capture(app);

        // The size spans the whole selection, skipped shapes included: x runs from 0 to 80 and y
        // from 60 down to 10, giving 80 by 50 mm. Y is measured down from the top, so the
        // rectangle's y of 50 becomes 60 - 50 = 10.
        Assert.StartsWith("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"80mm\" height=\"50mm\" viewBox=\"0 0 80 50\">", art.Svg);
        Assert.Contains("<path d=\"M10 10L30 10L30 20L10 20L10 10Z\" fill=\"#FF0000\" fill-rule=\"evenodd\"/>", art.Svg);
        Assert.Contains("<path d=\"M40 30L50 30\" fill=\"#00FF00\" fill-rule=\"evenodd\"/>", art.Svg);
        // The group's ellipse is centred at (25, 15) and starts at its right point (30, 60 - 15 =
        // 45).
        Assert.Contains("<path d=\"M30 45C30 42.239 27.762 40 25 40C", art.Svg);
        Assert.EndsWith("Z\" fill=\"#0000FF\" fill-rule=\"evenodd\"/></svg>", art.Svg);
        var rep = art.Rep;
        Assert.Equal(new[] { 3, 1, 1, 1, 1, 1, 1 }, new[] { rep.Shapes, rep.Texts, rep.SkippedRaster, rep.StrokeOnly, rep.SkippedHidden, rep.OpenPaths, rep.Unsupported });
        Assert.Single(rep.Notes);
        Assert.Equal((80.0, 50.0, "sign.cdr", "25.0"), (rep.WidthMm, rep.HeightMm, rep.Document, rep.AppVersion));
        // Capture leaves the document unit set to 1.
        Assert.Equal(1, app.ActiveDocument.Unit);
    }

    [Fact]
    public void RefusesWhatCannotBeSent()
    {
        Assert.Equal("no-document", Assert.Throws<PluginException>(() => SvgExport.Capture(new Application())).Code);

        var empty = App();
        Assert.Equal("nothing-selected", Assert.Throws<PluginException>(() => SvgExport.Capture(empty)).Code);
        // The unit is already set when capture throws for an empty selection.
        Assert.Equal(1, empty.ActiveDocument.Unit);

        var bitmapOnly = App(Shape.Bitmap(0, 10, 10, 10));
        Assert.Equal(0, SvgExport.Capture(bitmapOnly).Rep.Shapes);
        // Capture accepts a selection that yields no shapes, but ForSend refuses it.
        Assert.Equal("nothing-to-send", Assert.Throws<PluginException>(() => SvgExport.ForSend(bitmapOnly)).Code);

        // A single open path of 450,000 points pushes the SVG past the size ForSend accepts.
        var xy = Enumerable.Range(0, 900000).Select(i => i % 2 == 0 ? 100 + i % 997 * 0.123 : 100 + i % 991 * 0.457).ToArray();
        var huge = App(Shape.FromCurve(new Curve().Lines(false, xy)).Filled("#000000"));
        Assert.Equal("svg-too-large", Assert.Throws<PluginException>(() => SvgExport.ForSend(huge)).Code);
    }
}
