namespace Melrovio.DallaTra.Enum
{
    /// <summary>
    /// Enums shared by the models, the services and the controllers.
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Status of an API envelope.
        /// </summary>
        public enum StatusResponse
        {
            Error = 0,
            Ok = 1,
            Warning = 2,
            Info = 3
        }

        /// <summary>
        /// How a form attribute gets its value: typed in, from an element reference, or from a
        /// table lookup.
        /// </summary>
        public enum TypeAttribute
        {
            Value,
            Reference,
            TabelaLookup
        }

        /// <summary>
        /// The integer kept in an event's status attribute.
        /// </summary>
        public enum EnumStatusEvent
        {
            Nothing = 0,
            PontoInicial = 1,
            NaoTratado = 2,
            Unplanned = 3,
            OPENED = 4,
            CREATED = 5,
            POINTED_UPDATE = 6,
            POINTED_DELETE = 7,
            DETAILED = 8,
            DETAILED_UPDATE = 9
        }
    }
}
