/*
 * Wraps one FEDM ReaderModule for a USB reader and turns each reader operation into a result
 * object, so the library's FeException never reaches the caller. Connect opens the port. Scan runs
 * an inventory and stores the tag dictionary and its key and value views in fields.
 * PresentPassword, WritePassword, ReadMultipleBlocks, WriteMultipleBlocks and TransparentCommand
 * read those fields, so Scan must succeed before they are called. Only FeException is caught: a
 * missing key or a failed handler cast still throws. Every operation returns object, so callers
 * cast the result to the matching nested type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FEDM.Core;
using FEDM.Core.TagHandler;
using System.Runtime.Remoting.Messaging;

namespace connectFedm
{
    public class StartupDll
    {
        /// <summary>
        /// Shared by all methods, so the connection opened in Connect stays in effect for every
        /// later call until DisConnect.
        /// </summary>
        private FEDM.Core.ReaderModule Reader = new FEDM.Core.ReaderModule();
        /// <summary>
        /// Set only by Scan; the tagKey arguments of the tag methods must be keys from this
        /// dictionary.
        /// </summary>
        private Dictionary<string, TH_Base> tagList;
        /// <summary>
        /// Live views of the current tagList instance; Scan replaces them along with the
        /// dictionary.
        /// </summary>
        private Dictionary<string, TH_Base>.ValueCollection listTagHandler;
        private Dictionary<string, TH_Base>.KeyCollection listTagHandlerKeys;
        //扫描标签
        public object Scan()
        {
            try
            {

                // The table is sized to 50 only when it is empty; a size that is already set is
                // kept.
                if (Reader.IHmTable.GetSize() == 0)
                {
                    Reader.IHmTable.SetSize(50);
                }

                Reader.ICmd.SendProtocol(0x69);
                // Replaces the stored dictionary, so a key from an earlier scan may not resolve in
                // later calls.
                tagList = Reader.ITag.Inventory(true, 0, 1);

                listTagHandler = tagList.Values;
                listTagHandlerKeys = tagList.Keys;

                ScanReturnType scanReturnType = new ScanReturnType();
                scanReturnType.Code = 0;
                scanReturnType.Msg = null;
                // A scan that finds no tags still reports Code 0, with Count 0.
                scanReturnType.Count = listTagHandler.Count();
                scanReturnType.ListTagKeys = listTagHandlerKeys;
                return scanReturnType;

            }
            catch (FEDM.Core.FeException e)
            {

                // If Inventory threw, the assignment above never ran, so the fields still hold the
                // previous scan's handlers.
                ScanReturnType scanReturnType = new ScanReturnType();
                scanReturnType.Code = e.ErrorCode;
                scanReturnType.Msg = FEDM.Core.ErrorCode.GetErrorText(e.ErrorCode);
                scanReturnType.Count = 0;
                scanReturnType.ListTagKeys = null;
                return scanReturnType;
            }
        }

        public object ScanDevice()
        {
            try
            {
                // This local shadows the field, so the list read here does not change what the tag
                // methods use.
                Dictionary<string, TH_Base> tagList = Reader.ITag.GetTagList();
                ScanDeviceType scanDeviceType = new ScanDeviceType();
                scanDeviceType.Code = 0;
                scanDeviceType.Msg = "success";
                scanDeviceType.TagList = tagList;
                scanDeviceType.ScanType = 0;   // 强制下电后标签找不到，重新刷新

                return scanDeviceType;
            }
            catch (FEDM.Core.FeException e)
            {

                // Code stays 0 even on failure; callers must check ScanType -1 and Msg instead.
                ScanDeviceType scanDeviceType = new ScanDeviceType();
                scanDeviceType.Code = 0;
                scanDeviceType.Msg = e.StatusText;
                // The local from the try block is out of scope here, so this is the field from the
                // last Scan, null if none succeeded.
                scanDeviceType.TagList = tagList;
                scanDeviceType.ScanType = -1;  //仍能查到标签

                return scanDeviceType;

            }
        }

        //连接设备
        public object Connect()
        {
            try
            {
                // Type and name are read only after the connection opens, so a failure in any of
                // the three calls returns no reader name.
                Reader.IPort.ConnectUSB(0u);
                uint readerType = Reader.IInfo.GetReaderType();
                string readerName = Reader.IInfo.GetReaderName();

                ConnectRetrunType connectType = new ConnectRetrunType();
                connectType.Code = 0;
                connectType.Msg = null;
                connectType.Count = 0;
                connectType.Data = null;
                connectType.ReaderName = readerName;
                // The uint is cast without a check, so a value above int.MaxValue would become
                // negative.
                connectType.ReaderType = (int)readerType;

                return connectType;
            }
            catch (FEDM.Core.FeException e)
            {
                ConnectRetrunType connectType = new ConnectRetrunType();
                connectType.Code = e.ErrorCode;
                connectType.Msg = FEDM.Core.ErrorCode.GetErrorText(e.ErrorCode);
                connectType.Count = 0;
                connectType.Data = null;
                connectType.ReaderName = null;
                connectType.ReaderType = 0;
                return connectType;
            }
        }

        //断开连接
        public object DisConnect()
        {
            try
            {
                // Only the port is closed; tagList and its views still hold the handlers from the
                // last scan.
                Reader.IPort.DisConnect();
                ConnectRetrunType connectType = new ConnectRetrunType();
                connectType.Code = 0;
                connectType.Msg = null;
                connectType.Count = 0;
                connectType.Data = null;
                return connectType;
            }
            catch (FEDM.Core.FeException e)
            {

                ConnectRetrunType connectType = new ConnectRetrunType();
                connectType.Code = e.ErrorCode;
                connectType.Msg = FEDM.Core.ErrorCode.GetErrorText(e.ErrorCode);
                connectType.Count = 0;
                connectType.Data = null;

                return connectType;
            }

        }

        //获取密码权限
        public object PresentPassword(string tagKey, byte passwordNumber, string password)
        {
            List<int> data = new List<int>();
            try
            {
                // The handler must be a TH_ISO15693_STM_ST25DVxxK. Another tag type throws
                // InvalidCastException, and an unknown key throws KeyNotFoundException; neither is
                // caught here.
                uint result = ((TH_ISO15693_STM_ST25DVxxK)tagList[tagKey]).PresentPassword(passwordNumber, password);
                data.Add((int)result);

                ReturnType dllReturnType = new ReturnType();
                dllReturnType.Code = (int)result;
                // Msg comes from the reader's last status, and Code from the value this call
                // returned.
                dllReturnType.Msg = Reader.GetStatusText(Reader.GetLastStatus());
                dllReturnType.Count = 1;
                dllReturnType.Data = data;
                return dllReturnType;
            }
            catch (FeException e)
            {
                ReturnType dllReturnType = new ReturnType();
                dllReturnType.Code = e.ErrorCode;
                dllReturnType.Msg = FEDM.Core.ErrorCode.GetErrorText(e.ErrorCode);
                dllReturnType.Count = 0;
                // Data is still empty here, because a status is added only after the call returns.
                dllReturnType.Data = data;
                return dllReturnType;
            }
        }

        //设置写密码
        public object WritePassword(byte passwordNumber, string password)
        {
            List<int> data = new List<int>();

            int count = 0;
            uint result = 0;
            try
            {
                // The password is written to every tag from the last scan, not to one chosen key.
                count = listTagHandler.Count();
                foreach (TH_Base tagHandler in listTagHandler)
                {
                    // The loop adds one status per tag in dictionary order and goes on after a
                    // non-zero status; only an FeException stops it.
                    result = ((TH_ISO15693_STM_ST25DVxxK)tagHandler).WritePassword(passwordNumber, password);
                    data.Add((int)result);
                }
                ReturnType dllReturnType = new ReturnType();
                // Code is the first non-zero status, or 0 when all succeed or there are no tags.
                // For example, statuses [0, 3, 5] give Code 3, with all three kept in Data.
                dllReturnType.Code = data.FirstOrDefault(d => d != 0);
                dllReturnType.Msg = Reader.GetStatusText(dllReturnType.Code);
                dllReturnType.Count = count;
                dllReturnType.Data = data;

                return dllReturnType;


            }
            catch (FeException e)
            {
                ReturnType dllReturnType = new ReturnType();
                dllReturnType.Code = e.ErrorCode;
                dllReturnType.Msg = FEDM.Core.ErrorCode.GetErrorText(e.ErrorCode);
                // Count is the total number of tags, while Data holds only the statuses of tags
                // handled before the exception, so Data can be shorter.
                dllReturnType.Count = count;
                dllReturnType.Data = data;
                return dllReturnType;
            }
        }
        /// <summary>
        /// The setters are internal, so only this assembly fills results; outside callers only read
        /// them.
        /// </summary>
        public class ReturnType
        {
            public int Code { get; internal set; }

            public string Msg { get; internal set; }

            public int Count { get; internal set; }
            public List<int> Data { get; internal set; }

        }
        /// <summary>
        /// Adds the keys of the last inventory, which are the tagKey values the tag methods accept.
        /// </summary>
        public class ScanReturnType : ReturnType
        {
            public Dictionary<string, TH_Base>.KeyCollection ListTagKeys { get; internal set; }

        }
        public class ConnectRetrunType : ReturnType
        {
            public int ReaderType { get; internal set; }
            public string ReaderName { get; internal set; }
        }
        /// <summary>
        /// A separate shape with no Count or Data. Its ScanType is 0 on success and -1 on failure.
        /// </summary>
        public class ScanDeviceType
        {

            public int Code { get; internal set; }
            public string Msg { get; internal set; }
            public Dictionary<string, TH_Base> TagList { get; internal set; }
            public int ScanType { get; internal set; }
        }

        //读写块
        public object ReadMultipleBlocks(string tagKey, uint firstDataBlock, uint noOfDataBlocks)
        {
            List<int> data = new List<int>();
            int count = 0;
            Console.WriteLine("start");
            try
            {

                count = listTagHandler.Count();
                Console.WriteLine(count);
                // Because outData is passed as out, the handler replaces this array, so the
                // returned length comes from the handler.
                byte[] outData = new byte[noOfDataBlocks * 4];
                Console.WriteLine("OutData:{0}", outData.ToString());
                Console.WriteLine("tagKey:{0}", tagKey);
                Console.WriteLine(tagList[tagKey]);
                uint outlen;
                uint status = tagList[tagKey].ReadMultipleBlocks(firstDataBlock, noOfDataBlocks, out outlen, out outData);
                Console.WriteLine("outback:{0}", status);
                // Each byte is widened to one int. For example, 2 blocks of 4 bytes give 8
                // entries.
                foreach (byte dataByte in outData)
                {
                    data.Add(dataByte);
                }
                Console.WriteLine("return");
                ReturnType returnType = new ReturnType();
                returnType.Code = (int)status;
                returnType.Msg = Reader.GetStatusText(Reader.GetLastStatus());
                // Count is the number of tags from the last scan, not the number of bytes read.
                returnType.Count = count;
                returnType.Data = data;
                return returnType;
            }
            catch (FeException e)
            {
                ReturnType returnType = new ReturnType();
                returnType.Code = e.ErrorCode;
                returnType.Msg = FEDM.Core.ErrorCode.GetErrorText(e.ErrorCode);
                returnType.Count = count;
                returnType.Data = data;
                return returnType;
            }
        }
        public object WriteMultipleBlocks(string tagKey, uint firstDataBlock, uint noOfDataBlocks, byte[] inData)
        {
            int count = 0;

            try
            {

                count = listTagHandler.Count();

                // The 4 matches the 4 bytes per block used for the read buffer, so 2 blocks from
                // firstDataBlock take 8 bytes of inData.
                uint status = tagList[tagKey].WriteMultipleBlocks(firstDataBlock, noOfDataBlocks, 4, inData);
                Console.WriteLine("outback:{0},firstDataBlock{1},noOfDataBlocks{2}", status, firstDataBlock, noOfDataBlocks);
                ReturnType returnType = new ReturnType();
                returnType.Code = (int)status;
                returnType.Msg = Reader.GetStatusText(Reader.GetLastStatus());
                returnType.Count = count;
                returnType.Data = null;
                return returnType;
            }
            catch (FeException e)
            {
                ReturnType returnType = new ReturnType();
                returnType.Code = e.ErrorCode;
                returnType.Msg = FEDM.Core.ErrorCode.GetErrorText(e.ErrorCode);
                returnType.Count = count;
                returnType.Data = null;
                return returnType;
            }
        }
        /// <summary>
        /// Carries raw response bytes as byte[] rather than ReturnType's List&lt;int&gt;.
        /// </summary>
        public class TransparentType
        {
            public int Code { get; internal set; }

            public string Msg { get; internal set; }

            public int Count { get; internal set; }
            public byte[] Data { get; internal set; }

        }
        public object TransparentCommand(string tagKey, byte mode, uint rspBitLen, uint cmdRspDelay, uint eofPulseDelay, uint multGrids, byte[] reqDataExtWrite)
        {
            try
            {
                byte[] outRspData;
                // The handler only needs to cast to TH_ISO15693, and the status is already an int,
                // so Code needs no cast.
                int status = ((TH_ISO15693)tagList[tagKey]).TransparentCommand(mode, rspBitLen, cmdRspDelay, eofPulseDelay, multGrids, reqDataExtWrite, out outRspData);
                TransparentType transparentType = new TransparentType();
                transparentType.Msg = Reader.GetStatusText(Reader.GetLastStatus());
                transparentType.Code = status;
                // Count is the number of tags in the stored dictionary, not the length of the
                // response.
                transparentType.Count = tagList.Count();
                transparentType.Data = outRspData;

                return transparentType;
            }

            catch (FEDM.Core.FeException e)
            {
                TransparentType transparentType = new TransparentType();
                transparentType.Code = e.ErrorCode;
                transparentType.Msg = FEDM.Core.ErrorCode.GetErrorText(e.ErrorCode);
                transparentType.Count = 0;
                // Unlike the other failure results, Data is an empty array here rather than null
                // or a partial list.
                transparentType.Data = new byte[0];
                return transparentType;

            }

        }
      



    }
}
