// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android): Forms.Init,
// the exported renderers, and the activity that loads the Forms application and shows its pages
// and dialogs without drawing them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<Xamarin.Forms.Internals.ISystemResourcesProvider, AndroidSystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    /// <summary>The native control of an Entry: an EditText made when the first element is set.</summary>
    public class EntryRenderer : IVisualElementRenderer
    {
        private readonly Context _context;

        public EntryRenderer(Context context) { _context = context; }

        public EditText Control { get; private set; }
        public Entry Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (Entry)element;
            if (Control == null)
                Control = new EditText(_context);
            OnElementChanged(new ElementChangedEventArgs<Entry>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Entry> e) { }
    }

    /// <summary>A dialog that the app shows (an alert or an action sheet), answered with one of its buttons.</summary>
    public class Dialog
    {
        private readonly Action<string> _answer;

        internal Dialog(string title, string message, IEnumerable<string> buttons, Action<string> answer)
        {
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            _answer = answer;
        }

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        internal void Answer(string button) => _answer(button);

        public override string ToString() => $"{Title}: {Message} [{string.Join(" | ", Buttons)}]";
    }

    public class FormsAppCompatActivity : Activity
    {
        private static readonly System.Reflection.PropertyInfo _isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        private readonly Dictionary<Element, IVisualElementRenderer> _renderers = new Dictionary<Element, IVisualElementRenderer>();

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        public Application Application { get; private set; }

        /// <summary>The page on top: the last modal page, else the top of the main page's navigation stack.</summary>
        public Page CurrentPage { get; private set; }

        /// <summary>Raised each time the main page or a navigation stack changes, with the page now shown.</summary>
        public event Action<Page> PageShown;

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        /// <summary>The activity comes to the front again: the Forms application resumes.</summary>
        protected override void OnResume() => Application?.SendResume();

        /// <summary>The activity leaves the front: the Forms application sleeps.</summary>
        protected override void OnPause() => Application?.SendSleep();

        public void LoadApplication(Application application)
        {
            Application = application;
            Application.Current = application;
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) ShowCurrentPage(); };
            application.ModalPushed += (s, e) => ShowCurrentPage();
            application.ModalPopped += (s, e) => ShowCurrentPage();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                ShowDialog(new Dialog(args.Title, args.Message, new[] { args.Accept, args.Cancel }, b => args.SetResult(b != null && b == args.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
                ShowDialog(new Dialog(args.Title, null, args.Buttons.Concat(new[] { args.Destruction, args.Cancel }), args.SetResult)));
            ShowCurrentPage();
        }

        /// <summary>The dialog shown and not yet answered, if any.</summary>
        public Dialog CurrentDialog { get; private set; }

        /// <summary>Raised when the app shows a dialog.</summary>
        public event Action<Dialog> DialogShown;

        /// <summary>Answers the shown dialog with one of its buttons, as a tap on it does.</summary>
        public void AnswerDialog(string button)
        {
            var dialog = CurrentDialog ?? throw new InvalidOperationException("No dialog is shown");
            var chosen = dialog.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"The dialog has no button {button}");
            CurrentDialog = null;
            dialog.Answer(chosen);
        }

        public IVisualElementRenderer GetRenderer(Element element) => _renderers.TryGetValue(element, out var renderer) ? renderer : null;

        /// <summary>Gives the back button to the Forms page first, as the platform does; when no page takes it, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (!(Application?.MainPage?.SendBackButtonPressed() ?? false))
                base.OnBackPressed();
        }

        private void ShowCurrentPage()
        {
            var main = Application.MainPage;
            if (main is NavigationPage navigation && !_renderers.ContainsKey(navigation))
            {
                _renderers[navigation] = null;
                navigation.Pushed += (s, e) => ShowCurrentPage();
                navigation.Popped += (s, e) => ShowCurrentPage();
                navigation.PoppedToRoot += (s, e) => ShowCurrentPage();
            }
            var page = main?.Navigation.ModalStack.LastOrDefault() ?? main?.Navigation.NavigationStack.LastOrDefault() ?? main;
            if (page is NavigationPage modalNavigation)
                page = modalNavigation.CurrentPage;
            if (page == null || page == CurrentPage)
                return;
            // The platform is attached to the main page and the shown page: their dialogs go out now.
            foreach (var shown in new[] { main, page })
                _isPlatformEnabled.SetValue(shown, true);
            // The platform tells the page it leaves and the page it shows, as Android's renderers do.
            CurrentPage?.SendDisappearing();
            CurrentPage = page;
            AttachRenderers(page);
            page.SendAppearing();
            page.DescendantAdded -= Page_DescendantAdded;
            page.DescendantAdded += Page_DescendantAdded;
            PageShown?.Invoke(page);
        }

        private void ShowDialog(Dialog dialog)
        {
            CurrentDialog = dialog;
            DialogShown?.Invoke(dialog);
        }

        private void Page_DescendantAdded(object sender, ElementEventArgs e) => AttachRenderers(e.Element);

        /// <summary>Sets up the exported renderer of each element of the page once, as the platform does when it is shown or an element is added to it.</summary>
        private void AttachRenderers(Element element)
        {
            if (element is VisualElement visual && !_renderers.ContainsKey(element))
            {
                var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, this);
                if (renderer != null)
                {
                    _renderers[element] = renderer;
                    renderer.SetElement(visual);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                AttachRenderers(child);
        }
    }
}
