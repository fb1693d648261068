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
                string str = parameters[i] as string;
                object obj2 = parameters[i + 1];
                // Each pass works on the already-replaced text, so a later token can match inside
                // an earlier value.
                text = text.Replace(str, string.Format(formatProvider, "{0}", new object[] { obj2 }));
            }
            return text;
        }
    }
}
