/*
 * Wraps a single input view in a templated frame that turns its placeholder into a fading title
 * and shows validation messages beneath it. The constructor hooks DescendantAdded so that the
 * first InputView placed inside becomes the tracked input. Its focus, text and placeholder events
 * drive SetTitleVisibility, which fades the placeholder out while fading the title and a
 * border-covering box in, and the reverse. Setting ValidationProperty subscribes to ErrorsChanged
 * on a binding context that implements INotifyDataErrorInfo and passes the collected messages to
 * SetErrors. SetErrors recolors the frame border and divider and sizes the error label.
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
	public partial class InputWrapper : ContentView
	{
		#region Attributes

		/// <summary>
		/// The one input wired by DescendantAdded; SetTitleVisibility writes its PlaceholderColor,
		/// so it must be assigned before that method runs.
		/// </summary>
		private InputView _inputView;
		/// <summary>
		/// Set once the first InputView is wired; later InputView descendants only reset the title
		/// styling and return, so event handlers are attached once.
		/// </summary>
		private bool _isConfigured = false;
		/// <summary>
		/// Placeholder color captured before any animation; its alpha is the fully visible end of
		/// the fade and the color restored when the title hides.
		/// </summary>
		private Color _originalPlaceholderColor;

		#endregion

		#region Properties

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

		public double ErrorFontSize
		{
			get { return (double)GetValue(ErrorFontSizeProperty); }
			set { SetValue(ErrorFontSizeProperty, value); }
		}

		public Color ErrorTextColor
		{
			get { return (Color)GetValue(ErrorTextColorProperty); }
			set { SetValue(ErrorTextColorProperty, value); }
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public Color TitleColor
		{
			get { return (Color)GetValue(TitleColorProperty); }
			set { SetValue(TitleColorProperty, value); }
		}

		public double TitleFontSize
		{
			get { return (double)GetValue(TitleFontSizeProperty); }
			set { SetValue(TitleFontSizeProperty, value); }
		}

		public string ValidationProperty
		{
			get { return (string)GetValue(ValidationPropertyProperty); }
			set { SetValue(ValidationPropertyProperty, value); }
		}

		#endregion

		#region Controls

		/// <summary>
		/// Each accessor looks its part up by name in the control template on every read rather
		/// than caching it.
		/// </summary>
		protected BoxView uxBorderCoverBox { get => (BoxView)GetTemplateChild("uxBorderCoverBox"); }
		protected ContentView uxContentView { get => (ContentView)GetTemplateChild("uxContentView"); }
		protected BoxView uxDivider { get => (BoxView)GetTemplateChild("uxDivider"); }
		protected Label uxErrorText { get => (Label)GetTemplateChild("uxErrorText"); }
		protected Frame uxOuterFrame { get => (Frame)GetTemplateChild("uxOuterFrame"); }
		protected Label uxTitle { get => (Label)GetTemplateChild("uxTitle"); }

		#endregion

		public InputWrapper()
		{
			InitializeComponent();

			// DescendantAdded fires for nested elements as well as direct children, so each
			// element is type-tested here.
			DescendantAdded += (sender, args) =>
			{
				//Coverage for Frame border on errors.
				if (args.Element is NumericEntry numericEntry)
				{
					// Reads the non-public instance field uxOuterFrame through reflection and
					// clears its border so it does not draw inside the wrapper's own frame.
					var outerFrame = (Frame)numericEntry.GetType().GetField("uxOuterFrame",
						System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(numericEntry);
					outerFrame.BorderColor = Color.Transparent;
				}

				if (args.Element is ComboBox combobox)
				{
					var outerFrame = (Frame)combobox.GetType().GetField("uxOuterFrame",
						System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(combobox);
					outerFrame.BorderColor = Color.Transparent;
				}

				var element = args.Element;

				if (element is InputView inputView)
				{
					// Title styling is reapplied and the title and cover box are hidden for every
					// InputView descendant, before the configured check.
					uxTitle.FontSize = TitleFontSize;
					uxTitle.TextColor = TitleColor;
					uxTitle.Opacity = 0;
					uxBorderCoverBox.Opacity = 0;

					if (_isConfigured)
						return;

					// The cover box sits over the frame's top edge behind the title, so it takes
					// the nearest opaque ancestor color to blend into the background.
					uxBorderCoverBox.BackgroundColor = GetAncestorBackgroundColor(this);

					_inputView = inputView;
					_originalPlaceholderColor = inputView.PlaceholderColor;

					// Focus shows the title; losing focus keeps it only while there is text.
					inputView.Focused += (s, ea) =>
					{
						SetTitleVisibility(inputView.Text.IsNotNullOrEmpty() || inputView.IsFocused);
					};

					inputView.Unfocused += (s, ea) =>
					{
						SetTitleVisibility(inputView.Text.IsNotNullOrEmpty());
					};

					// A non-empty Title wins and is also copied into the placeholder; otherwise
					// the title mirrors the input's existing placeholder.
					if (Title.IsNotNullOrEmpty())
					{
						uxTitle.Text = Title;
						inputView.Placeholder = Title;
					}
					else
					{
						uxTitle.Text = inputView.Placeholder;
					}

					uxTitle.SizeChanged += (s, a) =>
					{
						// Keeps the cover box as wide as the rendered title, so the gap it masks
						// in the border matches the title text.
						uxBorderCoverBox.WidthRequest = uxTitle.Width;
					};

					// Initial state: an input that already has text shows its title at once.
					SetTitleVisibility(inputView.Text.IsNotNullOrEmpty());

					inputView.PropertyChanged += (s, a) =>
					{
						if (a.PropertyName == nameof(inputView.Text))
						{
							SetTitleVisibility(inputView.Text.IsNotNullOrEmpty() || inputView.IsFocused);
						}
						else if (a.PropertyName == nameof(inputView.Placeholder))
						{
							// Later placeholder changes are mirrored into the title, replacing
							// text taken from Title.
							uxTitle.Text = inputView.Placeholder;
						}
					};

					_isConfigured = true;
				}
			};

			// The cover color is recomputed on each binding context change, but only after an
			// input has been wired.
			BindingContextChanged += (sender, args) =>
			{
				if (!_isConfigured)
					return;

				uxBorderCoverBox.BackgroundColor = GetAncestorBackgroundColor(this);
			};

			// Starts in the no-error state, with the default border color and a zero-height error
			// label and divider.
			SetErrors(new List<string>());
		}

		#region Static constructor methods

		public static readonly BindableProperty BorderColorProperty = BindableProperty.CreateAttached(
			nameof(BorderColor),
			typeof(Color),
			typeof(InputWrapper),
			defaultValue: Color.Black);

		public static readonly BindableProperty BorderErrorColorProperty = BindableProperty.CreateAttached(
			nameof(BorderErrorColor),
			typeof(Color),
			typeof(InputWrapper),
			defaultValue: Color.Orange);

		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached(
			nameof(CornerRadius),
			typeof(float),
			typeof(ComboBox),
			defaultValue: 2f,
			propertyChanged: CornerRadiusChanged);

		public static readonly BindableProperty ErrorFontSizeProperty = BindableProperty.CreateAttached(
			nameof(ErrorFontSize),
			typeof(double),
			typeof(InputWrapper),
			defaultValue: 10d);

		public static readonly BindableProperty ErrorTextColorProperty = BindableProperty.CreateAttached(
			nameof(ErrorTextColor),
			typeof(Color),
			typeof(InputWrapper),
			defaultValue: Color.Red);

		public static readonly BindableProperty TitleColorProperty = BindableProperty.CreateAttached(
			nameof(TitleColor),
			typeof(Color),
			typeof(InputWrapper),
			defaultValue: Color.DarkBlue);

		public static readonly BindableProperty TitleFontSizeProperty = BindableProperty.CreateAttached(
			nameof(TitleFontSize),
			typeof(double),
			typeof(InputWrapper),
			defaultValue: 14d);

		public static readonly BindableProperty TitleProperty = BindableProperty.CreateAttached(
			nameof(Title),
			typeof(string),
			typeof(InputWrapper),
			null);

		/// <summary>
		/// Changing this runs ValidateOnChanged, which does the subscription; the value may name
		/// several properties separated by commas.
		/// </summary>
		public static readonly BindableProperty ValidationPropertyProperty = BindableProperty.CreateAttached(
			nameof(ValidationProperty),
			typeof(string),
			typeof(InputWrapper),
			null,
			propertyChanged: ValidateOnChanged);

		#endregion

		#region Method overrides

		/// <summary>
		/// A non-empty list switches to error styling: messages are joined one per line,
		/// HeightRequest -1 returns the label to its measured height, and a divider 2 units high
		/// appears in the error color. An empty list collapses label and divider to zero height and
		/// restores BorderColor. For example, ["Required", "Too short"] shows two lines.
		/// </summary>
		public void SetErrors(List<string> errors)
		{
			// Color and size are read from the bindable properties on each call, so changes to
			// them take effect at the next SetErrors.
			uxErrorText.TextColor = ErrorTextColor;
			uxErrorText.FontSize = ErrorFontSize;

			if (errors.Any())
			{
				uxOuterFrame.BorderColor = BorderErrorColor;

				uxErrorText.Margin = new Thickness(4);
				uxErrorText.Text = string.Join(Environment.NewLine, errors);
				uxErrorText.HeightRequest = -1;

				uxDivider.IsVisible = true;
				uxDivider.HeightRequest = 2;
				uxDivider.BackgroundColor = BorderErrorColor;
			}
			else
			{
				uxOuterFrame.BorderColor = BorderColor;

				uxErrorText.Text = string.Empty;
				uxErrorText.Margin = new Thickness(0);
				uxErrorText.HeightRequest = 0;

				uxDivider.IsVisible = true;
				uxDivider.HeightRequest = 0;
			}
		}

		#endregion

		#region Static private methods

		/// <summary>
		/// Copies a float radius to the template frame; values of any other type are ignored.
		/// </summary>
		private static void CornerRadiusChanged(BindableObject d, object oldValue, object newValue)
		{
			if (d is InputWrapper wrapper && newValue is float newRadius)
			{
				wrapper.uxOuterFrame.CornerRadius = newRadius;
			}
		}

		private static void ValidateOnChanged(BindableObject d, object oldValue, object newValue)
		{
			if (d is InputWrapper target && newValue is string propertyName)
			{
				// Split on commas exactly as written, so "Name,Email" watches Name and Email.
				var props = propertyName.Split(',');

				var errorsChangedHandler = new EventHandler<DataErrorsChangedEventArgs>(
					(s, args) =>
					{
						// Events for properties outside the list are ignored; for a listed one,
						// errors of every listed property are gathered so messages for the others
						// stay shown.
						if (props.Contains(args.PropertyName))
						{
							if (target.BindingContext is INotifyDataErrorInfo ndei)
							{
								// OfType<string> keeps only string entries and drops other error
								// objects.
								var errors = props.SelectMany(x => ndei.GetErrors(x).OfType<string>()).ToList();
								target.SetErrors(errors);
							}
						}
					});

				// Each new context is subscribed and its current errors shown; removing before
				// adding keeps one view model from getting the same handler twice.
				target.BindingContextChanged += (s, args) =>
				{
					var contextViewModel = target.BindingContext;

					if (contextViewModel is INotifyDataErrorInfo ndei)
					{
						ndei.ErrorsChanged -= errorsChangedHandler;
						ndei.ErrorsChanged += errorsChangedHandler;

						var errors = props.SelectMany(x => ndei.GetErrors(x).OfType<string>()).ToList();
						target.SetErrors(errors);
					}
				};

				// Covers a context that was already set when ValidationProperty was assigned,
				// since BindingContextChanged does not fire for it.
				if (target.BindingContext.IsNotNull())
				{
					if (target.BindingContext is INotifyDataErrorInfo ndei)
					{
						ndei.ErrorsChanged -= errorsChangedHandler;
						ndei.ErrorsChanged += errorsChangedHandler;
					};
				}

				// Shows that context's current errors immediately.
				if (target.BindingContext is INotifyDataErrorInfo dataErrorInfo)
				{
					var errors = props.SelectMany(x => dataErrorInfo.GetErrors(x).OfType<string>()).ToList();
					target.SetErrors(errors);
				}
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Recurses up Parent links and returns the first VisualElement background that is neither
		/// Default nor Transparent. With no parent left, it tries the top page of the navigation
		/// stack, then the application's main page, and finally falls back to White.
		/// </summary>
		private Color GetAncestorBackgroundColor(Element inElement)
		{
			//get backcolor of parent control;

			if (inElement.Parent.IsNotNull())
			{
				if (inElement.Parent is VisualElement visual && visual.BackgroundColor != Color.Default && visual.BackgroundColor != Color.Transparent)
				{
					return visual.BackgroundColor;
				}
				else
				{
					return GetAncestorBackgroundColor(inElement.Parent);
				}
			}

			//From Popup
			var navigationPage = Navigation.NavigationStack.LastOrDefault();

			if (navigationPage != null && navigationPage.BackgroundColor != Color.Default && navigationPage.BackgroundColor != Color.Transparent)
			{
				return navigationPage.BackgroundColor;
			}

			//From main page
			if (Application.Current.MainPage.BackgroundColor != Color.Default && Application.Current.MainPage.BackgroundColor != Color.Transparent)
			{
				return Application.Current.MainPage.BackgroundColor;
			}

			return Color.White;
		}

		private void SetTitleVisibility(bool show)
		{
			// Animates the placeholder alpha in 16 ms steps over 500 ms. When showing the title it
			// runs from the original alpha to 0, and when hiding it runs the reverse. For example,
			// with alpha 0.6 and show true, it goes from 0.6 to 0. The finish callback sets the
			// exact end color: Transparent when shown, the captured color when hidden.
			new Animation(
			v => _inputView.PlaceholderColor = Color.FromRgba(
				_originalPlaceholderColor.R,
				_originalPlaceholderColor.G,
				_originalPlaceholderColor.B,
				v
			), (show ? _originalPlaceholderColor.A : 0), (show ? 0 : _originalPlaceholderColor.A)
			)
			.Commit(this, "PlaceholderColorAnimation", 16, 500, Easing.CubicInOut, (v, c) => _inputView.PlaceholderColor = (show ? Color.Transparent : _originalPlaceholderColor));

			// The fades start only when the title's opacity is not already at the target, so
			// repeated calls in the same state do not restart them.
			if (uxTitle.Opacity != (show ? 1 : 0))
			{
				uxTitle.FadeTo((show ? 1 : 0), 500, Easing.CubicInOut);
				uxBorderCoverBox.FadeTo((show ? 1 : 0), 500, Easing.CubicInOut);
			}
		}

		#endregion
	}
}
