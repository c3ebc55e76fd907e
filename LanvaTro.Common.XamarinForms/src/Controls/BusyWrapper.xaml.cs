/*
 * Wraps page content in a busy overlay whose cover, message panel, spinner and cancel button
 * follow one named entry of the view model's BusyManager. The overlay is bound only once the
 * wrapper has both an IViewModelBase binding context and an ActivityName. Changing either one
 * re-runs SetBindings against the current pair, so they can be set in any order. The colour and
 * font-size properties only feed the template's own bindings. Pressing the cancel button raises
 * SpinnerCancelEvent for the page to handle.
 */
using LanvaTro.Common.XamarinForms.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTro.Common.XamarinForms.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusyWrapper : ContentView {
        /// <summary>
        /// Selects the BusyManager entry that drives the overlay. Each change calls
        /// ActivityNameChanged, which rebinds the template parts to the entry for the new name.
        /// </summary>
        public static readonly BindableProperty ActivityNameProperty = BindableProperty.CreateAttached(nameof(ActivityName), typeof(string), typeof(BusyWrapper), default(string), BindingMode.TwoWay, propertyChanged: ActivityNameChanged);
        public string ActivityName {
            get { return (string)GetValue(ActivityNameProperty); }
            set { SetValue(ActivityNameProperty, value); }
        }
        /// <summary>
        /// Default 12.0. Like the colour properties below, it is read only by template bindings
        /// that reference this control by name.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.CreateAttached("FontSize", typeof(double), typeof(BusyWrapper), 12.0, BindingMode.TwoWay);
        public double FontSize {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public static readonly BindableProperty DisplayPanelBorderColorProperty = BindableProperty.CreateAttached("DisplayPanelBorderColor", typeof(Color), typeof(BusyWrapper), Color.Accent, BindingMode.TwoWay);
        public Color DisplayPanelBorderColor {
            get { return (Color)GetValue(DisplayPanelBorderColorProperty); }
            set { SetValue(DisplayPanelBorderColorProperty, value); }
        }

        public static readonly BindableProperty DisplayPanelBackgroundColorProperty = BindableProperty.CreateAttached("DisplayPanelBackgroundColor", typeof(Color), typeof(BusyWrapper), Color.White, BindingMode.TwoWay);
        public Color DisplayPanelBackgroundColor {
            get { return (Color)GetValue(DisplayPanelBackgroundColorProperty); }
            set { SetValue(DisplayPanelBackgroundColorProperty, value); }
        }

        public static readonly BindableProperty TextColorProperty = BindableProperty.CreateAttached("TextColor", typeof(Color), typeof(BusyWrapper), Color.Black, BindingMode.TwoWay);
        public Color TextColor {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public static readonly BindableProperty ActivityColorProperty = BindableProperty.CreateAttached("ActivityColor", typeof(Color), typeof(BusyWrapper), Color.Accent, BindingMode.TwoWay);
        public Color ActivityColor {
            get { return (Color)GetValue(ActivityColorProperty); }
            set { SetValue(ActivityColorProperty, value); }
        }

        public static readonly BindableProperty CoverPanelColorProperty = BindableProperty.CreateAttached("CoverPanelColor", typeof(Color), typeof(BusyWrapper), Color.White, BindingMode.TwoWay);
        public Color CoverPanelColor {
            get { return (Color)GetValue(CoverPanelColorProperty); }
            set { SetValue(CoverPanelColorProperty, value); }
        }

        public BusyWrapper() {
            InitializeComponent();
            // Rebinds whenever the binding context changes. Example: if ActivityName "Save" is set
            // in markup before a view model arrives, the first attempt binds nothing, and this
            // handler later binds to BusyManager["Save"].
            BindingContextChanged += (sender, e) => {
                SetBindings((BusyWrapper)sender, ActivityName);
            };
            // Covers a context and name that are already present at construction; otherwise
            // nothing is bound yet.
            SetBindings(this, ActivityName);
        }

        /// <summary>
        /// Each access looks the named element up in the applied control template, so these getters
        /// depend on the template's x:Name values.
        /// </summary>
        internal ActivityIndicator uxActivityIndicator { get => (ActivityIndicator)GetTemplateChild(nameof(uxActivityIndicator)); }

        internal Frame uxBackground { get => (Frame)GetTemplateChild(nameof(uxBackground)); }

        internal Frame uxDisplayPanel { get => (Frame)GetTemplateChild(nameof(uxDisplayPanel)); }

        internal Label uxLabel { get => (Label)GetTemplateChild(nameof(uxLabel)); }

        internal Button uxCancelButton { get => (Button)GetTemplateChild(nameof(uxCancelButton)); }

        static void ActivityNameChanged(BindableObject d, object oldValue, object newValue) {
            var wrapper = (BusyWrapper)d;
            // The null-conditional passes null when the name is cleared rather than throwing.
            SetBindings(wrapper, newValue?.ToString());
        }
        static void SetBindings(BusyWrapper wrapper, string activityName) {
            var model = wrapper.BindingContext;
            var vm = model as IViewModelBase;
            // When this check fails, bindings set by an earlier call are left in place.
            if (vm != null && activityName.IsNotNullOrEmpty()) {
                // The BusyManager entry is looked up once per call and becomes the source of every
                // binding below.
                Func<string, Binding> bindToProp = (prop) => new Binding(prop, source: vm.BusyManager[activityName]);

                // All of these follow the same IsBusy value, so the cover, panel, label and
                // spinner appear and disappear together.
                wrapper.uxActivityIndicator.SetBinding(IsVisibleProperty, bindToProp("IsBusy"));
                wrapper.uxActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, bindToProp("IsBusy"));
                wrapper.uxBackground.SetBinding(IsVisibleProperty, bindToProp("IsBusy"));
                wrapper.uxDisplayPanel.SetBinding(IsVisibleProperty, bindToProp("IsBusy"));
                wrapper.uxLabel.SetBinding(IsVisibleProperty, bindToProp("IsBusy"));
                wrapper.uxLabel.SetBinding(Label.TextProperty, bindToProp("BusyText"));
                // The cancel button's visibility follows ShowCancelButton separately from IsBusy.
                wrapper.uxCancelButton.SetBinding(IsVisibleProperty, bindToProp("ShowCancelButton"));
            }
        }
        public event EventHandler<EventArgs> SpinnerCancelEvent;

        /// <summary>
        /// Forwards the click with the wrapper as sender; with no subscribers, the click has no
        /// effect.
        /// </summary>
        private void uxCancelButton_Clicked(object sender, EventArgs e) {
            SpinnerCancelEvent?.Invoke(this, e);
        }
    }
}
