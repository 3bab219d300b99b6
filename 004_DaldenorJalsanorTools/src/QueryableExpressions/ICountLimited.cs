/*
 * A single read-write int, Limit; nothing here bounds or checks it.
 */
namespace Daldenor.Jalsanor.Tools.QueryableExpressions
{
    public interface ICountLimited
    {
        int Limit { get; set; }
    }
}
