// Stands in for FEIG's FEDM.Core SDK and a USB reader: one simulated reader whose field holds the ST25DV tags
// named in the environment variable FEDM_STUB_TAGS (comma-separated UIDs, read at each inventory).
using System;
using System.Collections.Generic;
using System.Linq;
using FEDM.Core.TagHandler;

namespace FEDM.Core
{
    /// <summary>
    /// The reader keeps the connection flag, the last status, the HM table size and the tag
    /// handlers. Its five interface objects all share that state. Most of their calls pass through
    /// Answer, which throws FeException while no reader is connected and otherwise stores the
    /// status that GetLastStatus reports. Inventory reuses the handler of any UID it has seen
    /// before, so that tag's memory and passwords persist between inventories. Duplicate UIDs are
    /// dropped, and an empty list gives NoTransponder and an empty dictionary. ConnectUSB ignores
    /// its device ID.
    /// </summary>
    public class ReaderModule
    {
        internal const int Ok = 0x00, NoTransponder = 0x01, WrongAddress = 0x02, WrongPassword = 0x03;

        private bool connected;
        private int lastStatus;
        private int hmTableSize;
        private readonly Dictionary<string, TH_Base> handlers = new Dictionary<string, TH_Base>();
        private Dictionary<string, TH_Base> tagList = new Dictionary<string, TH_Base>();

        public ReaderModule()
        {
            IPort = new PortInterface(this);
            IHmTable = new HmTableInterface(this);
            ICmd = new CmdInterface(this);
            ITag = new TagInterface(this);
            IInfo = new InfoInterface(this);
        }

        public PortInterface IPort { get; }
        public HmTableInterface IHmTable { get; }
        public CmdInterface ICmd { get; }
        public TagInterface ITag { get; }
        public InfoInterface IInfo { get; }

        public int GetLastStatus()
        {
            return lastStatus;
        }

        public string GetStatusText(int status)
        {
            switch (status)
            {
                case Ok: return "OK";
                case NoTransponder: return "No transponder";
                case WrongAddress: return "Block or password number outside the tag";
                case WrongPassword: return "Wrong password";
                default: return "Unknown status " + status;
            }
        }

        internal void CheckConnected()
        {
            if (!connected)
            {
                throw new FeException(ErrorCode.NotConnected);
            }
        }

        internal int Answer(int status)
        {
            CheckConnected();
            lastStatus = status;
            return status;
        }

        public class PortInterface
        {
            private readonly ReaderModule reader;

            internal PortInterface(ReaderModule reader)
            {
                this.reader = reader;
            }

            public void ConnectUSB(uint deviceId)
            {
                reader.connected = true;
                reader.lastStatus = Ok;
            }

            public void DisConnect()
            {
                reader.Answer(Ok);
                reader.connected = false;
            }
        }

        public class HmTableInterface
        {
            private readonly ReaderModule reader;

            internal HmTableInterface(ReaderModule reader)
            {
                this.reader = reader;
            }

            public int GetSize()
            {
                reader.Answer(Ok);
                return reader.hmTableSize;
            }

            public void SetSize(int size)
            {
                reader.Answer(Ok);
                reader.hmTableSize = size;
            }
        }

        public class CmdInterface
        {
            private readonly ReaderModule reader;

            internal CmdInterface(ReaderModule reader)
            {
                this.reader = reader;
            }

            // 0x69: RF reset; the simulated field has nothing to reset.
            public int SendProtocol(byte control)
            {
                return reader.Answer(Ok);
            }
        }

        public class TagInterface
        {
            private readonly ReaderModule reader;

            internal TagInterface(ReaderModule reader)
            {
                this.reader = reader;
            }

            public Dictionary<string, TH_Base> Inventory(bool all, byte mode, byte antennas)
            {
                string[] uids = (Environment.GetEnvironmentVariable("FEDM_STUB_TAGS") ?? "")
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(uid => uid.Trim()).ToArray();
                reader.Answer(uids.Length == 0 ? NoTransponder : Ok);
                foreach (string uid in uids.Where(uid => !reader.handlers.ContainsKey(uid)))
                {
                    reader.handlers[uid] = new TH_ISO15693_STM_ST25DVxxK(reader);
                }
                reader.tagList = uids.Distinct().ToDictionary(uid => uid, uid => reader.handlers[uid]);
                return reader.tagList;
            }

            public Dictionary<string, TH_Base> GetTagList()
            {
                reader.CheckConnected();
                return reader.tagList;
            }
        }

        public class InfoInterface
        {
            private readonly ReaderModule reader;

            internal InfoInterface(ReaderModule reader)
            {
                this.reader = reader;
            }

            public uint GetReaderType()
            {
                reader.Answer(Ok);
                return 1;
            }

            public string GetReaderName()
            {
                reader.Answer(Ok);
                return "Simulated USB reader";
            }
        }
    }
}
