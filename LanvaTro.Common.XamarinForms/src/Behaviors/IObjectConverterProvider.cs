/*
 * Contract for converting a value to a target type, given a lazily fetched member and a service
 * provider.
 */
using System;
using System.Reflection;


namespace LanvaTro.Common.XamarinForms.Behaviors
{
#pragma warning disable
    internal interface IObjectConverterProvider
    {
        object Convert(object value, Type toType, Func<MemberInfo> minfoRetriever, IServiceProvider serviceProvider);
    }
    }
