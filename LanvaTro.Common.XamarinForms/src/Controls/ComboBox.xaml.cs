/*
 * Renders a bordered entry with an arrow button and lets the user pick an item from a popup list.
 * Bindable properties feed the inner entry and frame through property-changed callbacks. The
 * button, or a tap on the whole control when it is not editable at binding time, builds a
 * transparent modal page holding a frame of items positioned under the control. Tapping an item
 * sets SelectedItem, writes the entry text, pops the modal and raises OnSelectedItemChanged. The
 * entry text and EditValue are kept in step by an entry handler and EditValueChanged, and
 * PopupVisible records whether a modal is currently pushed.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTro.Common.XamarinForms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComboBox : ContentView
    {
        /// <summary>
        /// Raised only from popup item taps, after the modal has been popped; setting SelectedItem
        /// from code does not raise it.
        /// </summary>
        public event EventHandler<ObjectChangedEventArgs> OnSelectedItemChanged;
        /// <summary>
        /// Default false matches the XAML IsReadOnly="True"; the callback makes the entry read-only
        /// whenever this is false.
        /// </summary>
        public static readonly BindableProperty CanEditProperty = BindableProperty.CreateAttached("CanEdit", typeof(bool), typeof(ComboBox), false, BindingMode.TwoWay, propertyChanged: CanEditChanged);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached("CornerRadius", typeof(float), typeof(ComboBox), 2f, BindingMode.TwoWay, propertyChanged: CornerRadiusChanged);
        /// <summary>
        /// Names a public property read by reflection on each item; its ToString() becomes the
        /// shown text.
        /// </summary>
        public static readonly BindableProperty DisplayPropertyProperty = BindableProperty.CreateAttached("DisplayProperty", typeof(string), typeof(ComboBox), null, BindingMode.TwoWay);
        /// <summary>
        /// Mirrors the entry text; when CanEdit is false, outside writes are reverted in
        /// EditValueChanged.
        /// </summary>
        public static readonly BindableProperty EditValueProperty = BindableProperty.CreateAttached("EditValue", typeof(string), typeof(ComboBox), null, BindingMode.TwoWay, propertyChanged: EditValueChanged);
        public static readonly BindableProperty ItemFontSizeProperty = BindableProperty.CreateAttached("ItemFontSize", typeof(double), typeof(ComboBox), 15d, BindingMode.TwoWay);
        public static readonly BindableProperty ItemSourceProperty = BindableProperty.CreateAttached("ItemSource", typeof(IEnumerable<object>), typeof(ComboBox), null, BindingMode.TwoWay);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(ComboBox), null, BindingMode.TwoWay);
        public static readonly BindableProperty ItemTextColorProperty = BindableProperty.CreateAttached("ItemTextColor", typeof(Color), typeof(ComboBox), Color.Black, BindingMode.TwoWay);
        /// <summary>
        /// Each change rewrites the entry text through SelectedItemChanged.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.CreateAttached("SelectedItem", typeof(object), typeof(ComboBox), null, BindingMode.TwoWay, propertyChanged: SelectedItemChanged);

        public ComboBox()
        {
            InitializeComponent();

            // Pushing entry text into EditValue re-enters EditValueChanged, which returns at once
            // because the value already equals the entry text, so there is no loop.
            uxEntry.PropertyChanged += (sender, e) => {
                if (e.PropertyName == nameof(uxEntry.Text))
                    this.EditValue = uxEntry.Text;
            };

            // The check for existing recognizers keeps repeated binding-context changes from
            // adding more than one tap handler.
            this.BindingContextChanged += (sender, args) =>
            {
                if (!this.CanEdit && !this.GestureRecognizers.Any())
                {
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (s, a) =>
                    {
                        this.BuildAndShowPopupView();
                    };
                    // Letting taps pass through the entry lets the control's own recognizer
                    // receive them.
                    uxEntry.InputTransparent = true;
                    this.GestureRecognizers.Add(tap);
                }
            };
        }

        public bool CanEdit
        {
            get { return (bool)GetValue(CanEditProperty); }
            set { SetValue(CanEditProperty, value); }
        }

        public float CornerRadius
        {
            get { return (float)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public string DisplayProperty
        {
            get { return (string)GetValue(DisplayPropertyProperty); }
            set { SetValue(DisplayPropertyProperty, value); }
        }

        public string EditValue
        {
            get { return (string)GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public double ItemFontSize
        {
            get { return (double)GetValue(ItemFontSizeProperty); }
            set { SetValue(ItemFontSizeProperty, value); }
        }

        public IEnumerable<object> ItemSource
        {
            get { return (IEnumerable<object>)GetValue(ItemSourceProperty); }
            set { SetValue(ItemSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public Color ItemTextColor
        {
            get { return (Color)GetValue(ItemTextColorProperty); }
            set { SetValue(ItemTextColorProperty, value); }
        }

        /// <summary>
        /// Set true after the modal push and false in ClosePopup; guards against pushing or popping
        /// twice.
        /// </summary>
        public bool PopupVisible { get; private set; }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Public entry point that skips building a second popup while one is open.
        /// </summary>
        public async Task ShowPopup()
        {
            if (!this.PopupVisible)
                await this.BuildAndShowPopupView();
        }
        

        /// <summary>
        /// Called by the XAML button through ViewActions and by the tap recognizer; builds the
        /// list, positions it below the control and pushes it modally.
        /// </summary>
        protected async Task BuildAndShowPopupView()
        {
            // With no ItemSource nothing opens; an empty sequence still opens an empty frame.
            if (this.ItemSource.IsNull()) return;
            var page = GetPage(this);
            var coords = GetScreenCoordinates(this);
            double maxHeight = 200;
            // Caps the list to the space below the control: a page 600 high with the control at y
            // 450 gives maxHeight 150.
            if (page.Height - coords.Item2 < 200)
                maxHeight = page.Height - coords.Item2;

            var stack = new StackLayout()
            {
                Spacing = this.ItemTemplate.IsNotNull() ? 0 : 20
            };
            // Both branches wire the same tap sequence; only the item view differs.
            foreach (var item in this.ItemSource)
            {
                // Looked up on each item's own runtime type, so items of different types can share
                // one DisplayProperty name.
                var pi = item.GetType().GetProperty(this.DisplayProperty);
                if (this.ItemTemplate.IsNotNull())
                {
                    // A fresh template instance per item, bound to that item.
                    var view = (View)this.ItemTemplate.CreateContent();
                    view.BindingContext = item;
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += async (sender, e) =>
                    {
                        // SelectedItem is set first so bindings see the new item; the event fires
                        // only after the popup is closed.
                        this.SelectedItem = item;
                        this.uxEntry.Text = pi.GetValue(item)?.ToString();
                        await ClosePopup();
                        this.OnSelectedItemChanged?.Invoke(this, new ObjectChangedEventArgs(item));
                    };
                    view.GestureRecognizers.Add(tap);
                    stack.Children.Add(view);

                }
                else
                {
                    var label = new Label()
                    {
                        Text = pi.GetValue(item)?.ToString(),
                        BackgroundColor = Color.Transparent,
                        FontSize = this.ItemFontSize,
                        MinimumHeightRequest = 35,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(5, 0, 0, 0),
                        TextColor = this.ItemTextColor
                    };

                    var tap = new TapGestureRecognizer();
                    tap.Tapped += async (sender, e) =>
                    {
                        this.SelectedItem = item;
                        this.uxEntry.Text = pi.GetValue(item)?.ToString();
                        await ClosePopup();
                        this.OnSelectedItemChanged?.Invoke(this, new ObjectChangedEventArgs(item));
                    };
                    label.GestureRecognizers.Add(tap);

                    stack.Children.Add(label);
                    label.Measure(this.uxEntry.Width, 200, MeasureFlags.IncludeMargins);
                }
            }

            // The scroll view takes the same capped height as the frame, so longer lists scroll
            // inside it.
            ScrollView scroll = new ScrollView()
            {
                HeightRequest = maxHeight,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                Content = stack,
            };

            // The absolute layout fills the modal page, letting the frame sit at computed
            // coordinates while the rest catches outside taps.
            var popupLayout = new AbsoluteLayout();
            var frame = new Frame()
            {
                WidthRequest = this.uxEntry.Width,
                HeightRequest = maxHeight,
                Padding = new Thickness(5),
                BorderColor = Color.Black,
                BackgroundColor = Color.White,
                Content = scroll,
            };

            // Height the main page has beyond the owning page, clamped at zero; main page 800 and
            // page 744 give offset 56.
            double offset = Application.Current.MainPage.Height - page.Height;
            if (offset < 0) offset = 0;

            // Places the popup just below the control's bottom edge.
            var y = coords.Item2 + offset + this.Height;

            // Pulls the popup up if it would run off the bottom: main page 800, maxHeight 200 and
            // y 650 give 850, so y becomes 580.
            if (y + maxHeight >= Application.Current.MainPage.Height)
                y = Application.Current.MainPage.Height - maxHeight - 20;

            popupLayout.Children.Add(frame, new Point(coords.Item1, y));

            var tapper = new TapGestureRecognizer();
            // Tapping the backdrop outside the frame closes the popup without changing the
            // selection.
            tapper.Tapped += async (sender, e) =>
            {
                await ClosePopup();
            };
            popupLayout.GestureRecognizers.Add(tapper);

            // The transparent page keeps the underlying form visible; false disables the push
            // animation.
            await this.Navigation.PushModalAsync(new ContentPage()
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                Content = popupLayout,
            }, false);
            
            this.PopupVisible = true;
        }

        /// <summary>
        /// Pops only when this control pushed a modal, so repeated calls do not pop an unrelated
        /// page.
        /// </summary>
        protected async Task ClosePopup()
        {
            if (this.PopupVisible)
                await this.Navigation.PopModalAsync(false);
            this.PopupVisible = false;
        }

        /// <summary>
        /// CanEdit true clears the entry's IsReadOnly.
        /// </summary>
        static void CanEditChanged(BindableObject d, object oldValue, object newValue)
        {
            var editor = d as ComboBox;
            if (!(editor is null))
            {
                var uxEntry = editor.uxEntry;
                uxEntry.IsReadOnly = !(bool)newValue;
            }
        }

        static void CornerRadiusChanged(BindableObject d, object oldValue, object newValue)
        {
            var editor = d as ComboBox;
            // Ignores values that are not float and leaves the frame radius unchanged.
            if (!(editor is null) && newValue is float val)
            {
                editor.uxOuterFrame.CornerRadius = val;
            }
        }

        /// <summary>
        /// Three cases: a value equal to the entry text does nothing; when not editable the
        /// property is reset to the entry text, which re-enters and hits the equal case; when
        /// editable the entry takes the value, and its text handler writes back the same string.
        /// </summary>
        static void EditValueChanged(BindableObject d, object oldValue, object newValue)
        {
            var editor = d as ComboBox;
            if (!(editor is null))
            {
                var canEdit = (bool)editor.GetValue(CanEditProperty);
                var uxEntry = editor.uxEntry;

                if ((string)newValue == uxEntry.Text)
                    return;
                else if (!canEdit)
                    editor.SetValue(EditValueProperty, uxEntry.Text);
                else
                    uxEntry.Text = (string)newValue;
            }
        }

        /// <summary>
        /// A null item clears the entry text; otherwise the DisplayProperty of the new item is read
        /// by reflection and written as text.
        /// </summary>
        static void SelectedItemChanged(BindableObject d, object oldValue, object newValue)
        {
            var editor = d as ComboBox;
            if (!(editor is null))
            {
                var uxEntry = editor.uxEntry;
                if (newValue.IsNull())
                {
                    uxEntry.Text = null;
                }
                else
                {
                    var propName = (string)editor.GetValue(DisplayPropertyProperty);
                    var pi = newValue.GetType().GetProperty(propName);
                    uxEntry.Text = pi.GetValue(newValue)?.ToString();
                }
            }
        }

        /// <summary>
        /// Walks up Parent links until a Page is found, returning null when the chain ends without
        /// one.
        /// </summary>
        Page GetPage(Element element)
        {
            if (element.IsNull())
                return null;
            else if (element.Parent is Page page)
                return page;
            else
                return GetPage(element.Parent);
        }

        (double, double) GetScreenCoordinates(View view)
        {
            // Sums X and Y up the parent chain to get a position relative to the page; a
            // ContentView adds its top padding unless it is -1, and a ScrollView takes off how far
            // it is scrolled.
            var x = view.X;
            var y = view.Y;

            if (view is ContentView contentView)
                y += contentView.Padding.Top != -1 ? contentView.Padding.Top : 0;

            if (view is ScrollView scrollView)
            {
                x -= scrollView.ScrollX;
                y -= scrollView.ScrollY;
            }

            // Recursion adds each parent's offset: a child at y 10 inside a parent at y 40 yields
            // 50.
            if (view.Parent.IsNotNull() && view.Parent is View parent)
            {
                var coords = GetScreenCoordinates(parent);
                x += coords.Item1;
                y += coords.Item2;
            }
            else if (view.Parent is Page page)
            {
                x += page.X;
                y += page.Y;
            }
            return (x, y);
        }
    }
}
