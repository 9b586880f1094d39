/*
 * Wraps the panel in a WPF UserControl built from the host application object, and shows the error
 * text in its place if building the panel throws. A handler installed once per process logs
 * unhandled dispatcher exceptions from this code and marks them handled.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

public sealed class RentaRio : UserControl
{
    static bool guarded;

    public RentaRio(object application)
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        VerticalContentAlignment = VerticalAlignment.Stretch;
        GuardErrors(Dispatcher);
        try
        {
            Content = new QuariDex.Panel(application);
            QuariDex.Log.Write("panel created " + typeof(RentaRio).Assembly.GetName().Version + " in " + Process.GetCurrentProcess().ProcessName);
        }
        catch (Exception ex)
        {
            QuariDex.Log.Write(ex);
            Content = new TextBlock { Text = "Jalrivia3D Send: " + ex.Message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8) };
        }
    }

    // error ที่มาจากโค้ดของแผงนี้ถูกกลืนไว้ และบันทึกลง log
    static void GuardErrors(Dispatcher dispatcher)
    {
        // Because the flag is static, only the dispatcher of the first control created gets the
        // handler.
        if (guarded) return;
        guarded = true;
        dispatcher.UnhandledException += (_, e) =>
        {
            // Inner exceptions are checked too, so a wrapped error from this code still matches;
            // other exceptions are left unhandled.
            for (var ex = e.Exception; ex != null; ex = ex.InnerException)
            {
                if ((ex.StackTrace ?? "").Contains("QuariDex.") || (ex.StackTrace ?? "").Contains("RentaRio"))
                {
                    QuariDex.Log.Write(e.Exception);
                    e.Handled = true;
                    return;
                }
            }
        };
    }
}
