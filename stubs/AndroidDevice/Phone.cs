// Stand-in for the phone: it starts the app's launcher activity on the Android stand-in, and gives the
// screen, the finger, the keyboard, the back button and the app switcher to the user (Program) and to
// the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.OS;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidDevice
{
    public class Phone
    {
        static readonly Handler Main = new Handler(Looper.MainLooper);
        Entry _focused;

        Phone(Activity activity)
        {
            Activity = activity;
        }

        public Activity Activity { get; }

        /// <summary>Starts the app with its saved data in the folder.</summary>
        public static Phone Start(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            var phone = new Phone(Activity.Launch(Assembly.Load("OneLineDrawingDuelDroid"), dataFolder));
            phone.Wait(300);
            return phone;
        }

        /// <summary>Runs the function on the main thread and returns its result.</summary>
        public static T OnMain<T>(Func<T> function)
        {
            T result = default;
            Main.Invoke(() => result = function());
            return result;
        }

        public static void OnMain(Action action) => Main.Invoke(action);

        public void Wait(int millis) => Thread.Sleep(millis);

        /// <summary>The screen's position and size of an element.</summary>
        public static Rectangle AbsoluteBounds(VisualElement element)
        {
            var bounds = element.Bounds;
            // Only X, Y and scroll offsets are added up, and TranslationX/Y, Scale and Rotation
            // are ignored. A device shows and hit-tests a moved or scaled element where it is
            // drawn, but here taps and shots use its untransformed place.
            for (var parent = element.Parent as VisualElement; parent != null && !(parent is Page && parent.Parent is Xamarin.Forms.Application); parent = parent.Parent as VisualElement)
            {
                bounds.X += parent.X - (parent is ScrollView scroll ? scroll.ScrollX : 0);
                bounds.Y += parent.Y - (parent is ScrollView scrolled ? scrolled.ScrollY : 0);
            }
            return bounds;
        }

        /// <summary>The topmost visible element at the point, in the page.</summary>
        static VisualElement HitTest(Element element, Point point)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>().Reverse())
            {
                if (!child.IsVisible || child.InputTransparent || !AbsoluteBounds(child).Contains(point))
                    continue;
                return HitTest(child, point) ?? child;
            }
            return null;
        }

        static Page TopPage => Screen.Pages.Last();

        public void Tap(double x, double y)
        {
            var point = new Point(x, y);
            var target = OnMain(() =>
            {
                Screen.Layout();
                var page = TopPage;
                if (page is PopupPage popup && (popup.Content == null || !AbsoluteBounds(popup.Content).Contains(point)))
                {
                    popup.SendBackgroundClick();
                    return null;
                }
                return HitTest(page, point);
            });
            if (target is SKCanvasView canvas && canvas.EnableTouchEvents)
            {
                Touch(canvas, point, point);
                return;
            }
            OnMain(() => Activate(target));
            Wait(100);
        }

        /// <summary>What a tap does to the element or the first of its parents that takes taps.</summary>
        void Activate(VisualElement element)
        {
            for (; element != null; element = element.Parent as VisualElement)
            {
                if (!element.IsEnabled)
                    return;
                switch (element)
                {
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return;
                    case Entry entry:
                        // A tap on an entry only records it for Type. Focus is not called, so no
                        // Focused event fires and no keyboard appears, unlike a device, where the
                        // tap focuses the entry.
                        _focused = entry;
                        return;
                    case Button button:
                        ((IButtonController)button).SendClicked();
                        return;
                }
                var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new List<TapGestureRecognizer>();
                if (taps.Count > 0)
                {
                    // Every tap recognizer fires on a single tap, whatever its
                    // NumberOfTapsRequired, so in this stub a double-tap recognizer acts on one
                    // tap, which it does not do in Xamarin.Forms on a device.
                    foreach (var tap in taps)
                        tap.SendTapped((View)element);
                    return;
                }
                if (element.Parent is SelectableItemsView list && list.SelectionMode != SelectionMode.None)
                {
                    list.SelectedItem = element.BindingContext;
                    return;
                }
            }
        }

        /// <summary>A finger pressed at the first point, moved through the others, released at the last.</summary>
        public void Drag(params Point[] points)
        {
            var canvas = OnMain(() =>
            {
                Screen.Layout();
                return HitTest(TopPage, points[0]) as SKCanvasView;
            });
            if (canvas != null && canvas.EnableTouchEvents)
                Touch(canvas, points);
        }

        /// <summary>The finger's press, moves and release on the canvas, at its own coordinates.</summary>
        void Touch(SKCanvasView canvas, params Point[] points)
        {
            var origin = OnMain(() => AbsoluteBounds(canvas).Location);
            void Send(SKTouchAction action, Point point)
            {
                OnMain(() => canvas.SendTouch(new SKTouchEventArgs(1, action, new SKPoint((float)(point.X - origin.X), (float)(point.Y - origin.Y)))));
                Wait(5);
            }
            Send(SKTouchAction.Pressed, points[0]);
            for (var i = 1; i < points.Length; i++)
            {
                var from = points[i - 1];
                var to = points[i];
                // Moves are cut into steps of about 20 units, 5 ms apart, whatever the speed. For
                // example, a 100-unit stroke gives 5 Moved events, where a device reports touches
                // by time.
                var steps = Math.Max(1, (int)(Math.Sqrt(Math.Pow(to.X - from.X, 2) + Math.Pow(to.Y - from.Y, 2)) / 20));
                for (var step = 1; step <= steps; step++)
                    Send(SKTouchAction.Moved, new Point(from.X + (to.X - from.X) * step / steps, from.Y + (to.Y - from.Y) * step / steps));
            }
            Wait(45);
            Send(SKTouchAction.Released, points[points.Length - 1]);
            Wait(100);
        }

        /// <summary>Types into the entry that has the focus, replacing its text.</summary>
        public void Type(string text)
        {
            OnMain(() =>
            {
                // The text is set in one assignment, so TextChanged is raised once for the whole
                // string, while a keyboard on a device changes it one character at a time.
                if (_focused != null && _focused.IsEnabled)
                    _focused.Text = text;
            });
            Wait(100);
        }

        public void Scroll(double x, double y, double dy)
        {
            OnMain(() =>
            {
                Screen.Layout();
                for (var element = HitTest(TopPage, new Point(x, y)); element != null; element = element.Parent as VisualElement)
                {
                    if (element is ItemsView list)
                    {
                        ItemsViewRenderer.For(list).ScrollBy(dy);
                        return;
                    }
                    if (element is ScrollView scroll)
                    {
                        var max = Math.Max(0, scroll.ContentSize.Height - scroll.Height);
                        ((IScrollViewController)scroll).SetScrolledPosition(scroll.ScrollX, Math.Max(0, Math.Min(max, scroll.ScrollY + dy)));
                        return;
                    }
                }
            });
            Wait(100);
        }

        public void Back()
        {
            Activity.PressBack();
            Wait(100);
        }

        public void Sleep() => Activity.SendToBackground();

        public void Resume() => Activity.BringToForeground();

        /// <summary>The activity is destroyed; the popups go with the app's process.</summary>
        public void Quit()
        {
            Activity.Destroy();
            OnMain(() => PopupNavigation.Instance.PopAllAsync(false));
        }

        /// <summary>What is on the screen: each page and popup, with its visible elements.</summary>
        public string Show() => OnMain(() =>
        {
            Screen.Layout();
            var text = new StringBuilder();
            foreach (var page in Screen.Pages)
            {
                text.AppendLine($"== {(page is PopupPage ? "popup " : "")}{page.GetType().Name}");
                var names = page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                    .Where(field => typeof(Element).IsAssignableFrom(field.FieldType))
                    .Select(field => (Field: field.Name, Element: field.GetValue(page)))
                    .Where(pair => pair.Element != null)
                    .GroupBy(pair => pair.Element).ToDictionary(group => group.Key, group => group.First().Field);
                foreach (var element in Screen.Descendants(page))
                {
                    var description = Describe(element);
                    if (description == null)
                        continue;
                    var depth = 0;
                    for (var parent = element.Parent; parent != null && parent != page; parent = parent.Parent)
                        depth++;
                    var b = AbsoluteBounds(element);
                    names.TryGetValue(element, out var name);
                    text.AppendLine($"{new string(' ', depth)}{element.GetType().Name}{(name == null ? "" : " " + name)} [{b.X:0},{b.Y:0} {b.Width:0}x{b.Height:0}]{description}");
                }
            }
            return text.ToString();
        });

        static string Describe(VisualElement element)
        {
            switch (element)
            {
                case Label label: return $" \"{label.FormattedText?.ToString() ?? label.Text}\"";
                case Entry entry: return string.IsNullOrEmpty(entry.Text) ? $" placeholder \"{entry.Placeholder}\"" : $" \"{entry.Text}\"";
                case Switch toggle: return toggle.IsToggled ? " on" : " off";
                case ActivityIndicator indicator: return indicator.IsRunning ? " running" : "";
                case SKCanvasView canvas: return canvas.EnableTouchEvents ? " touch" : "";
                case ItemsView list: return $" {list.ItemsSource?.Cast<object>().Count() ?? 0} items, scrolled {ItemsViewRenderer.For(list).ScrollY:0}";
                case Image _: return "";
                case BoxView _: return "";
                default: return (element as View)?.GestureRecognizers.Count > 0 ? " tap" : null;
            }
        }

        /// <summary>Saves the screen as a PNG picture.</summary>
        public void Shot(string file) => OnMain(() =>
        {
            Screen.Layout();
            var size = Screen.Bounds.Size;
            using (var surface = SKSurface.Create(new SKImageInfo((int)size.Width, (int)size.Height)))
            {
                var canvas = surface.Canvas;
                canvas.Clear(SKColors.White);
                foreach (var page in Screen.Pages)
                {
                    if (page is PopupPage)
                        canvas.DrawColor(new SKColor(0, 0, 0, 96), SKBlendMode.SrcOver);
                    else
                        Fill(canvas, Screen.Bounds, page.BackgroundColor);
                    Draw(canvas, page);
                }
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                using (var stream = File.Create(file))
                    data.SaveTo(stream);
            }
        });

        static void Fill(SKCanvas canvas, Rectangle bounds, Color color)
        {
            if (color == Color.Default)
                return;
            using (var paint = new SKPaint { Color = color.ToSKColor() })
                canvas.DrawRect(Rect(bounds), paint);
        }

        static SKRect Rect(Rectangle r) => new SKRect((float)r.Left, (float)r.Top, (float)r.Right, (float)r.Bottom);

        static void Draw(SKCanvas canvas, Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>())
            {
                if (!child.IsVisible)
                    continue;
                var bounds = AbsoluteBounds(child);
                Fill(canvas, bounds, child is Frame && child.BackgroundColor == Color.Default ? Color.White : child.BackgroundColor);
                // Only these kinds get more than a background. An Image, for one, shows as its
                // background color alone, and frames are drawn with square corners and no shadow,
                // so a shot only approximates the device's screen.
                switch (child)
                {
                    case Frame frame when frame.BorderColor != Color.Default:
                        using (var paint = new SKPaint { Color = frame.BorderColor.ToSKColor(), IsStroke = true, StrokeWidth = 2 })
                            canvas.DrawRect(Rect(bounds), paint);
                        break;
                    case BoxView box:
                        Fill(canvas, bounds, box.Color);
                        break;
                    case Label label:
                        var inner = new Rectangle(bounds.X + label.Padding.Left, bounds.Y + label.Padding.Top,
                            bounds.Width - label.Padding.HorizontalThickness, bounds.Height - label.Padding.VerticalThickness);
                        var text = label.FormattedText?.ToString() ?? label.Text;
                        if (label.VerticalTextAlignment != TextAlignment.Start)
                        {
                            var free = inner.Height - NativeSize.WrapText(text, label.FontSize, inner.Width, label.LineBreakMode).Height;
                            inner.Y += label.VerticalTextAlignment == TextAlignment.Center ? free / 2 : free;
                        }
                        DrawText(canvas, inner, text, label.FontSize, label.TextColor, label.HorizontalTextAlignment, label.LineBreakMode);
                        break;
                    case Entry entry:
                        var empty = string.IsNullOrEmpty(entry.Text);
                        DrawText(canvas, bounds.Inflate(-10, -10), empty ? entry.Placeholder : entry.Text, entry.FontSize,
                            empty ? Color.Gray : entry.TextColor, entry.HorizontalTextAlignment, LineBreakMode.NoWrap);
                        Fill(canvas, new Rectangle(bounds.X, bounds.Bottom - 2, bounds.Width, 2), Color.Gray);
                        break;
                    case Switch toggle:
                        Fill(canvas, bounds.Inflate(-5, -10), toggle.IsToggled ? Color.SeaGreen : Color.LightGray);
                        Fill(canvas, new Rectangle(toggle.IsToggled ? bounds.Right - 25 : bounds.X + 5, bounds.Y + 10, 20, 20), Color.White);
                        break;
                    case ActivityIndicator indicator when indicator.IsRunning:
                        using (var paint = new SKPaint { Color = indicator.Color.ToSKColor(), IsStroke = true, StrokeWidth = 4, IsAntialias = true })
                            canvas.DrawCircle((float)bounds.Center.X, (float)bounds.Center.Y, (float)Math.Min(bounds.Width, bounds.Height) / 3, paint);
                        break;
                    case SKCanvasView view when view.Snapshot != null:
                        canvas.DrawImage(view.Snapshot, (float)bounds.X, (float)bounds.Y);
                        break;
                }
                canvas.Save();
                if (child is ScrollView || child is ItemsView)
                    canvas.ClipRect(Rect(bounds));
                Draw(canvas, child);
                canvas.Restore();
            }
        }

        static void DrawText(SKCanvas canvas, Rectangle bounds, string text, double fontSize, Color color, TextAlignment alignment, LineBreakMode mode)
        {
            var wrapped = NativeSize.WrapText(text, fontSize, bounds.Width, mode);
            using (var paint = NativeSize.TextPaint(fontSize))
            {
                paint.Color = (color == Color.Default ? Color.Black : color).ToSKColor();
                var y = bounds.Y - paint.FontMetrics.Ascent;
                foreach (var line in wrapped.Lines)
                {
                    var width = paint.MeasureText(line);
                    var x = alignment == TextAlignment.Center ? bounds.Center.X - width / 2 : alignment == TextAlignment.End ? bounds.Right - width : bounds.X;
                    canvas.DrawText(line, (float)x, (float)y, paint);
                    y += paint.FontSpacing;
                }
            }
        }
    }
}
