/*
 * Swaps each token in text for its paired value, formatted with the given provider, one pair at a
 * time in order.
 */
namespace TxLocalization
{
    using System;

    public class TxLocalizationUtility
    {
        public static string ResourceStringFormatReplace(IFormatProvider formatProvider, string text, params object[] parameters)
        {
            for (int i = 0; i < parameters.Length; i += 2)
            {
                string key = parameters[i] as string;
                object value = parameters[i + 1];
                // Each pass works on the already-replaced text, so a later token can match inside
                // an earlier value.
                text = text.Replace(key, string.Format(formatProvider, "{0}", value));
            }
            return text;
        }
    }
}
