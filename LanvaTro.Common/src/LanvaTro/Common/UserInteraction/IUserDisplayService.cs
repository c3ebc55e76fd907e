/*
 * Declares a yes/no confirmation and an error display, each given a parent view model.
 */
using System;

namespace LanvaTro.Common.UserInteraction
{
    public interface IUserDisplayService
    {
        bool AreYouSure(object parentViewModel, string message);
        void ShowError(object parentViewModel, string Message, Exception ex);
    }
}
