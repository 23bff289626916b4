/*
 * Picks how ExecuteBatch runs an item and what its Result holds.
 */
namespace FENTATRO.FrameworkV2.DataLayer
{
    public enum ExecuteTypes
    {
        ExecuteNonQuery,
        ExecuteReader,
        ExecuteDataSet,
        ExecuteScalar
    }
}
