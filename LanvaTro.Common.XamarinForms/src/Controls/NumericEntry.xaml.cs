/*
 * Keeps a double Value that the user changes by typing into uxEntry or by the down and up buttons,
 * which step it by IncrementPrecision. Typed text is parsed, rounded through StringFormat and
 * clamped before it is assigned to Value. ValueChanged then clamps and rounds again and writes the
 * formatted text back to the entry. _curKnownValue holds the last text the control wrote itself,
 * so the TextChanged handler can skip that echo. NumericEntryType shows or hides the buttons and
 * toggles read-only typing, and CornerRadius is passed on to the outer frame.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTro.Common.XamarinForms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumericEntry : ContentView
    {
        public NumericEntry()
        {
            InitializeComponent();
            uxEntry.Completed += (sender, e) => Completed?.Invoke(this, e);

            uxEntry.TextChanged += (sender, e) =>
            {
                // Text with a leading or trailing dot is treated as still being typed (rewriting
                // "3." to "3" would wipe the dot), and text equal to _curKnownValue is the
                // control's own write, so both are ignored.
                if (e.NewTextValue.StartsWith(".") || e.NewTextValue.EndsWith(".") || _curKnownValue == e.NewTextValue)
                    return;

                // Formatting and reparsing stores the value at display precision, e.g. with "F1"
                // the text "2.37" becomes 2.4.
                if (double.TryParse(e.NewTextValue, out var typed) && double.TryParse(typed.ToString(StringFormat), out var rounded))
                {
                    this.Value = GetValueAdjustedForMinMax(rounded, Minimum, Maximum);
                }
            };
        }

        /// <summary>Raised when the user finishes typing in the entry (the keyboard's done key).</summary>
        public event EventHandler Completed;

        public float CornerRadius { get { return (float)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
        public double IncrementPrecision { get { return (double)GetValue(IncrementPrecisionProperty); } set { SetValue(IncrementPrecisionProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public NumericEntryMode NumericEntryType { get { return (NumericEntryMode)GetValue(NumericEntryTypeProperty); } set { SetValue(NumericEntryTypeProperty, value); } }
        public string StringFormat { get { return (string)GetValue(StringFormatProperty); } set { SetValue(StringFormatProperty, value); } }
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        /// <summary>
        /// Steps are not clamped here; ValueChanged pulls an out-of-range result back, e.g. Value
        /// 5, increment 0.5, Maximum 5.2 gives 5.5, which is reset to 5.2.
        /// </summary>
        public Task Down()
        {
            this.Value -= this.IncrementPrecision;
            return Task.CompletedTask;
        }

        public Task Up()
        {
            this.Value += this.IncrementPrecision;
            return Task.CompletedTask;
        }

        #region BindableProperties


        /// <summary>
        /// Defaults to 2, the same radius the XAML frame starts with.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached(nameof(CornerRadius), typeof(float), typeof(NumericEntry), 2.0f, BindingMode.OneWay, propertyChanged: CornerRadiusChanged);

        public static readonly BindableProperty IncrementPrecisionProperty = BindableProperty.CreateAttached(nameof(IncrementPrecision), typeof(double), typeof(NumericEntry), 1.0, BindingMode.OneWay);
        /// <summary>
        /// Maximum and Minimum both default to 0, which GetValueAdjustedForMinMax reads as no
        /// limits; setting only Maximum to 10 leaves Minimum at 0, so -3 is clamped to 0.
        /// </summary>
        public static readonly BindableProperty MaximumProperty = BindableProperty.CreateAttached(nameof(Maximum), typeof(double), typeof(NumericEntry), 0.0, BindingMode.OneWay);
        public static readonly BindableProperty MinimumProperty = BindableProperty.CreateAttached(nameof(Minimum), typeof(double), typeof(NumericEntry), 0.0, BindingMode.OneWay);
        public static readonly BindableProperty NumericEntryTypeProperty = BindableProperty.CreateAttached(nameof(NumericEntryType), typeof(NumericEntryMode), typeof(NumericEntry), NumericEntryMode.Both, BindingMode.OneWay, propertyChanged: NumericEntryTypeChanged);
        public static readonly BindableProperty StringFormatProperty = BindableProperty.CreateAttached(nameof(StringFormat), typeof(string), typeof(NumericEntry), null, BindingMode.OneWay);
        public static readonly BindableProperty ValueProperty = BindableProperty.CreateAttached(nameof(Value), typeof(double), typeof(NumericEntry), 0.0, BindingMode.OneWay, propertyChanged: ValueChanged);


        #endregion BindableProperties

        #region Property Changed Callbacks
        private static void CornerRadiusChanged(BindableObject d, object oldValue, object newValue)
        {
            var uc = d as NumericEntry;

            if (uc != null && newValue is float nv)
            {
                uc.uxOuterFrame.CornerRadius = nv;
            }
        }

        /// <summary>
        /// Returns min when inValue is below it, max when above it, and inValue otherwise; a max
        /// below min (only Minimum set) sets no upper limit.
        /// </summary>
        private static double GetValueAdjustedForMinMax(double inValue, double min, double max)
        {
            if (min == 0 && max == 0)
                return inValue;

            if (inValue < min)
                return min;

            if (inValue > max && max >= min)
                return max;

            return inValue;
        }

        /// <summary>
        /// Both shows the buttons and allows typing, Buttons makes the entry read-only, and
        /// Keyboard hides the buttons.
        /// </summary>
        private static void NumericEntryTypeChanged(BindableObject d, object oldValue, object newValue)
        {
            var uc = d as NumericEntry;

            if (uc != null && newValue is NumericEntryMode nv)
            {
                if (nv == NumericEntryMode.Both)
                {
                    uc.uxButtonContainer.IsVisible = true;
                    uc.uxEntry.IsReadOnly = false;
                }
                else if (nv == NumericEntryMode.Buttons)
                {
                    uc.uxButtonContainer.IsVisible = true;
                    uc.uxEntry.IsReadOnly = true;
                }
                else if (nv == NumericEntryMode.Keyboard)
                {
                    uc.uxButtonContainer.IsVisible = false;
                    uc.uxEntry.IsReadOnly = false;
                }
            }
        }
        /// <summary>
        /// Written by the static ValueChanged and read by the TextChanged handler.
        /// </summary>
        string _curKnownValue;
        private static void ValueChanged(BindableObject d, object oldValue, object newValue)
        {
            var uc = d as NumericEntry;

            if (uc != null && newValue is double nv)
            {
                if (double.TryParse(nv.ToString(uc.StringFormat), out var rounded))
                {

                    // When clamping or rounding changed the value, SetValue re-enters this
                    // callback with the adjusted value, which then reaches the else branch. E.g.
                    // with "F0", 2.6 becomes 3, and the second pass displays "3".
                    if (nv != GetValueAdjustedForMinMax(rounded, uc.Minimum, uc.Maximum))
                    {
                        uc.SetValue(ValueProperty, GetValueAdjustedForMinMax(rounded, uc.Minimum, uc.Maximum)); // change the real value if we need to
                    }
                    else
                    {
                        var stringvalue = rounded.ToString(uc.StringFormat);
                        // Recorded before Text is set, so the TextChanged raised by that
                        // assignment matches it and returns instead of parsing again.
                        uc._curKnownValue = stringvalue;
                        uc.uxEntry.Text = stringvalue; // change the display representation
                    }

                }
            }
        }

        /// <summary>
        /// Wired to the view's pan gesture in the XAML and does nothing with it.
        /// </summary>
        private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
        }



        #endregion Property Changed Callbacks
    }
}
