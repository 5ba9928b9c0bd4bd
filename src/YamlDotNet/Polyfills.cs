/*
 * Supplies helpers for YamlDotNet on .NET Framework 4.8. The culture adapter keeps a base
 * culture's name but answers format requests from another provider. The string extensions add char
 * overloads of Contains, StartsWith and EndsWith, which that framework's string type lacks.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace YamlDotNet
{
    internal sealed class CultureInfoAdapter : CultureInfo
    {
        private readonly IFormatProvider provider;

        public CultureInfoAdapter(CultureInfo baseCulture, IFormatProvider provider) : base(baseCulture.Name)
        {
            this.provider = provider;
        }

        /// <summary>
        /// Callers that request formats through GetFormat get the supplied provider's answer.
        /// </summary>
        public override object GetFormat(Type formatType) => provider.GetFormat(formatType);
    }

    internal static class Polyfills
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool Contains(this string source, char c) => source.IndexOf(c) != -1;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool EndsWith(this string source, char c) => source.Length > 0 && source[source.Length - 1] == c;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool StartsWith(this string source, char c) => source.Length > 0 && source[0] == c;
    }

    internal static class PropertyInfoExtensions
    {
        /// <summary>
        /// The null index arguments read an ordinary, non-indexed property.
        /// </summary>
        public static object ReadValue(this PropertyInfo property, object target) => property.GetValue(target, null);
    }
}
