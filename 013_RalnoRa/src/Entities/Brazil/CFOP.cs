/*
 * Describes a CFOP code and derives its direction and scope from the code's numeric range. Both
 * are recomputed on every read, so changing Code changes them at once.
 */
namespace RalnoRa.Entities.Brazil
{
    public class CFOP
    {
        public int Code { get; set; }
        public string Description { get; set; } = string.Empty;
        public bool IsNFe { get; set; }
        public bool IsCommunication { get; set; }
        public bool IsTransport { get; set; }
        public bool IsReturn { get; set; }
        public bool IsDevolution { get; set; }
        public bool IsCancellation { get; set; }
        public bool IsShipment { get; set; }

        public FuelIndicator FuelOperation { get; set; }

        public DirectionType Direction => GetDirectionType();

        public OperationScope Scope => GetOperationScope();
        public string FullDescription => $"{Code} - {Description}";

        #region Métodos privados

        /// <summary>
        /// 1000–3999 is inbound and 5000–7999 is outbound. Anything else, including 4000–4999, is
        /// Undefined. For example, 5102 gives Outbound.
        /// </summary>
        private DirectionType GetDirectionType()
        {
            return Code switch
            {
                < 4000 and >= 1000 => DirectionType.Inbound,
                < 8000 and >= 5000 => DirectionType.Outbound,
                _ => DirectionType.Undefined
            };
        }

        /// <summary>
        /// The thousands digit decides: 2 or 6 is interstate, 3 or 7 is abroad, and any other code
        /// is State. For example, 6102 gives Interstate, 1102 gives State, and an out-of-range 9000
        /// also falls to State.
        /// </summary>
        private OperationScope GetOperationScope()
        {
            return Code switch
            {
                < 3000 and >= 2000 => OperationScope.Interstate,
                < 4000 and >= 3000 => OperationScope.Abroad,
                < 7000 and >= 6000 => OperationScope.Interstate,
                < 8000 and >= 7000 => OperationScope.Abroad,
                _ => OperationScope.State
            };
        }

        #endregion Métodos privados

        #region Tipos internos

        public enum DirectionType
        {
            Undefined,
            Inbound,
            Outbound
        }

        public enum FuelIndicator
        {
            NotFuel = 0,
            FuelWithoutTransport = 1,
            FuelWithTransport = 2
        }

        public enum OperationScope
        {
            State,
            Interstate,
            Abroad
        }

        #endregion Tipos internos
    }
}
