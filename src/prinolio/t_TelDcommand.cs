namespace PrinoLio
{
    // One row of the table of acknowledgements to Tel_D commands
    public class t_TelDcommand
    {
        // the commands the table holds, valued as in PrinoLio.TELDcommandEnum
        public enum Tel_DCommand
        {
            /// <summary>
            /// Each member takes its number from TELDcommandEnum, so a cast between the two enums
            /// keeps the value. A command added to one enum needs adding to the other.
            /// </summary>
            TELD_COMMAND_INITIALIZE = PrinoLio.TELDcommandEnum.TELD_COMMAND_INITIALIZE,
            TELD_COMMAND_SCAN_NETWORK = PrinoLio.TELDcommandEnum.TELD_COMMAND_SCAN_NETWORK,
            TELD_COMMAND_JOIN_NETWORK = PrinoLio.TELDcommandEnum.TELD_COMMAND_JOIN_NETWORK,
            TELD_COMMAND_LEAVE_NETWORK = PrinoLio.TELDcommandEnum.TELD_COMMAND_LEAVE_NETWORK,
            TELD_COMMAND_TRANSMIT_PACKET = PrinoLio.TELDcommandEnum.TELD_COMMAND_TRANSMIT_PACKET,
            TELD_COMMAND_READ_DATA = PrinoLio.TELDcommandEnum.TELD_COMMAND_READ_DATA,
            TELD_COMMAND_READ_STATUS = PrinoLio.TELDcommandEnum.TELD_COMMAND_READ_STATUS,
            TELD_COMMAND_READ_NETWORK_STATUS = PrinoLio.TELDcommandEnum.TELD_COMMAND_READ_NETWORK_STATUS,
            TELD_COMMAND_READ_REVISION = PrinoLio.TELDcommandEnum.TELD_COMMAND_READ_REVISION,
            TELD_COMMAND_SET_INTERRUPT_FLAGS = PrinoLio.TELDcommandEnum.TELD_COMMAND_SET_INTERRUPT_FLAGS,
            TELD_COMMAND_NETWORK_MAC_IDS = PrinoLio.TELDcommandEnum.TELD_COMMAND_NETWORK_MAC_IDS,
            TELD_COMMAND_SET_SECURITY_MODE = PrinoLio.TELDcommandEnum.TELD_COMMAND_SET_SECURITY_MODE
        };

        public Tel_DCommand eTelDcommand;
        public byte byAckValue;
        /// <summary>
        /// Being a byte, this is at most 255. The 255-entry Payload therefore always has room for
        /// byRxLength bytes.
        /// </summary>
        public byte byRxLength;
        public byte byAckRsn;
        public byte byStatus;
        public byte byCRC1;
        public byte byCRC2;
        // the message sent after the status when byRxLength is over 5, one byte for each of byRxLength
        public byte[] Payload = new byte[byte.MaxValue];
    }
}
