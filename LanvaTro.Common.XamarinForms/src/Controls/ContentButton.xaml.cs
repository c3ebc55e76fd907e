/*
 * Implements a content view whose template draws a Button under a content presenter that ignores
 * input, so any content shows on top while taps land on the button. Each appearance property is an
 * attached bindable property, and its change handler finds the templated button by name and copies
 * the new value onto it. In the template, the behaviour attribute names SendClicked as the action
 * for the button's Clicked event, and SendClicked then raises this control's Clicked with the
 * current CommandParameter.
 */
using LanvaTro.Common.XamarinForms.Behaviors;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanvaTro.Common.XamarinForms.Controls
{
    /// <summary>
    /// Event data carrying one value, NewValue, fixed when it is constructed.
    /// </summary>
    public class ObjectChangedEventArgs : EventArgs
    {
        public ObjectChangedEventArgs(object newValue)
        {
            this.NewValue = newValue;
        }

        public object NewValue { get; }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentButton : ContentView
    {
        /// <summary>
        /// Changing any of these except CommandParameter runs a static handler that forwards the
        /// value to the templated button.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(ContentButton), Color.Default, propertyChanged: BackgroundColorChanged);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.CreateAttached("BorderColor", typeof(Color), typeof(ContentButton), Color.Default, propertyChanged: BorderColorChanged);
        /// <summary>
        /// Defaults to 1; a default value never runs BorderWidthChanged, which is why the
        /// constructor copies it.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.CreateAttached("BorderWidth", typeof(int), typeof(ContentButton), 1, propertyChanged: BorderWidthChanged);
        /// <summary>
        /// Has no change handler; it is read only when SendClicked builds the event data.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(ContentButton), null);
        /// <summary>
        /// Defaults to 2, and the constructor copies it for the same reason as BorderWidth.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached("CornerRadius", typeof(int), typeof(ContentButton), 2, propertyChanged: CornerRadiusChanged);

        /// <summary>
        /// Raised only from SendClicked.
        /// </summary>
        public event EventHandler<ClickedEventArgs> Clicked;

        public ContentButton()
        {
            InitializeComponent();
            // InitializeComponent must run first because it loads the template. Defaults fire no
            // change handler, so without these copies the button would keep its own corner radius
            // and border width.
            this.uxButton.CornerRadius = this.CornerRadius;
            this.uxButton.BorderWidth = this.BorderWidth;
        }

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public int BorderWidth
        {
            get { return (int)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Resolved from the applied template on every access, not cached.
        /// </summary>
        protected Button uxButton => (Button)GetTemplateChild(nameof(uxButton));

        /// <summary>
        /// Returns an already completed task, so an awaiting caller resumes at once. For example,
        /// with CommandParameter 5, handlers receive Buttons set to Primary and Parameter set to 5.
        /// </summary>
        protected Task SendClicked()
        {
            this.Clicked?.Invoke(this, new ClickedEventArgs(ButtonsMask.Primary, CommandParameter));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The pattern checks ignore targets that are not ContentButtons and values of the wrong
        /// type. The button is then found through uxButton, in the applied template.
        /// </summary>
        static void BackgroundColorChanged(BindableObject d, object oldValue, object newValue)
        {
            if (d is ContentButton uButton && newValue is Color color)
            {
                uButton.uxButton.BackgroundColor = color;
            }
        }
        /// <summary>
        /// Same lookup as BackgroundColorChanged, setting the button's BorderColor.
        /// </summary>
        static void BorderColorChanged(BindableObject d, object oldValue, object newValue)
        {
            if (d is ContentButton uButton && newValue is Color color)
            {
                uButton.uxButton.BorderColor = color;
            }
        }

        /// <summary>
        /// Same lookup; a value that is not an int is ignored.
        /// </summary>
        static void BorderWidthChanged(BindableObject d, object oldValue, object newValue)
        {
            if (d is ContentButton uButton && newValue is int value)
            {
                uButton.uxButton.BorderWidth = value;
            }
        }
        /// <summary>
        /// Same lookup, forwarding the new corner radius.
        /// </summary>
        static void CornerRadiusChanged(BindableObject d, object oldValue, object newValue)
        {
            if (d is ContentButton uButton && newValue is int value)
            {
                uButton.uxButton.CornerRadius = value;
            }
        }
    }
}
