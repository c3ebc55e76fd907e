/*
 * Swaps the page's padding and control template as the device rotates. OnAppearing subscribes to
 * DeviceInfoManager's orientation event and applies the current orientation at once.
 * OnDisappearing unsubscribes. Each change goes through OnOrientationChanged, which reads the
 * bindable properties below. It first restores the padding captured on the first change, then lays
 * the orientation's own padding and template over it. OnChildAdded passes the page's
 * BindingContext down to children that have none.
 */
using System;
using Xamarin.Forms;

namespace LanvaTro.Common.XamarinForms.Controls
{
    public class OrientationContentPage : ContentPage
    {

        /// <summary>
        /// The templates default to null and the paddings to an all-zero Thickness.
        /// OnOrientationChanged treats either default as "not set" and leaves the current value in
        /// place.
        /// </summary>
        public static readonly BindableProperty LandscapeControlTemplateProperty = BindableProperty.CreateAttached("LandscapeControlTemplate", typeof(ControlTemplate), typeof(OrientationContentPage), null, BindingMode.OneWay);
        public static readonly BindableProperty LandscapeLeftControlTemplateProperty = BindableProperty.CreateAttached("LandscapeLeftControlTemplate", typeof(ControlTemplate), typeof(OrientationContentPage), null, BindingMode.OneWay);
        public static readonly BindableProperty LandscapeRightControlTemplateProperty = BindableProperty.CreateAttached("LandscapeRightControlTemplate", typeof(ControlTemplate), typeof(OrientationContentPage), null, BindingMode.OneWay);
        public static readonly BindableProperty PaddingLandscapeLeftProperty = BindableProperty.CreateAttached("PaddingLandscapeLeft", typeof(Thickness), typeof(OrientationContentPage), default(Thickness), BindingMode.OneWay);
        public static readonly BindableProperty PaddingLandscapeRightProperty = BindableProperty.CreateAttached("PaddingLandscapeRight", typeof(Thickness), typeof(OrientationContentPage), default(Thickness), BindingMode.OneWay);
        public static readonly BindableProperty PaddingPortraitProperty = BindableProperty.CreateAttached("PaddingPortrait", typeof(Thickness), typeof(OrientationContentPage), default(Thickness), BindingMode.OneWay);
        public static readonly BindableProperty PortraitControlTemplateProperty = BindableProperty.CreateAttached("PortraitControlTemplate", typeof(ControlTemplate), typeof(OrientationContentPage), null, BindingMode.OneWay);
        /// <summary>
        /// Starts at the enum's default value, so the first real orientation always differs from it
        /// and gets applied.
        /// </summary>
        private DeviceOrientation _currentOrientation;
        /// <summary>
        /// Holds the page's Padding as it was before any orientation padding was applied, so each
        /// change can start from that base; null until the first change that reaches the padding
        /// logic.
        /// </summary>
        private Thickness? _originalPadding;

        public OrientationContentPage()
        {
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing keeps a page that is no longer shown from changing its layout on
            // rotation.
            DeviceInfoManager.OnOrientationChanged -= DeviceInfoManager_OnOrientationChanged;
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            DeviceInfoManager.OnOrientationChanged += DeviceInfoManager_OnOrientationChanged;
            // Subscribing first and then applying the current orientation lays out the page
            // correctly before any rotation event arrives.
            OnOrientationChanged(DeviceInfoManager.Orientation);
            base.OnAppearing();
        }

        private void DeviceInfoManager_OnOrientationChanged(object sender, DeviceOrientation deviceOrientation)
        {
            OnOrientationChanged(deviceOrientation);
        }

        public ControlTemplate LandscapeControlTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(LandscapeControlTemplateProperty);
            }
            set
            {
                SetValue(LandscapeControlTemplateProperty, value);
            }
        }
        public ControlTemplate LandscapeLeftControlTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(LandscapeLeftControlTemplateProperty);
            }
            set
            {
                SetValue(LandscapeLeftControlTemplateProperty, value);
            }
        }
        public ControlTemplate LandscapeRightControlTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(LandscapeRightControlTemplateProperty);
            }
            set
            {
                SetValue(LandscapeRightControlTemplateProperty, value);
            }
        }
        public Thickness PaddingLandscapeLeft
        {
            get
            {
                return (Thickness)GetValue(PaddingLandscapeLeftProperty);
            }
            set
            {
                SetValue(PaddingLandscapeLeftProperty, value);
            }
        }
        public Thickness PaddingLandscapeRight
        {
            get
            {
                return (Thickness)GetValue(PaddingLandscapeRightProperty);
            }
            set
            {
                SetValue(PaddingLandscapeRightProperty, value);
            }
        }
        public Thickness PaddingPortrait
        {
            get
            {
                return (Thickness)GetValue(PaddingPortraitProperty);
            }
            set
            {
                SetValue(PaddingPortraitProperty, value);
            }
        }
        public ControlTemplate PortraitControlTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(PortraitControlTemplateProperty);
            }
            set
            {
                SetValue(PortraitControlTemplateProperty, value);
            }
        }

        /// <summary>
        /// Runs base first so the child is attached, then gives it the page's context only if the
        /// page has one and the child does not; a child's own context is never overwritten.
        /// </summary>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (BindingContext.IsNotNull() && child.BindingContext.IsNull())
                child.BindingContext = BindingContext;
        }

        /// <summary>
        /// Ignores repeats and the default orientation value. Moving between Portrait and
        /// PortraitUpsideDown only records the new value and keeps padding and template as they
        /// are. Every other change rebuilds the layout from the original padding.
        /// </summary>
        protected virtual void OnOrientationChanged(DeviceOrientation newOrientation)
        {
            if (_currentOrientation == newOrientation || newOrientation == default(DeviceOrientation))
                return;
            if (_currentOrientation.ToString().StartsWith("Portrait") && newOrientation.ToString().StartsWith("Portrait"))
            {
                _currentOrientation = newOrientation;
            }
            else
            {
                _currentOrientation = newOrientation;
                // The first change captures Padding; later changes reset to it. So an orientation
                // with no padding of its own falls back to the original. Example: original 10,
                // PaddingLandscapeLeft 20, PaddingLandscapeRight unset. Rotating to LandscapeLeft
                // gives 20, and then rotating to LandscapeRight restores 10.
                if (!_originalPadding.HasValue)
                    _originalPadding = Padding;
                else
                    Padding = _originalPadding.Value;
                if (newOrientation == DeviceOrientation.LandscapeLeft)
                {
                    // Thickness.IsEmpty is true when all four sides are zero, so an explicit zero
                    // padding cannot be chosen here and reads as unset.
                    if (!PaddingLandscapeLeft.IsEmpty)
                        Padding = PaddingLandscapeLeft;
                    // The side-specific template wins, and LandscapeControlTemplate is the shared
                    // fallback for both landscape sides; if neither is set, the current template
                    // stays.
                    if (LandscapeLeftControlTemplate != null)
                        ControlTemplate = LandscapeLeftControlTemplate;
                    else if (LandscapeControlTemplate != null)
                        ControlTemplate = LandscapeControlTemplate;
                }
                else if (newOrientation == DeviceOrientation.LandscapeRight)
                {
                    if (!PaddingLandscapeRight.IsEmpty)
                        Padding = PaddingLandscapeRight;
                    if (LandscapeRightControlTemplate != null)
                        ControlTemplate = LandscapeRightControlTemplate;
                    else if (LandscapeControlTemplate != null)
                        ControlTemplate = LandscapeControlTemplate;
                }
                else if (newOrientation == DeviceOrientation.Portrait || newOrientation == DeviceOrientation.PortraitUpsideDown)
                {
                    // When PortraitControlTemplate is null the method returns early and whatever
                    // ControlTemplate is already set remains in use.
                    if (!PaddingPortrait.IsEmpty)
                        Padding = PaddingPortrait;
                    if (PortraitControlTemplate == null)
                        return;
                    ControlTemplate = PortraitControlTemplate;
                }
            }
        }
    }
}
