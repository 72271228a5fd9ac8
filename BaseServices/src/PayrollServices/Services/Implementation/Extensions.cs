/*
 * Runs the action on each item of any sequence, in enumeration order, with no return value.
 */
using System;
using System.Collections.Generic;

namespace PayrollServices.Services.Implementation
{
    public static class Extensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            foreach (T item in enumeration)
            {
                action(item);
            }
        }
    }
}
