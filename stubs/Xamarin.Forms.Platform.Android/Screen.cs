// Stand-in for the renderers of Xamarin.Forms' Android platform: the main page and the popups are laid
// out on the device's screen every frame, leaf views are measured natively with SkiaSharp, and lists
// (CollectionView) are realised from their item templates, one view per visible item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.OS;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        static readonly Handler Main = new Handler(Looper.MainLooper);
        static Application _application;

        public static Rectangle Bounds =>
            new Rectangle(0, 0, DeviceDisplay.MainDisplayInfo.Width, DeviceDisplay.MainDisplayInfo.Height);

        /// <summary>The pages on the screen, from the main page at the bottom to the top popup.</summary>
        public static IReadOnlyList<Page> Pages =>
            new Page[] { _application?.MainPage }.Where(page => page != null).Concat(PopupNavigation.Instance.PopupStack).ToList();

        internal static void Show(Application application)
        {
            if (_application == null)
                Main.Post(Frame);
            _application = application;
            Layout();
        }

        static void Frame()
        {
            // Lays the pages out every 50 ms whether or not anything changed, where the Android
            // renderers lay out when a layout is requested.
            Main.PostDelayed(Frame, 50);
            Layout();
        }

        /// <summary>Lays the pages out on the screen and realises the visible list items; main thread only.</summary>
        public static void Layout()
        {
            foreach (var page in Pages)
            {
                EnablePlatform(page);
                if (page.Bounds != Bounds)
                    page.Layout(Bounds);
                foreach (var itemsView in Descendants(page).OfType<ItemsView>())
                    ItemsViewRenderer.For(itemsView).Update();
            }
        }

        /// <summary>The visible elements under an element, depth first, parents before children.</summary>
        public static IEnumerable<VisualElement> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>())
            {
                if (!child.IsVisible)
                    continue;
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }

        internal static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren)
                EnablePlatform(child);
        }
    }

    /// <summary>Native sizes of the leaf views, as Android would measure them at density 1.</summary>
    public static class NativeSize
    {
        internal static SizeRequest Measure(VisualElement view, double widthConstraint, double heightConstraint)
        {
            switch (view)
            {
                case Label label:
                    var text = WrapText(label.FormattedText?.ToString() ?? label.Text, label.FontSize,
                        widthConstraint - label.Padding.HorizontalThickness, label.LineBreakMode);
                    return new SizeRequest(new Size(text.Width + label.Padding.HorizontalThickness,
                        text.Height + label.Padding.VerticalThickness));
                case Entry entry:
                    var entryText = WrapText(string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text,
                        entry.FontSize, double.PositiveInfinity, LineBreakMode.NoWrap);
                    return new SizeRequest(new Size(Math.Min(entryText.Width + 20, widthConstraint), entryText.Height + 20));
                case Switch _:
                    return new SizeRequest(new Size(60, 40));
                case ActivityIndicator _:
                    return new SizeRequest(new Size(48, 48));
                // A fixed 24 x 24 whatever the source, where Android measures the loaded image.
                case Image _:
                    return new SizeRequest(new Size(24, 24));
                default:
                    // Any other view takes the whole constraint, or 0 where it is infinite, and
                    // its content is not measured natively.
                    return new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 0 : widthConstraint,
                        double.IsInfinity(heightConstraint) ? 0 : heightConstraint));
            }
        }

        public static SKPaint TextPaint(double fontSize) =>
            new SKPaint { TextSize = (float)fontSize, Typeface = SKTypeface.Default, IsAntialias = true };

        /// <summary>The lines the text is drawn in at this font size and width, and their size.</summary>
        public static (List<string> Lines, double Width, double Height) WrapText(string text, double fontSize, double maxWidth, LineBreakMode mode)
        {
            var lines = new List<string>();
            using (var paint = TextPaint(fontSize))
            {
                foreach (var paragraph in (text ?? "").Split('\n'))
                {
                    // Character wrap breaks between words here, like word wrap, not between
                    // characters as Android does; the other modes keep each paragraph on one line
                    // with no ellipsis.
                    var wrap = mode == LineBreakMode.WordWrap || mode == LineBreakMode.CharacterWrap;
                    if (!wrap || paint.MeasureText(paragraph) <= maxWidth)
                    {
                        lines.Add(paragraph);
                        continue;
                    }
                    var line = "";
                    foreach (var word in paragraph.Split(' '))
                    {
                        var candidate = line.Length == 0 ? word : line + " " + word;
                        if (line.Length > 0 && paint.MeasureText(candidate) > maxWidth)
                        {
                            lines.Add(line);
                            line = word;
                        }
                        else
                            line = candidate;
                    }
                    lines.Add(line);
                }
                var width = lines.Count == 0 ? 0 : lines.Max(line => (double)paint.MeasureText(line));
                return (lines, Math.Min(width, maxWidth), text == null ? 0 : lines.Count * paint.FontSpacing);
            }
        }
    }

    /// <summary>
    /// A list's renderer: one view per visible item, made from the item template and stacked at the
    /// height of the first item, scrolled by the list's offset.
    /// </summary>
    public class ItemsViewRenderer
    {
        static readonly ConditionalWeakTable<ItemsView, ItemsViewRenderer> Renderers = new ConditionalWeakTable<ItemsView, ItemsViewRenderer>();

        readonly ItemsView _view;
        readonly Dictionary<int, View> _realized = new Dictionary<int, View>();
        INotifyCollectionChanged _observed;
        double _itemHeight = -1;
        double _itemWidth = -1;
        ScrollToRequestEventArgs _pendingScroll;

        ItemsViewRenderer(ItemsView view)
        {
            _view = view;
            view.ScrollToRequested += (sender, e) => _pendingScroll = e;
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == ItemsView.ItemsSourceProperty.PropertyName || e.PropertyName == ItemsView.ItemTemplateProperty.PropertyName)
                    Reset();
            };
            Reset();
        }

        public static ItemsViewRenderer For(ItemsView view) => Renderers.GetValue(view, v => new ItemsViewRenderer(v));

        public double ScrollY { get; private set; }

        IList Items => _view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        void Reset()
        {
            if (_observed != null)
                _observed.CollectionChanged -= OnCollectionChanged;
            _observed = _view.ItemsSource as INotifyCollectionChanged;
            if (_observed != null)
                _observed.CollectionChanged += OnCollectionChanged;
            OnCollectionChanged(null, null);
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var view in _realized.Values)
                _view.RemoveLogicalChild(view);
            _realized.Clear();
            _itemHeight = -1;
            _view.InvalidateMeasureNonVirtual(InvalidationTrigger.MeasureChanged);
        }

        View Create(object item)
        {
            var template = _view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, _view) : _view.ItemTemplate;
            var view = (View)template.CreateContent();
            view.BindingContext = item;
            Screen.EnablePlatform(view);
            return view;
        }

        double ItemHeight(IList items, double width)
        {
            if (_itemHeight < 0 || _itemWidth != width)
            {
                _itemWidth = width;
                // Every item gets the height of the first item's view, where Android's list
                // measures each item.
                _itemHeight = items.Count == 0 ? 0 : Create(items[0]).Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
            }
            return _itemHeight;
        }

        public void ScrollBy(double dy)
        {
            ScrollY += dy;
            Update();
        }

        /// <summary>Realises and lays out the items in view, dropping the others.</summary>
        internal void Update()
        {
            var items = Items;
            var width = _view.Width;
            var viewport = _view.Height;
            if (width <= 0 || viewport <= 0)
                return;
            var height = ItemHeight(items, width);
            if (height <= 0)
                return;
            if (_pendingScroll != null)
            {
                var index = _pendingScroll.Mode == ScrollToMode.Position ? _pendingScroll.Index : items.IndexOf(_pendingScroll.Item);
                // MakeVisible is handled like Start and the Animate flag is ignored, whereas
                // Xamarin.Forms scrolls only as far as needed for MakeVisible.
                if (index >= 0)
                    ScrollY = _pendingScroll.ScrollToPosition == ScrollToPosition.Center ? index * height + (height - viewport) / 2
                        : _pendingScroll.ScrollToPosition == ScrollToPosition.End ? (index + 1) * height - viewport
                        : index * height;
                _pendingScroll = null;
            }
            ScrollY = Math.Max(0, Math.Min(ScrollY, items.Count * height - viewport));
            var first = (int)(ScrollY / height);
            var last = Math.Min(items.Count - 1, (int)((ScrollY + viewport) / height));
            foreach (var index in _realized.Keys.ToList())
            {
                if (index < first || index > last || index >= items.Count || !Equals(_realized[index].BindingContext, items[index]))
                {
                    _view.RemoveLogicalChild(_realized[index]);
                    _realized.Remove(index);
                }
            }
            for (var index = first; index <= last; index++)
            {
                if (!_realized.TryGetValue(index, out var view))
                {
                    view = _realized[index] = Create(items[index]);
                    _view.AddLogicalChild(view);
                }
                var margin = view.Margin;
                // Items are always stacked in one column whatever the list's ItemsLayout, and no
                // header, footer or empty view is shown.
                view.Layout(new Rectangle(margin.Left, index * height - ScrollY + margin.Top,
                    width - margin.HorizontalThickness, height - margin.VerticalThickness));
            }
        }
    }
}
