using System;
using System.Collections.Generic;

namespace ManagementTools.Classes
{
    /// <summary>
    /// Orders texts so that runs of digits compare by their number ("2" before "10").
    /// </summary>
    public class AlphaNumericComparer<T> : IComparer<T>
    {
        private readonly bool _ignoreCase;

        public AlphaNumericComparer(bool ignoreCase)
        {
            _ignoreCase = ignoreCase;
        }

        public int Compare(T x, T y)
        {
            string a = x == null ? string.Empty : x.ToString();
            string b = y == null ? string.Empty : y.ToString();
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i, sj = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    string na = a.Substring(si, i - si).TrimStart('0');
                    string nb = b.Substring(sj, j - sj).TrimStart('0');
                    if (na.Length != nb.Length)
                        return na.Length.CompareTo(nb.Length);
                    int c = string.CompareOrdinal(na, nb);
                    if (c != 0)
                        return c;
                }
                else
                {
                    int c = string.Compare(a[i].ToString(), b[j].ToString(), _ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
                    if (c != 0)
                        return c;
                    i++;
                    j++;
                }
            }
            return (a.Length - i).CompareTo(b.Length - j);
        }
    }
}
