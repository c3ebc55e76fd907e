/*
 * Tracks a stack of BusyHelper activities and exposes the newest one's text, cancel option and
 * outcome-based colours as bindable properties. SetHelper adds a helper to the end or moves it
 * there, and RemoveHelper drops it. Both replace the Helpers list under a shared lock. The derived
 * properties read the last entry, so the most recently set helper decides what is shown. A
 * helper's own property changes are forwarded as change notifications for those derived
 * properties, but only while it is the last one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using LanvaTro.Common.ChangeTracking;
using System.Drawing;

namespace LanvaTro.Common.XamarinForms.Models
{
    public class BusyModel : PropertyChangedBase
    {
        /// <summary>
        /// Guards the copy-modify-assign of Helpers so two concurrent SetHelper or RemoveHelper
        /// calls cannot copy the same list and lose one another's change.
        /// </summary>
        private object _lockObj = new object();

        /// <summary>
        /// Null when the list is empty, just as ShowCancelButton falls back to false.
        /// </summary>
        public string BusyText => GetAndSubscribeTo(() => Helpers).LastOrDefault()?.BusyText;

        public bool ShowCancelButton => GetAndSubscribeTo(() => Helpers).LastOrDefault()?.ShowCancelButton ?? false;

        /// <summary>
        /// Replaced as a whole on every change rather than edited in place, so readers never hold a
        /// list that is being modified.
        /// </summary>
        public ReadOnlyCollection<BusyHelper> Helpers 
        { 
            get => Get(() => new List<BusyHelper>().AsReadOnly());
            set => Set(value);
        }

        public bool IsBusy => GetAndSubscribeTo(() => Helpers).Any();

        public bool IsNotBusy => !GetAndSubscribeTo(() => IsBusy);

        public Color DefaultBackgroundColor
        {
            get => Get(() => Color.White);
            set
            {
                // Values for which IsNull() holds are ignored, which keeps the previous or default
                // colour; the other colour setters follow the same rule.
                if (value.IsNull())
                    return;

                Set(value);
            }

        }

        public Color SuccessBackgroundColor
        {
            get => Get(() => Color.DarkGreen);
            set
            {
                if (value.IsNull())
                    return;

                Set(value);
            }

        }

        public Color FailBackgroundColor
        {
            get => Get(() => Color.DarkRed);
            set
            {
                if (value.IsNull())
                    return;

                Set(value);
            }

        }


        public Color DefaultTextColor
        {
            get => Get(() => Color.Black);
            set
            {
                if (value.IsNull())
                    return;

                Set(value);
            }

        }

        public Color SuccessTextColor
        {
            get => Get(() => Color.White);
            set
            {
                if (value.IsNull())
                    return;

                Set(value);
            }

        }

        public Color FailTextColor
        {
            get => Get(() => Color.White);
            set
            {
                if (value.IsNull())
                    return;

                Set(value);
            }

        }

        public Color BackgroundColor
        {
            get
            {
                // Fail and Success pick their own colours, while any other state or an empty list
                // falls back to the default. For example, a failed last helper gives DarkRed
                // unless FailBackgroundColor was changed.
                BusyHelper lastHelper = GetAndSubscribeTo(() => Helpers).LastOrDefault();
                if (lastHelper.IsNotNull())
                {
                    if (lastHelper.ActivityState == ActivityState.Fail)
                        return FailBackgroundColor;

                    if (lastHelper.ActivityState == ActivityState.Success)
                        return SuccessBackgroundColor;
                }

                return DefaultBackgroundColor;
            }
        }

        public Color TextColor
        {
            get
            {
                BusyHelper lastHelper = GetAndSubscribeTo(() => Helpers).LastOrDefault();
                if (lastHelper.IsNotNull())
                {
                    if (lastHelper.ActivityState == ActivityState.Fail)
                        return FailTextColor;

                    if (lastHelper.ActivityState == ActivityState.Success)
                        return SuccessTextColor;
                }


                return DefaultTextColor;
            }
        }

        public void RemoveHelper(BusyHelper helper)
        {
            Console.WriteLine("Obtaining Lock in RemoveHelper");
            lock (_lockObj)
            {
                Console.WriteLine("Have the Lock in RemoveHelper. Removing BusyHelper from newList.");

                // Detached first so that a removed helper's later changes no longer reach this
                // model.
                helper.PropertyChanged -= Helper_PropertyChanged;

                var newList = Helpers.ToList();
                // Removes only the first match; an unknown helper leaves the contents unchanged,
                // though the list is still reassigned.
                newList.Remove(helper);
                Helpers = newList.AsReadOnly();
            }
        }

        public void SetHelper(BusyHelper helper)
        {
            lock (_lockObj)
            {
                // Removing before adding keeps a single handler attachment when the same helper is
                // set again.
                helper.PropertyChanged -= Helper_PropertyChanged;
                helper.PropertyChanged += Helper_PropertyChanged;

                var newList = Helpers.ToList();
                // Remove then Add moves an existing helper to the end: with [A, B], SetHelper(A)
                // gives [B, A], making A the displayed one.
                newList.Remove(helper);
                newList.Add(helper);
                Helpers = newList.AsReadOnly();
            }
        }

        private void Helper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes from helpers that are not last are ignored, because the display properties
            // reflect only the newest one.
            if (sender.Equals(Helpers.LastOrDefault()))
            {
                if (e.PropertyName.Equals(nameof(BusyHelper.BusyText)) ||
                    e.PropertyName.Equals(nameof(BusyHelper.ActivityState)) ||
                    e.PropertyName.Equals(nameof(BusyHelper.ShowCancelButton)))
                {
                    // A helper's own changes never alter the list, so IsBusy stays as it is and
                    // only the display properties are raised.
                    NotifyOfPropertyChanged(nameof(BusyText));
                    NotifyOfPropertyChanged(nameof(BackgroundColor));
                    NotifyOfPropertyChanged(nameof(TextColor));
                    NotifyOfPropertyChanged(nameof(ShowCancelButton));
                }
                
            }
        }
    }
}
