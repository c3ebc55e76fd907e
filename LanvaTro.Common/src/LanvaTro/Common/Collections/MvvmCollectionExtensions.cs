/*
 * Turns any sequence into a new MvvmCollection holding a copy of its items, and returns null
 * instead when the source is null.
 */
using System;
using System.Collections.Generic;

namespace LanvaTro.Common.Collections
{
    public static class MvvmCollectionExtensions
    {
        public static MvvmCollection<T> ToMvvmCollection<T>(this IEnumerable<T> source)
        {
            if(!source.IsNull())
                return new MvvmCollection<T>(source);
            else
            {
                return null;
            }

        }
    }
}
