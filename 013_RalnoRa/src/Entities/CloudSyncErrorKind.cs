/*
 * Only None is numbered; UnsupportedMessage and Unknown take implicit values 1 and 2.
 */
namespace RalnoRa.Entities
{
    public enum CloudSyncErrorKind
    {
        None = 0,
        UnsupportedMessage,
        Unknown
    }
}
