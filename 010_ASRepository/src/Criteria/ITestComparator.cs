/*
 * Declares a read-only predicate that tests whether a T value matches.
 */
using System;
using ASRepository.Impl;
namespace ASRepository.Criteria
{
    #region Framework

    public interface ITestComparator<T>
    {
        Func<T, bool> predicate { get; }
    }
    #endregion

}
