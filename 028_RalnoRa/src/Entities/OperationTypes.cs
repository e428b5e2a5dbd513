/*
 * Operations on a record: create, update, delete, close and reopen, numbered 0 to 4.
 */
namespace RalnoRa.Entities
{
    public enum OperationTypes
    {
        create,
        update,
        delete,
        close,
        reopen
    }
}
