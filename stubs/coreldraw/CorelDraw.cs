// Stand-in for CorelDRAW's object model: only the members that the panel reaches through `dynamic`,
// plus what the tests and the example need to make a document. Values are held in millimetres,
// with y growing upward as in CorelDRAW.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CorelDraw
{
    public sealed class Application
    {
        public Document ActiveDocument;
        /// <summary>
        /// Fixed in this stub, whereas CorelDRAW reports the version of the running program.
        /// </summary>
        public string Version = "25.0";
        public ShapeRange ActiveSelectionRange => ActiveDocument?.Selection;
    }

    public sealed class Document
    {
        public string Title = "Untitled-1";
        /// <summary>
        /// In this stub, assigning Unit converts nothing: every coordinate stays in millimetres
        /// whatever its value. In CorelDRAW, Document.Unit sets the unit in which shape positions
        /// and sizes are reported.
        /// </summary>
        public int Unit = 1;
        public ShapeRange Selection = new ShapeRange();
    }

    public sealed class ShapeRange : IEnumerable<Shape>
    {
        readonly List<Shape> shapes = new List<Shape>();

        public ShapeRange(params Shape[] items) { shapes.AddRange(items); }

        public int Count => shapes.Count;
        public double LeftX => Nodes().Min(n => n.PositionX);
        public double TopY => Nodes().Max(n => n.PositionY);
        public double SizeWidth => Nodes().Max(n => n.PositionX) - LeftX;
        public double SizeHeight => TopY - Nodes().Min(n => n.PositionY);

        public void Add(Shape shape) { shapes.Add(shape); }

        internal IEnumerable<Node> Nodes()
        {
            return shapes.SelectMany(s => s.Type == 7 ? s.Shapes.Nodes()
                : s.DisplayCurve == null ? Enumerable.Empty<Node>()
                : s.DisplayCurve.SubPaths.SelectMany(p => p.Segments).SelectMany(g => new[] { g.StartNode, g.EndNode }));
        }

        public IEnumerator<Shape> GetEnumerator() { return shapes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class Shape
    {
        public int Type;
        public bool Visible = true;
        public ShapeRange Shapes = new ShapeRange();
        public Fill Fill = new Fill();
        public Outline Outline = new Outline();
        public Curve DisplayCurve;

        public static Shape Rectangle(double left, double top, double width, double height)
        {
            return new Shape { Type = 1, DisplayCurve = new Curve().Lines(true, left, top, left + width, top, left + width, top - height, left, top - height) };
        }

        public static Shape Ellipse(double left, double top, double width, double height)
        {
            double rx = width / 2, ry = height / 2, cx = left + rx, cy = top - ry, k = 0.5523;
            var path = new SubPath { Closed = true };
            path.Curve(cx + rx, cy, cx + rx, cy + k * ry, cx + k * rx, cy + ry, cx, cy + ry);
            path.Curve(cx, cy + ry, cx - k * rx, cy + ry, cx - rx, cy + k * ry, cx - rx, cy);
            path.Curve(cx - rx, cy, cx - rx, cy - k * ry, cx - k * rx, cy - ry, cx, cy - ry);
            path.Curve(cx, cy - ry, cx + k * rx, cy - ry, cx + rx, cy - k * ry, cx + rx, cy);
            var curve = new Curve();
            curve.SubPaths.Add(path);
            return new Shape { Type = 2, DisplayCurve = curve };
        }

        public static Shape FromCurve(Curve curve) { return new Shape { Type = 3, DisplayCurve = curve }; }

        public static Shape Text(Curve outline) { return new Shape { Type = 6, DisplayCurve = outline }; }

        public static Shape Bitmap(double left, double top, double width, double height)
        {
            var shape = Rectangle(left, top, width, height);
            shape.Type = 5;
            return shape;
        }

        public static Shape Group(params Shape[] shapes) { return new Shape { Type = 7, Shapes = new ShapeRange(shapes) }; }

        public Shape Filled(string hex)
        {
            Fill = new Fill { Type = 1, UniformColor = new Color { HexValue = hex } };
            return this;
        }

        public Shape Outlined()
        {
            Outline.Type = 1;
            return this;
        }

        public Shape Hidden()
        {
            Visible = false;
            return this;
        }
    }

    public sealed class Fill
    {
        public int Type;
        public Color UniformColor = new Color();
    }

    public sealed class Color
    {
        public string HexValue = "#000000";
    }

    public sealed class Outline
    {
        public int Type;
    }

    public sealed class Curve
    {
        public List<SubPath> SubPaths = new List<SubPath>();

        public Curve Lines(bool closed, params double[] xy)
        {
            var path = new SubPath { Closed = closed };
            var count = closed ? xy.Length / 2 : xy.Length / 2 - 1;
            for (var i = 0; i < count; i++)
            {
                var j = (i + 1) % (xy.Length / 2);
                path.Segments.Add(new Segment { StartNode = new Node(xy[2 * i], xy[2 * i + 1]), EndNode = new Node(xy[2 * j], xy[2 * j + 1]) });
            }
            SubPaths.Add(path);
            return this;
        }
    }

    public sealed class SubPath
    {
        public bool Closed;
        public List<Segment> Segments = new List<Segment>();

        public void Curve(double x0, double y0, double x1, double y1, double x2, double y2, double x3, double y3)
        {
            Segments.Add(new Segment
            {
                Type = 1,
                StartNode = new Node(x0, y0),
                StartingControlPointX = x1,
                StartingControlPointY = y1,
                EndingControlPointX = x2,
                EndingControlPointY = y2,
                EndNode = new Node(x3, y3),
            });
        }
    }

    public sealed class Segment
    {
        public int Type;
        public Node StartNode, EndNode;
        public double StartingControlPointX, StartingControlPointY, EndingControlPointX, EndingControlPointY;
    }

    public sealed class Node
    {
        public double PositionX, PositionY;

        public Node(double x, double y)
        {
            PositionX = x;
            PositionY = y;
        }
    }
}
