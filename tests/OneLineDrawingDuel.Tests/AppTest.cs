using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AndroidDevice;
using OneLineDrawingDuel.GUI;
using OneLineDrawingDuel.Model;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace OneLineDrawingDuel.Tests
{
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }

    /// <summary>
    /// Starts the app the way the phone does, with a data folder of its own, and quits it after the
    /// test. The app is one per process, so these tests run one after the other. What the phone
    /// reports (sounds, ads, mail, ...) is kept in Output.
    /// </summary>
    [Collection("App")]
    public abstract class AppTest : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "onelineduel-test-" + Guid.NewGuid().ToString("N"));
        readonly StringWriter _output = new StringWriter();
        readonly TextWriter _console = Console.Out;

        protected AppTest(string server = null)
        {
            Console.SetOut(TextWriter.Synchronized(_output));
            Environment.SetEnvironmentVariable("ONELINEDUEL_SERVER", server ?? $"http://127.0.0.1:{FreePort()}");
            Phone = Phone.Start(DataFolder);
        }

        protected Phone Phone { get; private set; }

        protected string Output => _output.ToString();

        protected PageMain Page => OnMain(() => (PageMain)Application.Current.MainPage);

        protected PageMainViewModel ViewModel => OnMain(() => (PageMainViewModel)Page.BindingContext);

        protected GAMESTATE State => ViewModel.GameState;

        protected static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        protected static T OnMain<T>(Func<T> function) => Phone.OnMain(function);

        protected static void OnMain(Action action) => Phone.OnMain(action);

        protected void Restart()
        {
            Quit();
            Phone = Phone.Start(DataFolder);
        }

        /// <summary>
        /// Quits the app and waits until its connection is closed and its disconnect handled, so that
        /// nothing of it reaches the next app that the process starts.
        /// </summary>
        void Quit()
        {
            var bag = OnMain(() => DataBag.Instance);
            Phone.Quit();
            WaitFor(() => bag.Online.WebSocket == null && !bag.User.LoggedIn);
        }

        protected static void WaitFor(Func<bool> condition, int timeoutMillis = 8000)
        {
            var clock = Stopwatch.StartNew();
            while (!OnMain(condition))
            {
                if (clock.ElapsedMilliseconds > timeoutMillis)
                    throw new TimeoutException("The app did not get there in time.");
                System.Threading.Thread.Sleep(50);
            }
        }

        /// <summary>The popup on top, once it is shown and laid out.</summary>
        protected static T Popup<T>() where T : Page
        {
            T popup = null;
            WaitFor(() => (popup = PopupNavigation.Instance.PopupStack.LastOrDefault() as T) != null && popup.Width > 0);
            return popup;
        }

        protected static bool Shown<T>() where T : Page => OnMain(() => PopupNavigation.Instance.PopupStack.OfType<T>().Any());

        /// <summary>The element of the page the test looks for, once it is on the screen.</summary>
        protected static T Find<T>(Page page, Func<T, bool> match = null) where T : VisualElement
        {
            T found = null;
            WaitFor(() => (found = Screen.Descendants(page).OfType<T>().FirstOrDefault(e => e.Width > 0 && (match == null || match(e)))) != null);
            return found;
        }

        protected static Label Text(Page page, string text) => Find<Label>(page, label => label.Text == text);

        /// <summary>A tap at a point of the element, given as fractions of its size.</summary>
        protected void Tap(VisualElement element, double x = 0.5, double y = 0.5)
        {
            WaitFor(() => element.Width > 0 && element.Height > 0);
            var bounds = OnMain(() =>
            {
                Screen.Layout();
                return Phone.AbsoluteBounds(element);
            });
            Phone.Tap(bounds.X + bounds.Width * x, bounds.Y + bounds.Height * y);
        }

        protected void TapMenu(double x, double y)
        {
            WaitFor(() => State == GAMESTATE.MAIN_MENU && PopupNavigation.Instance.PopupStack.Count == 0);
            Tap(Page.FindByName<VisualElement>("_SKCanvasViewMenu"), x, y);
        }

        internal GUI.Game.ICanvasGameCallback Game => Page;

        /// <summary>Practice: the pack from the level packs, then the level, through the countdown.</summary>
        protected void OpenLevel(int pack, int level)
        {
            if (!Shown<GUI.Dialog.DialogLevelPacks>())
                TapMenu(0.5, 0.6);
            var packs = Popup<GUI.Dialog.DialogLevelPacks>();
            Tap(Find<Grid>(packs, grid => grid.BindingContext is GUI.Dialog.DialogLevelPacksListItem item && item.Pack.Index == pack));
            StartLevel(level);
        }

        protected void StartLevel(int level)
        {
            Tap(Find<Grid>(Popup<GUI.Dialog.DialogLevels>(), grid => grid.BindingContext is GUI.Dialog.DialogLevelsListItem item && item.Index == level));
            WaitFor(() => State == GAMESTATE.GAME_PRACTICE && Game.IsPlaying);
        }

        /// <summary>Draws through the drawing's points, given by their index.</summary>
        protected void Draw(params int[] points)
        {
            var canvas = Page.FindByName<VisualElement>("_SKCanvasViewDrawing");
            var origin = OnMain(() => Phone.AbsoluteBounds(canvas).Location);
            Phone.Drag(OnMain(() => points.Select(i => ViewModel.Drawing.Points[i])
                .Select(p => new Xamarin.Forms.Point(origin.X + p.X, origin.Y + p.Y)).ToArray()));
        }

        /// <summary>The points of a path that traces every edge of the drawing once.</summary>
        protected int[] Solution() => OnMain(() =>
        {
            var drawing = ViewModel.Drawing;
            var edges = drawing.Edges.List.Select(e => (A: drawing.Points.List.IndexOf(e.A), B: drawing.Points.List.IndexOf(e.B))).ToList();
            var degree = new int[drawing.Points.List.Count];
            foreach (var (a, b) in edges) { degree[a]++; degree[b]++; }
            var start = Array.FindIndex(degree, d => d % 2 == 1);
            var stack = new Stack<int>(new[] { Math.Max(start, 0) });
            var path = new List<int>();
            while (stack.Count > 0)
            {
                var edge = edges.FindIndex(e => e.A == stack.Peek() || e.B == stack.Peek());
                if (edge < 0)
                    path.Add(stack.Pop());
                else
                {
                    stack.Push(edges[edge].A == stack.Peek() ? edges[edge].B : edges[edge].A);
                    edges.RemoveAt(edge);
                }
            }
            return path.ToArray();
        });

        public virtual void Dispose()
        {
            Quit();
            Console.SetOut(_console);
            Directory.Delete(DataFolder, true);
        }
    }
}
