/*
 * Carries one interactive SiTef prompt to the command processor, along with its transaction, the
 * library's buffer, the field type and the size limits.
 */
using RalnoRa.Entities.Brazil.TEF.TefGeneric;

namespace RalnoRa.PosDevices.Brazil.Tef
{
    public class SiTefCommand : TefCommand
    {
        public SiTefCommand(Transaction transaction)
        {
            Transaction = transaction;
        }

        public Transaction Transaction { get; }
        public string SiTefBuffer { get; set; }
        public long FieldType { get; set; }
        public short MinBufferSize { get; set; }
        public short MaxBufferSize { get; set; }
    }
}
