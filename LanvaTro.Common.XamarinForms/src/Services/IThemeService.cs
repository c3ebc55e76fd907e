/*
 * Contract for switching among themes of an enum type; Initialize takes dark and light defaults
 * and returns the service for chaining.
 */
using System;

namespace LanvaTro.Common.XamarinForms.Services
{
    public interface IThemeService<TThemeEnum>
        where TThemeEnum : Enum
    {
        IThemeService<TThemeEnum> Initialize(TThemeEnum defaultSystemDarkTheme, TThemeEnum defaultSystemLightTheme);
        void ChangeTheme(TThemeEnum theme);
        TThemeEnum CurrentTheme();

    }
}
