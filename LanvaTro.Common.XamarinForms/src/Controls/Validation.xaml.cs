/*
 * Wraps content in a bordered frame with an error label below it, and fills that label from the
 * binding context's INotifyDataErrorInfo errors for a comma-separated list of property names.
 * Setting PropertyName runs ValidateOnChanged, which hooks an ErrorsChanged handler onto the
 * current binding context and each later one, and loads the current errors at once. Each refresh
 * goes through SetErrors, which swaps the frame border between BorderColor and BorderErrorColor
 * and shows or collapses the label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTro.Common.XamarinForms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Validation : ContentView
    {
        /// <summary>
        /// Changing this runs ValidateOnChanged. Names are split on commas without trimming, so in
        /// "Name, Email" the second name is " Email" with its leading space.
        /// </summary>
        public static readonly BindableProperty PropertyNameProperty =
            BindableProperty.CreateAttached("PropertyName", typeof(string), typeof(Validation), default(string), BindingMode.OneWay, propertyChanged: ValidateOnChanged);

        public static readonly BindableProperty BorderColorProperty =
                BindableProperty.CreateAttached("BorderColor", typeof(Color), typeof(Validation), Color.Transparent);

        public static readonly BindableProperty BorderErrorColorProperty =
                BindableProperty.CreateAttached("BorderErrorColor", typeof(Color), typeof(Validation), Color.Orange);

        /// <summary>
        /// Changing this copies the value straight to the template frame's CornerRadius.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
                BindableProperty.CreateAttached("CornerRadius", typeof(float), typeof(Validation), 2f, propertyChanged: CornerRadiusChanged);

        public static readonly BindableProperty ErrorTextColorProperty =
                BindableProperty.CreateAttached("ErrorTextColor", typeof(Color), typeof(Validation), Color.Red);

        public static readonly BindableProperty FontSizeProperty =
                BindableProperty.CreateAttached("FontSize", typeof(double), typeof(Validation), 12d);

        public string PropertyName
        {
            get { return (string)GetValue(PropertyNameProperty); }
            set { SetValue(PropertyNameProperty, value); }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public Color BorderErrorColor
        {
            get { return (Color)GetValue(BorderErrorColorProperty); }
            set { SetValue(BorderErrorColorProperty, value); }
        }

        public float CornerRadius
        {
            get { return (float)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public Color ErrorTextColor
        {
            get { return (Color)GetValue(ErrorTextColorProperty); }
            set { SetValue(ErrorTextColorProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Both template parts are looked up by name in the ControlTemplate on every access, not
        /// cached.
        /// </summary>
        protected Label uxErrorText => (Label)GetTemplateChild("uxErrorText");

        protected Frame uxOuterFrame => (Frame)GetTemplateChild("uxOuterFrame");

        private static void CornerRadiusChanged(BindableObject d, object oldValue, object newValue)
        {
            if (d is Validation target && newValue is float newRadius)
            {
                target.uxOuterFrame.CornerRadius = newRadius;
            }
        }

        private static void ValidateOnChanged(BindableObject d, object oldValue, object newValue)
        {
            // Non-string values, including null, are ignored, so clearing PropertyName leaves
            // earlier subscriptions and the shown errors as they are.
            if (d is Validation target && newValue is string propertyNameOnChange)
            {
                string[] props = propertyNameOnChange.Split(',');

                // The handler captures props and refreshes only when the changed property is one
                // of the listed names. It then rebuilds the list from every listed name: with
                // props {"A","B"}, and error "x" on A and "y" on B, the label shows "x" and "y" on
                // separate lines.
                var errorsChangedHandler = new EventHandler<DataErrorsChangedEventArgs>((s, args) =>
                {
                    if (props.Contains(args.PropertyName))
                    {
                        object context = target.BindingContext;

                        if (context is INotifyDataErrorInfo ndei)
                        {
                            // OfType<string> drops error objects that are not strings.
                            List<string> errors = props.SelectMany(x => ndei.GetErrors(x).OfType<string>()).ToList();
                            target.SetErrors(errors);
                        }
                    }
                });

                // Each new binding context gets the handler and an immediate reload. Removing
                // before adding means a context that comes back does not get the handler twice.
                target.BindingContextChanged += (s, args) =>
                {
                    object context = target.BindingContext;

                    if (context is INotifyDataErrorInfo ndei)
                    {
                        ndei.ErrorsChanged -= errorsChangedHandler;
                        ndei.ErrorsChanged += errorsChangedHandler;
                        List<string> errors = props.SelectMany(x => ndei.GetErrors(x).OfType<string>()).ToList();
                        target.SetErrors(errors);
                    }
                };

                // Attaches to the context already present when PropertyName is set, since
                // BindingContextChanged fires only on a later change.
                if (target.BindingContext.IsNotNull())
                {
                    if (target.BindingContext is INotifyDataErrorInfo ndei)
                    {
                        ndei.ErrorsChanged -= errorsChangedHandler;
                        ndei.ErrorsChanged += errorsChangedHandler;
                    }
                }

                // Initial load, so errors that exist before any ErrorsChanged event are shown
                // straight away.
                object currentContext = target.BindingContext;

                if (currentContext is INotifyDataErrorInfo dataErrorInfo)
                {
                    List<string> errors = props.SelectMany(x => dataErrorInfo.GetErrors(x).OfType<string>()).ToList();
                    target.SetErrors(errors);
                }
            }
        }

        /// <summary>
        /// Colors and font size are reapplied on every call, so changes to ErrorTextColor or
        /// FontSize appear at the next refresh.
        /// </summary>
        public void SetErrors(List<string> errors)
        {
            uxErrorText.TextColor = ErrorTextColor;
            uxErrorText.FontSize = FontSize;

            // With errors, the messages are joined one per line, given a margin of 4 and
            // HeightRequest -1 so the label sizes to its text. With none, the label is emptied and
            // collapsed to height 0.
            if (errors.Any())
            {
                uxOuterFrame.BorderColor = BorderErrorColor;
                uxErrorText.Margin = new Thickness(4);
                uxErrorText.Text = string.Join(Environment.NewLine, errors);
                uxErrorText.HeightRequest = -1;
            }
            else
            {
                uxOuterFrame.BorderColor = BorderColor;
                uxErrorText.Text = string.Empty;
                uxErrorText.Margin = new Thickness(0);
                uxErrorText.HeightRequest = 0;
            }
        }

        public Validation()
        {
            InitializeComponent();
        }
    }
}
