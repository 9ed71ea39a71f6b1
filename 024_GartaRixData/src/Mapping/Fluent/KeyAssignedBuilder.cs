/*
 * Chainable builder call that records the key as assigned by trigger.
 */
namespace GartaRix.Data.Mapping.Fluent;

public class KeyAssignedBuilder
{

    internal bool _isAssignedByTrigger;

    public KeyAssignedBuilder AssignedByTrigger()
    {
        _isAssignedByTrigger = true;
        return this;
    }
}
