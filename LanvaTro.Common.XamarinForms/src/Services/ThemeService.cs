/*
 * Switches colour themes by swapping ResourceDictionary types in the application's merged
 * resources and stores the choice in Preferences. Initialize must run first: it stores the dark
 * and light defaults, resolves the current theme from the stored setting or the OS appearance, and
 * applies it. An enum value X maps by name to a ResourceDictionary type called XTheme in any
 * loaded assembly.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Linq;
using System.Collections.Generic;
using System;

namespace LanvaTro.Common.XamarinForms.Services
{
    public class ThemeService<TThemeEnum> : IThemeService<TThemeEnum> where TThemeEnum : Enum
    {
        private const string THEME_SETTING_KEY = "SelectedTheme";

        private TThemeEnum _defaultSystemDarkTheme;
        private TThemeEnum _defaultSystemLightTheme;

        public void ChangeTheme(TThemeEnum theme)
        {
            ICollection<ResourceDictionary> mergedDictionaries = Application.Current.Resources.MergedDictionaries;

            if (mergedDictionaries != null)
            {
                // Names of all enum values, used below to recognise any existing theme dictionary.
                var themeNames = typeof(TThemeEnum).GetEnumValues().OfType<TThemeEnum>().Select(x => x.ToString());

                // Saved before the dictionary type is looked up, so a theme without a matching
                // type is still remembered.
                Preferences.Set(THEME_SETTING_KEY, theme.ToString());

                // For example, theme Dark looks for the first ResourceDictionary type named
                // "DarkTheme". When none exists, the resources are left unchanged.
                var typeToAdd = AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes())
                    .Where(t => typeof(ResourceDictionary).IsAssignableFrom(t) && t.Name.Equals($"{theme}Theme"))
                    .FirstOrDefault();

                if (typeToAdd.IsNotNull())
                {

                    // ToList copies the candidates so the collection can be changed inside the
                    // loop. A candidate is removed only if its source ends with "{name}Theme.xaml"
                    // or, when it has no Source, its type is named "{name}Theme".
                    foreach (var resourceDict in mergedDictionaries.Where(x => x.Source?.OriginalString?.Contains("Theme") == true || x.GetType().ToString().EndsWith("Theme")).ToList())
                    {
                        if (themeNames.Select(tn => resourceDict.Source?.OriginalString.EndsWith($"{tn}Theme.xaml") ?? resourceDict.GetType().Name == $"{tn}Theme").Any(y => y))
                        {
                            mergedDictionaries.Remove(resourceDict);
                        }
                    }
                    mergedDictionaries.Add(Activator.CreateInstance(typeToAdd) as ResourceDictionary);
                }
            }
        }

        public TThemeEnum CurrentTheme()
        {
            // With nothing stored, the OS appearance decides: Dark gives the dark default, and any
            // other value gives the light default.
            if (!Preferences.ContainsKey(THEME_SETTING_KEY))
            {
                // The theme isn't stored.
                return Application.Current.RequestedTheme == OSAppTheme.Dark ? _defaultSystemDarkTheme : _defaultSystemLightTheme;
            }

            // Enum.Parse throws if the stored name no longer matches a value of TThemeEnum.
            return (TThemeEnum)Enum.Parse(typeof(TThemeEnum), Preferences.Get(THEME_SETTING_KEY, _defaultSystemLightTheme.ToString()));
        }

        public IThemeService<TThemeEnum> Initialize(TThemeEnum defaultSystemDarkTheme, TThemeEnum defaultSystemLightTheme)
        {
            _defaultSystemLightTheme = defaultSystemLightTheme;
            _defaultSystemDarkTheme = defaultSystemDarkTheme;
            var theme = CurrentTheme();
            ChangeTheme(theme);
            return this;
        }
    }
}
