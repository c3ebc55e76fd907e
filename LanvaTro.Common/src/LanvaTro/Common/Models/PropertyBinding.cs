/*
 * Pairs a change-notifying object with the names of its properties to subscribe to.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;


namespace LanvaTro.Common.Models
{
    public class PropertyBinding
    {
        public PropertyBinding(INotifyPropertyChanged targetObj, params string[] targetProperties)
        {
            TargetObj = targetObj;
            // Duplicates are dropped while keeping first-seen order, so (A, B, A) gives [A, B].
            SubscribeProperties = targetProperties.Distinct().ToList().AsReadOnly();
        }

        public INotifyPropertyChanged TargetObj { get; }

        public ReadOnlyCollection<string> SubscribeProperties { get; protected set; }
    }
}
