// Stand-in for the Rg.Plugins.Popup package and its Android part: popup pages, their scale animation
// and the stack of shown popups that the device draws above the main page, with the back button
// handling of the activity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// Init ignores its context here, while the package uses it to set up its Android part.
        /// </summary>
        public static void Init(object context) { }

        /// <summary>
        /// Back goes to the top popup, which closes unless it handles the press itself; with no popup
        /// shown, the handler (the activity's own back) runs.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed())
                PopupNavigation.Instance.RemovePageAsync(top, true);
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation
    {
        Task Appearing(View content, PopupPage page);
        Task Disappearing(View content, PopupPage page);
    }

    public class ScaleAnimation : IPopupAnimation
    {
        /// <summary>
        /// PositionIn, PositionOut and HasBackgroundAnimation are stored but never read here, so
        /// popups only scale, unlike the package's scale animation, which also slides the content
        /// in and out from those sides and can fade the background.
        /// </summary>
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; }

        public async Task Appearing(View content, PopupPage page)
        {
            if (content == null)
                return;
            content.Scale = ScaleIn;
            await content.ScaleTo(1, DurationIn, EasingIn);
        }

        public async Task Disappearing(View content, PopupPage page)
        {
            if (content == null)
                return;
            await content.ScaleTo(ScaleOut, DurationOut, EasingOut);
            content.Scale = 1;
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get; set; } = new ScaleAnimation();

        protected virtual void OnAppearingAnimationBegin() { }
        protected virtual void OnAppearingAnimationEnd() { }
        protected virtual void OnDisappearingAnimationBegin() { }
        protected virtual void OnDisappearingAnimationEnd() { }

        /// <summary>By default a tap outside the content closes the popup.</summary>
        protected virtual bool OnBackgroundClicked() => true;

        /// <summary>By default the back button closes the popup.</summary>
        protected override bool OnBackButtonPressed() => false;

        /// <summary>A tap on the screen outside the popup's content.</summary>
        public void SendBackgroundClick()
        {
            if (OnBackgroundClicked())
                PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        internal async Task AppearingAnimation()
        {
            OnAppearingAnimationBegin();
            if (Animation != null)
                await Animation.Appearing(Content, this);
            OnAppearingAnimationEnd();
        }

        internal async Task DisappearingAnimation()
        {
            OnDisappearingAnimationBegin();
            if (Animation != null)
                await Animation.Disappearing(Content, this);
            OnDisappearingAnimationEnd();
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => _stack.ToList();

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (_stack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
            _stack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            if (animate)
                await page.AppearingAnimation();
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (!_stack.Contains(page))
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            if (animate)
                await page.DisappearingAnimation();
            if (_stack.Remove(page))
            {
                page.SendDisappearing();
                page.Parent = null;
            }
        }

        public Task PopAllAsync(bool animate = true) =>
            Task.WhenAll(_stack.ToList().Select(page => RemovePageAsync(page, animate)));
    }
}
