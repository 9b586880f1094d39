using System;
using System.Windows;
using CorelDraw;

/// <summary>
/// Plays the host's part: makes a stand-in CorelDRAW Application with a selection and shows the
/// docker in a window, as CorelDRAW would.
/// </summary>
static class Program
{
    [STAThread]
    static void Main()
    {
        var doc = new Document { Title = "Example.cdr" };
        foreach (var shape in new[]
        {
            Shape.Rectangle(10, 60, 80, 40).Filled("#E13A2A"),
            Shape.Text(new Curve().Lines(true, 20, 50, 30, 30, 40, 50).Lines(true, 45, 50, 55, 50, 55, 30, 45, 30)).Filled("#FFFFFF"),
            Shape.Ellipse(95, 60, 20, 20).Outlined(),
            Shape.Bitmap(95, 35, 20, 15),
            Shape.Rectangle(0, 70, 10, 10).Filled("#000000").Hidden(),
        })
        {
            doc.Selection.Add(shape);
        }
        var app = new CorelDraw.Application { ActiveDocument = doc };
        new System.Windows.Application().Run(new Window { Title = "Docker", Width = 340, Height = 720, Content = new RentaRio(app) });
    }
}
