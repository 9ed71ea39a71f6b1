/*
 * Quarantine areas, numbered Inbox 0, Outbox 1, DocumentQueue 2.
 */
namespace GartaRix.Domain;

public enum QuarantineTypes
{
    Inbox,
    Outbox,
    DocumentQueue,
}
