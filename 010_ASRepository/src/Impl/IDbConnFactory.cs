/*
 * Declares a factory that returns a DbConnection for the chosen eDatabase target.
 */
using System.Data.Common;

namespace ASRepository.Impl
{
    public interface IDbConnFactory
    {
        DbConnection CreateConnection(eDatabase target);
    }
}
