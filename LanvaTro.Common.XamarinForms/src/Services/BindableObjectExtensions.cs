/*
 * Reads the binding that is set on a bindable property, which Xamarin.Forms keeps in the property's
 * internal context; null when the property is not bound.
 */
using System.Reflection;
using Xamarin.Forms;

namespace LanvaTro.Common.XamarinForms.Services
{
    public static class BindableObjectExtensions
    {
        private static readonly MethodInfo _getContext = typeof(BindableObject).GetMethod("GetContext", BindingFlags.Instance | BindingFlags.NonPublic);

        public static Binding GetBinding(this BindableObject self, BindableProperty property)
        {
            var context = _getContext.Invoke(self, new object[] { property });
            return context?.GetType().GetField("Binding").GetValue(context) as Binding;
        }
    }
}
