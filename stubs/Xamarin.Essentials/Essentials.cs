// Stand-in for Xamarin.Essentials (the phone's display, vibrator, mail, browser and share sheet): the
// display is the device's 1080 x 1920 screen at density 1; each request is reported on the device's
// output.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Never changes, unlike Xamarin.Essentials, which reads the current display and its
        /// orientation and rotation each time it is asked.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920);
    }

    public static class Vibration
    {
        public static void Vibrate(double duration) => Console.WriteLine($"[vibrate] {duration} ms");
    }

    public enum EmailBodyFormat
    {
        PlainText,
        Html
    }

    public class EmailMessage
    {
        public List<string> To { get; set; } = new List<string>();
        public string Subject { get; set; }
        public EmailBodyFormat BodyFormat { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"[mail] to {string.Join(", ", message.To)}: {message.Subject}");
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task<bool> OpenAsync(string uri)
        {
            Console.WriteLine($"[browser] {uri}");
            return Task.FromResult(true);
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Title { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"[share] {request.Title}: {request.Text}");
            return Task.CompletedTask;
        }
    }
}
