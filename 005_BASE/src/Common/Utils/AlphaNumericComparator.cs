/*
 * Orders strings for natural sorting by walking both strings in step. When both stand at a digit
 * it takes a run of digits from each, otherwise a run of non-digits from each, and it returns at
 * the first pair of runs that differ. The static Compare does the work; Instance and the explicit
 * interface method let it be passed where an IComparer<string> is needed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Daldevel.Utils
{
    /// <summary>
    /// Natural order of names: runs of digits compare by their value ("Server2" before "Server10"), the rest as text
    /// in the current culture, case ignored.
    /// </summary>
    public class AlphaNumericComparator : IComparer<string>
    {
        public static readonly AlphaNumericComparator Instance = new AlphaNumericComparator();

        public static int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            // A null sorts before any string; two nulls were already equal through the reference
            // check.
            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            int i = 0;
            int j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int startX = i;
                    int startY = j;
                    while (i < x.Length && char.IsDigit(x[i]))
                    {
                        i++;
                    }

                    while (j < y.Length && char.IsDigit(y[j]))
                    {
                        j++;
                    }

                    // Leading zeros are dropped so the longer digit string is the larger number,
                    // with no parsing and no overflow. For "2" against "10" the lengths 1 and 2
                    // give -1. "007" and "7" both become "7", so "a007" and "a7" compare as 0.
                    string digitsX = x.Substring(startX, i - startX).TrimStart('0');
                    string digitsY = y.Substring(startY, j - startY).TrimStart('0');
                    int result = digitsX.Length != digitsY.Length
                        ? digitsX.Length.CompareTo(digitsY.Length)
                        : string.CompareOrdinal(digitsX, digitsY);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    // At least one side stands at a non-digit, so at least one index moves and the
                    // loop always progresses. The side at a digit yields an empty run, so "1abc"
                    // sorts before "abc".
                    int startX = i;
                    int startY = j;
                    while (i < x.Length && !char.IsDigit(x[i]))
                    {
                        i++;
                    }

                    while (j < y.Length && !char.IsDigit(y[j]))
                    {
                        j++;
                    }

                    int result = string.Compare(x.Substring(startX, i - startX), y.Substring(startY, j - startY), CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
                    if (result != 0)
                    {
                        return result;
                    }
                }
            }

            // The side with characters left over is larger: "abc" against "abc1" gives
            // 0.CompareTo(1) = -1.
            return (x.Length - i).CompareTo(y.Length - j);
        }

        int IComparer<string>.Compare(string x, string y)
        {
            return Compare(x, y);
        }
    }
}
