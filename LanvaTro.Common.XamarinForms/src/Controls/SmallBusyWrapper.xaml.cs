/*
 * Lays a translucent cover and a centred panel holding a spinner and a label over the control's
 * own content, and ties them to the busy item that the page view model's BusyManager returns for
 * ActivityName. SetBindings runs at construction, whenever BindingContext changes and whenever
 * ActivityName changes. Each time, it copies six of this control's colours into that item and then
 * binds the parts' visibility, spinning state, text, text colour and inner background to the item.
 * Cover colour, border colour, spinner colour and font size are bound directly in the template
 * instead. Nothing is bound until the context is an IViewModelBase and the name passes the
 * non-empty check.
 */
using System;
using LanvaTro.Common.XamarinForms.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = System.Drawing.Color;

namespace LanvaTro.Common.XamarinForms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmallBusyWrapper : ContentView
    {
        public SmallBusyWrapper()
        {
            // InitializeComponent applies the ControlTemplate, so it must run before SetBindings
            // reaches for the template parts through GetTemplateChild.
            InitializeComponent();
            // The handler reads ActivityName when the event fires, so a new context is bound under
            // whatever name is set at that moment.
            BindingContextChanged += (sender, e) => SetBindings((SmallBusyWrapper)sender, ActivityName);
            // Nothing sets ActivityName before this line, so it still holds its null default here.
            SetBindings(this, ActivityName);
        }

        #region Fields

        /// <summary>
        /// The template binds this one-way on the spinner's Color, so changes show at once.
        /// </summary>
        public static readonly BindableProperty ActivityColorProperty =
                BindableProperty.CreateAttached(nameof(ActivityColor), typeof(Xamarin.Forms.Color), typeof(SmallBusyWrapper), Xamarin.Forms.Color.Accent);

        /// <summary>
        /// A change reruns SetBindings, which rebinds the parts to the item kept under the new
        /// name.
        /// </summary>
        public static readonly BindableProperty ActivityNameProperty =
            BindableProperty.CreateAttached(nameof(ActivityName), typeof(string), typeof(SmallBusyWrapper), null, propertyChanged: ActivityNameChanged);

        /// <summary>
        /// Like DisplayPanelBorderColor, this is bound one-way in the template, so later changes
        /// apply live.
        /// </summary>
        public static readonly BindableProperty CoverPanelColorProperty =
            BindableProperty.CreateAttached(nameof(CoverPanelColor), typeof(Xamarin.Forms.Color), typeof(SmallBusyWrapper), Xamarin.Forms.Color.White);

        /// <summary>
        /// This and the five colour properties below only reach the busy item when SetBindings
        /// copies them, so a change made later has no effect until the name or the context changes
        /// again.
        /// </summary>
        public static readonly BindableProperty DisplayPanelBackgroundColorProperty =
            BindableProperty.CreateAttached(nameof(DisplayPanelBackgroundColor), typeof(Xamarin.Forms.Color), typeof(SmallBusyWrapper), Xamarin.Forms.Color.White);

        public static readonly BindableProperty DisplayPanelBorderColorProperty =
            BindableProperty.CreateAttached(nameof(DisplayPanelBorderColor), typeof(Xamarin.Forms.Color), typeof(SmallBusyWrapper), Xamarin.Forms.Color.Accent);

        public static readonly BindableProperty DisplayPanelFailBackgroundColorProperty =
            BindableProperty.CreateAttached(nameof(DisplayPanelFailBackgroundColor), typeof(Xamarin.Forms.Color), typeof(SmallBusyWrapper), Xamarin.Forms.Color.DarkRed);

        public static readonly BindableProperty DisplayPanelSuccessBackgroundColorProperty =
            BindableProperty.CreateAttached(nameof(DisplayPanelSuccessBackgroundColor), typeof(Xamarin.Forms.Color), typeof(SmallBusyWrapper), Xamarin.Forms.Color.DarkGreen);

        public static readonly BindableProperty FailTextColorProperty =
            BindableProperty.CreateAttached(nameof(FailTextColor), typeof(Xamarin.Forms.Color), typeof(SmallBusyWrapper), Xamarin.Forms.Color.Black);

        /// <summary>
        /// The label's FontSize is bound to this value, which is 10 by default.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.CreateAttached(nameof(FontSize), typeof(double), typeof(SmallBusyWrapper), 10d);

        public static readonly BindableProperty SuccessTextColorProperty =
            BindableProperty.CreateAttached(nameof(SuccessTextColor), typeof(Xamarin.Forms.Color), typeof(SmallBusyWrapper), Xamarin.Forms.Color.Black);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.CreateAttached(nameof(TextColor), typeof(Xamarin.Forms.Color), typeof(SmallBusyWrapper), Xamarin.Forms.Color.Black);

        #endregion Fields

        #region Properties

        public Xamarin.Forms.Color ActivityColor
        {
            get => (Xamarin.Forms.Color)GetValue(ActivityColorProperty);
            set => SetValue(ActivityColorProperty, value);
        }

        public string ActivityName
        {
            get => (string)GetValue(ActivityNameProperty);
            set => SetValue(ActivityNameProperty, value);
        }

        public Xamarin.Forms.Color CoverPanelColor
        {
            get => (Xamarin.Forms.Color)GetValue(CoverPanelColorProperty);
            set => SetValue(CoverPanelColorProperty, value);
        }

        public Xamarin.Forms.Color DisplayPanelBackgroundColor
        {
            get => (Xamarin.Forms.Color)GetValue(DisplayPanelBackgroundColorProperty);
            set => SetValue(DisplayPanelBackgroundColorProperty, value);
        }

        public Xamarin.Forms.Color DisplayPanelBorderColor
        {
            get => (Xamarin.Forms.Color)GetValue(DisplayPanelBorderColorProperty);
            set => SetValue(DisplayPanelBorderColorProperty, value);
        }

        public Xamarin.Forms.Color DisplayPanelFailBackgroundColor
        {
            get => (Xamarin.Forms.Color)GetValue(DisplayPanelFailBackgroundColorProperty);
            set => SetValue(DisplayPanelFailBackgroundColorProperty, value);
        }

        public Xamarin.Forms.Color DisplayPanelSuccessBackgroundColor
        {
            get => (Xamarin.Forms.Color)GetValue(DisplayPanelSuccessBackgroundColorProperty);
            set => SetValue(DisplayPanelSuccessBackgroundColorProperty, value);
        }

        public Xamarin.Forms.Color FailTextColor
        {
            get => (Xamarin.Forms.Color)GetValue(FailTextColorProperty);
            set => SetValue(FailTextColorProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public Xamarin.Forms.Color SuccessTextColor
        {
            get => (Xamarin.Forms.Color)GetValue(SuccessTextColorProperty);
            set => SetValue(SuccessTextColorProperty, value);
        }

        public Xamarin.Forms.Color TextColor
        {
            get => (Xamarin.Forms.Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>
        /// Each access looks the part up by name in the applied template, so these names must match
        /// the x:Name values in the XAML.
        /// </summary>
        internal ActivityIndicator uxActivityIndicator => (ActivityIndicator)GetTemplateChild(nameof(uxActivityIndicator));
        internal Frame uxBackground => (Frame)GetTemplateChild(nameof(uxBackground));
        internal Frame uxDisplayPanel => (Frame)GetTemplateChild(nameof(uxDisplayPanel));
        internal Frame uxDisplayPanelInner => (Frame)GetTemplateChild(nameof(uxDisplayPanelInner));
        internal Label uxLabel => (Label)GetTemplateChild(nameof(uxLabel));

        #endregion Properties

        #region Methods
        private static void ActivityNameChanged(BindableObject d, object oldValue, object newValue)
        {
            var wrapper = (SmallBusyWrapper)d;
            // A null new name passes null, and SetBindings then leaves the existing bindings as
            // they are.
            SetBindings(wrapper, newValue?.ToString());
        }
        private static void SetBindings(SmallBusyWrapper wrapper, string activityName)
        {
            var vmObj = wrapper.BindingContext;
            // The as cast yields null for a null context or any other type, which skips all
            // binding.
            var vm = vmObj as IViewModelBase;
            if (vm != null && activityName.IsNotNullOrEmpty())
            {
                // The item holds System.Drawing colours, so each Xamarin.Forms colour is converted
                // with an explicit cast.
                vm.BusyManager[activityName].DefaultBackgroundColor = (Color)wrapper.DisplayPanelBackgroundColor;
                vm.BusyManager[activityName].SuccessBackgroundColor = (Color)wrapper.DisplayPanelSuccessBackgroundColor;
                vm.BusyManager[activityName].FailBackgroundColor = (Color)wrapper.DisplayPanelFailBackgroundColor;
                vm.BusyManager[activityName].DefaultTextColor = (Color)wrapper.TextColor;
                vm.BusyManager[activityName].SuccessTextColor = (Color)wrapper.SuccessTextColor;
                vm.BusyManager[activityName].FailTextColor = (Color)wrapper.FailTextColor;

                // Every binding takes the item as its explicit Source, so it ignores the control's
                // BindingContext. The indexer is evaluated again on each getBind call.
                var getBind = new Func<string, Binding>(prop => new Binding(prop, source: vm.BusyManager[activityName]));
                // The inner frame shows the item's BackgroundColor, not
                // DisplayPanelBackgroundColor directly.
                wrapper.uxDisplayPanelInner.SetBinding(BackgroundColorProperty, getBind(nameof(BusyModel.BackgroundColor)));
                // IsBusy drives the panel, the spinner, the cover and the label together. In the
                // template, the triggers raise HeightRequest from 0 to -1 while a part is visible,
                // so hidden parts take no height.
                wrapper.uxDisplayPanel.SetBinding(IsVisibleProperty, getBind(nameof(BusyModel.IsBusy)));
                wrapper.uxActivityIndicator.SetBinding(IsVisibleProperty, getBind(nameof(BusyModel.IsBusy)));
                wrapper.uxActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, getBind(nameof(BusyModel.IsBusy)));
                wrapper.uxBackground.SetBinding(IsVisibleProperty, getBind(nameof(BusyModel.IsBusy)));
                wrapper.uxLabel.SetBinding(IsVisibleProperty, getBind(nameof(BusyModel.IsBusy)));
                // The label's text and colour come from the item's BusyText and TextColor, so the
                // item decides what is shown in each state.
                wrapper.uxLabel.SetBinding(Label.TextProperty, getBind(nameof(BusyModel.BusyText)));
                wrapper.uxLabel.SetBinding(Label.TextColorProperty, getBind(nameof(BusyModel.TextColor)));
            }
        }
        #endregion
    }
}
