/*
 * Names the four aggregate operations a query can apply: Max, Min, Average and Sum.
 */
namespace GartaRix.Data;

public enum AggregateFunction
{
    Max,
    Min,
    Average, Sum
}
