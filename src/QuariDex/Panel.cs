/*
 * Builds the docker's WPF panel once in the constructor and then keeps it current from shared
 * fields. A dispatcher timer polls the host selection every 700 ms. It re-captures the selection
 * only when a key built from the document title, count and bounds changes. Styles and the version
 * check are fetched on thread-pool tasks, and their results come back through
 * Dispatcher.BeginInvoke, so every field and control is touched only on the UI thread. Each Show
 * method clears its own section and redraws it from those fields, and Rebuild reapplies the
 * current language to all of them. Send exports the captured or live front art and any back art,
 * posts them, and opens the returned address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace QuariDex
{
    /// <summary>
    /// The docker's whole UI: selection summary, style list, front/back artwork, send and update check.
    /// </summary>
    internal sealed class Panel : ScrollViewer
    {
        /// <summary>
        /// Because this is dynamic, every member used on it is bound at run time against whatever
        /// object the host passed in, so a missing member shows up as a runtime exception rather
        /// than a compile error.
        /// </summary>
        readonly dynamic app;
        /// <summary>
        /// Persisted through Settings, defaulting to "th", and switched only between "en" and "th"
        /// by langButton.
        /// </summary>
        string lang = Settings.Get("lang", "th");

        readonly Button langButton = new Button { HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(8, 2, 8, 2) };
        readonly TextBlock updateText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        readonly Button updateButton = new Button { Visibility = Visibility.Collapsed, HorizontalAlignment = HorizontalAlignment.Left };
        readonly TextBlock selTitle = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 2) };
        readonly StackPanel selLines = new StackPanel();
        readonly TextBlock stylesTitle = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 2) };
        readonly TextBox search = new TextBox { Background = Brushes.Transparent, Padding = new Thickness(2) };
        readonly TextBlock searchHint = new TextBlock { Foreground = Brushes.Gray, IsHitTestVisible = false, Margin = new Thickness(6, 3, 0, 0) };
        readonly StackPanel styleList = new StackPanel();
        readonly StackPanel sides = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        readonly Button sendButton = new Button { Padding = new Thickness(4), Margin = new Thickness(0, 8, 0, 4), FontWeight = FontWeights.Bold };
        readonly TextBlock status = new TextBlock { TextWrapping = TextWrapping.Wrap };

        /// <summary>
        /// Last key computed by Tick: "" with no document, "error ..." when reading the host
        /// failed, otherwise title, count and bounds joined by "|".
        /// </summary>
        string selKey;
        int selCount;
        /// <summary>
        /// Tick clears selCode and selRep, and then sets one of them from the capture: the report
        /// on success, or the PluginException code (or "error") on failure.
        /// </summary>
        string selCode;
        ExportReport selRep;
        List<StyleInfo> styles;
        /// <summary>
        /// Tells a failed load (styles null, stylesFailed true) apart from one still running
        /// (styles null, stylesFailed false).
        /// </summary>
        bool stylesFailed;
        StyleInfo chosen;
        /// <summary>
        /// Toggled by typing "admin" into the search box; while true, styles flagged Admin are
        /// listed too.
        /// </summary>
        bool admin;
        ApiResult version;
        /// <summary>
        /// Set by ShowUpdate when this plugin is below the server's minimum version, and checked by
        /// Send before anything is exported.
        /// </summary>
        bool updateRequired;
        /// <summary>
        /// Art fixed with the sides buttons; a null front makes Send capture the live selection,
        /// and a null back sends no back art.
        /// </summary>
        CapturedArt front, back;

        public Panel(object application)
        {
            app = application;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // The hint and the text box share one Grid cell, with the box drawn on top; its
            // transparent background lets the hint show through, and the hint's IsHitTestVisible
            // false passes clicks to the box.
            var searchBox = new Grid { Margin = new Thickness(0, 0, 0, 4) };
            searchBox.Children.Add(searchHint);
            searchBox.Children.Add(search);
            var root = new StackPanel { Margin = new Thickness(8) };
            foreach (var part in new UIElement[] { langButton, updateText, updateButton, selTitle, selLines, stylesTitle, searchBox, styleList, sides, sendButton, status })
            {
                root.Children.Add(part);
            }
            Content = root;

            // Status is cleared because Rebuild does not re-translate it, so it would otherwise
            // stay in the old language.
            langButton.Click += (s, e) =>
            {
                lang = lang == "en" ? "th" : "en";
                Settings.Set("lang", lang);
                status.Text = "";
                Rebuild();
            };
            // The button is only made visible by ShowUpdate after a 200 reply, so version is set
            // whenever this can be clicked.
            updateButton.Click += (s, e) => Process.Start(Str(version.Body, "url"));
            search.TextChanged += (s, e) => Search();
            sendButton.Click += (s, e) => Send();

            // Rebuild first fills every label, and LoadStyles then shows the loading text before
            // its request starts; the version reply is applied on the UI thread, where ShowUpdate
            // may touch controls.
            Rebuild();
            LoadStyles();
            Task.Run(() =>
            {
                var r = Api.Get("/version");
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    version = r;
                    if (r.Status != 200) Log.Write("version check failed: " + r.Status + " " + Str(r.Body, "error"));
                    ShowUpdate();
                }));
            });
            // Ticks run on the panel's dispatcher at Background priority; the direct call shows
            // the first selection without waiting 700 ms.
            new DispatcherTimer(TimeSpan.FromMilliseconds(700), DispatcherPriority.Background, (s, e) => Tick(), Dispatcher).Start();
            Tick();
        }

        /// <summary>
        /// Looks up key in the current language, with placeholder values passed as named pairs such
        /// as ("n", 3).
        /// </summary>
        string T(string key, params (string k, object v)[] vars)
        {
            return Strings.T(lang, key, vars);
        }

        void Rebuild()
        {
            // The button names the language it switches to, not the one in use.
            langButton.Content = lang == "en" ? "ไทย" : "English";
            updateButton.Content = T("update.button");
            selTitle.Text = T("sel.title");
            stylesTitle.Text = T("styles.title");
            searchHint.Text = T("styles.search");
            sendButton.Content = T("send");
            ShowUpdate();
            ShowSelection();
            ShowStyles();
            ShowSides();
        }

        void ShowUpdate()
        {
            // Until a successful version reply arrives, this leaves the update line and button
            // untouched, which covers Rebuild calling it at startup.
            if (version == null || version.Status != 200) return;
            var latest = Str(version.Body, "latest");
            // A negative comparison of this plugin against "min" makes the update required;
            // "required" wins over "available" in the text, and either one shows the button.
            updateRequired = Api.CompareVersions(Api.Version, Str(version.Body, "min")) < 0;
            var newer = Api.CompareVersions(latest, Api.Version) > 0;
            updateText.Text = updateRequired ? T("update.required", ("v", latest)) : newer ? T("update.available", ("v", latest)) : T("update.latest");
            updateButton.Visibility = updateRequired || newer ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// For a document titled Example.cdr with five selected shapes whose bounds start at 0,70
        /// and span 115 by 50, the key is "Example.cdr|5|0|70|115|50". Any move, resize or count
        /// change alters the key and triggers a new capture; an unchanged key returns early, so the
        /// export is not rerun on every tick.
        /// </summary>
        void Tick()
        {
            string key;
            try
            {
                var doc = app.ActiveDocument;
                if (doc == null)
                {
                    key = "";
                }
                else
                {
                    var range = app.ActiveSelectionRange;
                    selCount = range.Count;
                    key = doc.Title + "|" + selCount + (selCount > 0 ? "|" + range.LeftX + "|" + range.TopY + "|" + range.SizeWidth + "|" + range.SizeHeight : "");
                }
            }
            catch (Exception ex)
            {
                // A failure becomes a key too, so the same error does not re-trigger a capture on
                // every tick, while a different message does.
                key = "error " + ex.Message;
            }
            if (key == selKey) return;
            selKey = key;
            // Both are cleared before capturing so that a report from the previous selection never
            // survives a failed capture.
            selCode = null;
            selRep = null;
            try
            {
                // Capture rather than ForSend, so a selection with no exportable shapes, or one
                // that is too large, is still summarised; those checks apply only when sending.
                selRep = SvgExport.Capture(app).Rep;
            }
            catch (PluginException ex)
            {
                selCode = ex.Code;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                selCode = "error";
            }
            ShowSelection();
        }

        void ShowSelection()
        {
            selLines.Children.Clear();
            if (selRep == null)
            {
                // "no-document" gets its own line; every other code, including "nothing-selected"
                // and "error", reads as no selection.
                if (selCode != null) selLines.Children.Add(Text(T(selCode == "no-document" ? "sel.nodoc" : "sel.none")));
                return;
            }
            selLines.Children.Add(Text(T("sel.count", ("n", selCount), ("w", Mm(selRep.WidthMm)), ("h", Mm(selRep.HeightMm)))));
            // One warning line in dark orange for each nonzero counter; Unsupported and OpenPaths
            // are not shown here.
            foreach (var (key, n) in new[] { ("warn.strokeOnly", selRep.StrokeOnly), ("warn.raster", selRep.SkippedRaster), ("warn.hidden", selRep.SkippedHidden) })
            {
                if (n > 0) selLines.Children.Add(Text(T(key, ("n", n)), Brushes.DarkOrange));
            }
        }

        /// <summary>
        /// Resets to the loading state so that the retry button's click visibly restarts. On
        /// success the style saved in Settings is chosen again by id; if that id is no longer
        /// listed, chosen becomes null. On failure chosen keeps its old value.
        /// </summary>
        void LoadStyles()
        {
            styles = null;
            stylesFailed = false;
            ShowStyles();
            Task.Run(() =>
            {
                var r = Api.Get("/styles");
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (r.Status == 200 && r.Body.TryGetValue("styles", out var list) && list is IEnumerable items)
                    {
                        // Entries that are not JSON objects are dropped by OfType, missing text
                        // fields become "" through Str, and BackArt and Admin are true only for a
                        // real boolean true.
                        styles = items.OfType<Dictionary<string, object>>().Select(d => new StyleInfo
                        {
                            Id = Str(d, "id"),
                            NameTh = Str(d, "nameTh"),
                            NameEn = Str(d, "nameEn"),
                            DescTh = Str(d, "descTh"),
                            DescEn = Str(d, "descEn"),
                            Thumb = SvgThumb.Render(Str(d, "thumb")),
                            BackArt = d.TryGetValue("backArt", out var b) && b is bool backArt && backArt,
                            Admin = d.TryGetValue("admin", out var a) && a is bool isAdmin && isAdmin,
                        }).ToList();
                        var saved = Settings.Get("style", "");
                        chosen = styles.FirstOrDefault(s => s.Id == saved);
                    }
                    else
                    {
                        Log.Write("styles failed: " + r.Status + " " + Str(r.Body, "error"));
                        stylesFailed = true;
                    }
                    ShowStyles();
                    ShowSides();
                }));
            });
        }

        void Search()
        {
            // Uses the raw length, so a box holding only spaces hides the hint even though the
            // filter treats it as empty.
            searchHint.Visibility = search.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            // Setting Text to "" raises TextChanged again, so Search runs once more with an empty
            // box before this call continues; that inner run shows the hint and redraws the list.
            if (search.Text.Trim() == "admin")
            {
                admin = !admin;
                search.Text = "";
                status.Text = T(admin ? "admin.on" : "admin.off");
            }
            ShowStyles();
        }

        void ShowStyles()
        {
            styleList.Children.Clear();
            if (styles == null)
            {
                styleList.Children.Add(Text(T(stylesFailed ? "styles.error" : "styles.loading")));
                if (stylesFailed) styleList.Children.Add(Button(T("styles.retry"), LoadStyles));
                return;
            }
            var q = search.Text.Trim();
            // An empty query matches every style, because IndexOf("") is 0. Otherwise a style is
            // kept when the query appears, ignoring case, in any of its id, names or descriptions.
            var shown = styles.Where(s => (admin || !s.Admin)
                && new[] { s.Id, s.NameTh, s.NameEn, s.DescTh, s.DescEn }.Any(t => t.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            if (shown.Count == 0) styleList.Children.Add(Text(T("styles.empty")));
            foreach (var style in shown)
            {
                var info = new StackPanel { Margin = new Thickness(6, 0, 0, 0) };
                info.Children.Add(new TextBlock { Text = lang == "en" ? style.NameEn : style.NameTh, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
                info.Children.Add(Text(lang == "en" ? style.DescEn : style.DescTh, Brushes.DimGray));
                var row = new DockPanel();
                row.Children.Add(new Image { Source = style.Thumb, Width = 80, Height = 44, VerticalAlignment = VerticalAlignment.Top });
                row.Children.Add(info);
                var pick = new Button
                {
                    Content = row,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    Margin = new Thickness(0, 0, 0, 2),
                    Background = style == chosen ? Brushes.LightSkyBlue : Brushes.White,
                };
                // Saving the id lets LoadStyles pick the same style next time; ShowSides follows
                // because the new style may differ in BackArt.
                pick.Click += (s, e) =>
                {
                    chosen = style;
                    Settings.Set("style", style.Id);
                    ShowStyles();
                    ShowSides();
                };
                styleList.Children.Add(pick);
            }
        }

        /// <summary>
        /// The sides section appears only for a chosen style with BackArt; hiding it leaves front
        /// and back as they are.
        /// </summary>
        void ShowSides()
        {
            sides.Children.Clear();
            var shown = chosen != null && chosen.BackArt;
            sides.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
            if (!shown) return;
            sides.Children.Add(new TextBlock { Text = T("sides.title"), FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            sides.Children.Add(Text(T("sides.hint"), Brushes.DimGray));
            // The setter lambdas let SideRow assign the right field without knowing which side it
            // draws.
            SideRow("sides.front", front, "sides.frontLive", art => front = art);
            SideRow("sides.back", back, "sides.backSame", art => back = art);
        }

        /// <summary>
        /// "Use" captures through ForSend, so the same checks as sending apply. When that throws a
        /// PluginException the field keeps its old value and the status shows the error.
        /// </summary>
        void SideRow(string name, CapturedArt art, string unset, Action<CapturedArt> set)
        {
            var row = new DockPanel { Margin = new Thickness(0, 4, 0, 0) };
            var clear = Button(T("sides.clear"), () =>
            {
                set(null);
                ShowSides();
            });
            var use = Button(T("sides.use"), () =>
            {
                status.Text = T("status.capturing");
                try
                {
                    set(SvgExport.ForSend(app));
                    status.Text = "";
                }
                catch (PluginException ex)
                {
                    Fail(ex.Code);
                }
                ShowSides();
            });
            // Right-docked children stack from the right edge in the order they are added, so
            // "clear" sits outermost; the label added last fills what remains.
            DockPanel.SetDock(clear, Dock.Right);
            DockPanel.SetDock(use, Dock.Right);
            row.Children.Add(clear);
            row.Children.Add(use);
            row.Children.Add(Text(T(name) + ": " + (art == null ? T(unset) : T("sides.set", ("w", Mm(art.Rep.WidthMm)), ("h", Mm(art.Rep.HeightMm))))));
            sides.Children.Add(row);
        }

        /// <summary>
        /// Checks run in order: a chosen style, no required update, art that can be captured, and
        /// back art that the style allows. Each failure stops with a status message before anything
        /// is uploaded.
        /// </summary>
        void Send()
        {
            if (chosen == null)
            {
                status.Text = T("send.needStyle");
                return;
            }
            if (updateRequired)
            {
                Fail("plugin-outdated");
                return;
            }
            status.Text = T("status.exporting");
            CapturedArt art;
            try
            {
                // Fixed front art wins; otherwise the live selection is captured now with the size
                // and emptiness checks of ForSend.
                art = front ?? SvgExport.ForSend(app);
            }
            catch (PluginException ex)
            {
                Fail(ex.Code);
                return;
            }
            // Back art captured under a style with BackArt stays set after switching styles, so it
            // is refused here rather than sent with a style that cannot use it.
            if (back != null && !chosen.BackArt)
            {
                Fail("back-not-supported");
                return;
            }
            status.Text = T("status.uploading");
            // Disabled until the reply arrives, so a second click cannot post the same art twice.
            sendButton.IsEnabled = false;
            var body = new Dictionary<string, object> { ["style"] = chosen.Id, ["svg"] = art.Svg, ["back"] = back?.Svg, ["report"] = art.Rep, ["plugin"] = Api.Version };
            Task.Run(() =>
            {
                var r = Api.Post("/send", body);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    sendButton.IsEnabled = true;
                    var url = Str(r.Body, "url");
                    // A 200 reply without a url still counts as failure; the server's error code
                    // is preferred, otherwise the status forms the code, so a 503 gives
                    // "http-503".
                    if (r.Status != 200 || url.Length == 0)
                    {
                        Fail(r.Body.ContainsKey("error") ? Str(r.Body, "error") : "http-" + r.Status);
                        return;
                    }
                    Process.Start(url);
                    var rep = art.Rep;
                    // The skipped counts are added on a second line only when at least one of them
                    // is nonzero.
                    status.Text = T("status.opened") + (rep.SkippedRaster + rep.StrokeOnly + rep.SkippedHidden > 0
                        ? "\n" + T("status.skipped", ("r", rep.SkippedRaster), ("s", rep.StrokeOnly), ("h", rep.SkippedHidden)) : "");
                }));
            });
        }

        void Fail(string code)
        {
            Log.Write("failed: " + code);
            // For code "svg-too-large", a defined "err.svg-too-large" text is shown; otherwise the
            // generic message shows the raw code.
            status.Text = Strings.Has(lang, "err." + code) ? T("err." + code) : T("err.generic", ("code", code));
        }

        static TextBlock Text(string text, Brush color = null)
        {
            return new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Foreground = color ?? Brushes.Black };
        }

        static Button Button(string text, Action click)
        {
            var button = new Button { Content = text, Padding = new Thickness(6, 1, 6, 1), Margin = new Thickness(4, 0, 0, 0), HorizontalAlignment = HorizontalAlignment.Left };
            button.Click += (s, e) => click();
            return button;
        }

        /// <summary>
        /// A missing or null value gives "", and anything else is formatted with the invariant
        /// culture, so 1.5 becomes "1.5" and never "1,5".
        /// </summary>
        static string Str(Dictionary<string, object> body, string key)
        {
            return body.TryGetValue(key, out var v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : "";
        }

        /// <summary>
        /// One decimal with a dot: 80 gives "80.0", and 12.34 gives "12.3".
        /// </summary>
        static string Mm(double value)
        {
            return value.ToString("0.0", CultureInfo.InvariantCulture);
        }
    }
}
