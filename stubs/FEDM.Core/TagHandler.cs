// Stands in for FEIG's FEDM.Core SDK and a USB reader: the simulated ST25DV tags, 128 blocks of 4 bytes and passwords 0 to 3.
// No handler has a public field or property: edge-js serialises them.
using System;
using System.Linq;

namespace FEDM.Core.TagHandler
{
    /// <summary>
    /// Each handler owns 512 bytes of memory and reports through the reader's Answer, so it needs a
    /// connected reader and sets the last status. Block reads and writes beyond the memory give
    /// WrongAddress, and a failed read returns empty data. TransparentCommand serves ISO 15693 Read
    /// and Write Single Block from the same memory and encodes any failure in its response bytes,
    /// while its own return value is Ok. Every password starts as sixteen zero characters.
    /// </summary>
    public class TH_Base
    {
        private const uint BlockSize = 4;
        private readonly ReaderModule reader;
        private readonly byte[] memory = new byte[128 * BlockSize];

        internal TH_Base(ReaderModule reader)
        {
            this.reader = reader;
        }

        protected uint Answer(int status)
        {
            return (uint)reader.Answer(status);
        }

        private bool InMemory(uint firstDataBlock, uint noOfDataBlocks)
        {
            return ((ulong)firstDataBlock + noOfDataBlocks) * BlockSize <= (ulong)memory.Length;
        }

        public uint ReadMultipleBlocks(uint firstDataBlock, uint noOfDataBlocks, out uint blockSize, out byte[] data)
        {
            bool inMemory = InMemory(firstDataBlock, noOfDataBlocks);
            uint status = Answer(inMemory ? ReaderModule.Ok : ReaderModule.WrongAddress);
            blockSize = BlockSize;
            data = new byte[inMemory ? noOfDataBlocks * BlockSize : 0];
            if (inMemory)
            {
                Array.Copy(memory, firstDataBlock * BlockSize, data, 0, data.Length);
            }
            return status;
        }

        public uint WriteMultipleBlocks(uint firstDataBlock, uint noOfDataBlocks, uint blockSize, byte[] data)
        {
            bool inMemory = InMemory(firstDataBlock, noOfDataBlocks);
            uint status = Answer(inMemory ? ReaderModule.Ok : ReaderModule.WrongAddress);
            if (inMemory)
            {
                Array.Copy(data, 0, memory, firstDataBlock * BlockSize, noOfDataBlocks * BlockSize);
            }
            return status;
        }
    }

    public class TH_ISO15693 : TH_Base
    {
        internal TH_ISO15693(ReaderModule reader) : base(reader)
        {
        }

        // request: [flags, command, the 8-byte UID where flags has 0x20, block number, 4 data bytes for a write]
        public int TransparentCommand(byte mode, uint rspBitLen, uint cmdRspDelay, uint eofPulseDelay, uint multGrids, byte[] reqData, out byte[] rspData)
        {
            int block = (reqData[0] & 0x20) != 0 ? 10 : 2;
            byte error = 0x01;  // command not supported
            byte[] data = new byte[0];
            if (reqData[1] == 0x20 || reqData[1] == 0x21)  // Read or Write Single Block
            {
                uint status = reqData[1] == 0x20 ? ReadMultipleBlocks(reqData[block], 1, out uint blockSize, out data)
                    : WriteMultipleBlocks(reqData[block], 1, 4, reqData.Skip(block + 1).ToArray());
                error = status == 0 ? (byte)0x00 : (byte)0x10;  // 0x10: block not available
            }
            rspData = error == 0x00 ? new byte[] { 0x00 }.Concat(data).ToArray() : new byte[] { 0x01, error };
            return (int)Answer(ReaderModule.Ok);
        }
    }

    public class TH_ISO15693_STM_ST25DVxxK : TH_ISO15693
    {
        private readonly string[] passwords = Enumerable.Repeat("0000000000000000", 4).ToArray();

        internal TH_ISO15693_STM_ST25DVxxK(ReaderModule reader) : base(reader)
        {
        }

        public uint PresentPassword(byte passwordNumber, string password)
        {
            return Answer(passwordNumber >= passwords.Length ? ReaderModule.WrongAddress
                : passwords[passwordNumber] == password ? ReaderModule.Ok : ReaderModule.WrongPassword);
        }

        public uint WritePassword(byte passwordNumber, string password)
        {
            uint status = Answer(passwordNumber >= passwords.Length ? ReaderModule.WrongAddress : ReaderModule.Ok);
            if (status == 0)
            {
                passwords[passwordNumber] = password;
            }
            return status;
        }
    }
}
