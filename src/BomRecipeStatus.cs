/*
 * Names the states a BOM recipe can hold, each with a fixed integer value.
 */
namespace MeldeRo.Traces.Core;

public enum BomRecipeStatus
{
    Draft = 0,
    Committed = 1,
    Approved = 2,
    Deleted = 999,
}
