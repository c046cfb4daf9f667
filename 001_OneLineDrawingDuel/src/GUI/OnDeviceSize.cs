using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace OneLineDrawingDuel.GUI
{
    /// <summary>
    /// XAML value chosen by the device idiom: Phone on phones, Tablet on tablets, converted to the
    /// target property's type the way OnIdiom converts it.
    /// </summary>
    public class OnDeviceSizeExtension : IMarkupExtension
    {
        public object Phone { get; set; }
        public object Tablet { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return new OnIdiomExtension { Phone = Phone, Tablet = Tablet }.ProvideValue(serviceProvider);
        }
    }
}
