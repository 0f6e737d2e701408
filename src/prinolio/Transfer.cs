namespace PrinoLio
{
    // One message from the board, as the read callback passes it up
    public class Transfer
    {
        public byte Command;
        public int Address;
        public int Length;
        /// <summary>
        /// Only one byte fits here; cBlockBuf is the array field.
        /// </summary>
        public byte Payload;
        public byte[] cBlockBuf;
    }
}
