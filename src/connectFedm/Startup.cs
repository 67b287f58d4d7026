/*
 * Exposes named functions that forward calls to one StartupDll instance, which is built once per
 * Startup object and shared by every function. Invoke returns an anonymous object whose members
 * are Func<object, Task<object>> delegates. Each delegate runs its call synchronously and wraps
 * the result in a completed task. Calls that need arguments read them from the input passed to
 * Invoke, captured when the object is built, and convert them to the byte, uint and byte-array
 * types the calls take.
 */
using System;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;

namespace connectFedm
{
    public class Startup
    {
        /// <summary>
        /// One instance is reused by every delegate returned from Invoke, so any state it keeps
        /// carries over between calls.
        /// </summary>
        private readonly StartupDll ISO15693 = new StartupDll();

        public async Task<object> Invoke(dynamic input)
        {
            return new {
                scanDevice = new Func<object,Task<object>> ((i) => Task.FromResult<object>(ISO15693.ScanDevice())),
                connect = new Func<object, Task<object>>((i) => Task.FromResult<object>(ISO15693.Connect())),
                disConnect = new Func<object, Task<object>>((i) => Task.FromResult<object>(ISO15693.DisConnect())),
                scan = new Func<object, Task<object>>((i) => Task.FromResult<object>(ISO15693.Scan())),
                presentPassword = new Func<object, Task<object>>((i) => {
                        // The delegate's own argument i is not read; tagKey, passwordNumber and
                        // password come from the Invoke input.
                        string tagKey = input.tagKey;
                        // This is an explicit byte conversion of a dynamic number; in the default
                        // unchecked context an int outside 0–255 keeps its low eight bits, so 258
                        // becomes 2.
                        byte passwordNumber = (byte)(input.passwordNumber);
                        string password = input.password;
                        return Task.FromResult<object>(ISO15693.PresentPassword(tagKey, passwordNumber, password));
                }),
                writePassword = new Func<object, Task<object>>((i) => {
                        byte passwordNumber = (byte)(input.passwordNumber);
                        string password = input.password;
                        return Task.FromResult<object>(ISO15693.WritePassword(passwordNumber, password));
                }),
                readMultipleBlocks = new Func<object, Task<object>>((i) => {
                    string tagKey = input.tagKey;
                    uint firstDataBlock = (uint)(input.firstDataBlock);
                    uint noOfDataBlocks = (uint)(input.noOfDataBlocks);
                    // Writes the three arguments and the instance's ToString text to the console
                    // before the read.
                    Console.WriteLine(tagKey);
                    Console.WriteLine(firstDataBlock);
                    Console.WriteLine(noOfDataBlocks);
                    Console.WriteLine(ISO15693);
                        return Task.FromResult<object>(ISO15693.ReadMultipleBlocks(tagKey, firstDataBlock, noOfDataBlocks));
                   
                }),
                writeMultipleBlocks = new Func<object, Task<object>>((i) => {
                    string tagKey = input.tagKey;
                    uint firstDataBlock = (uint)(input.firstDataBlock);
                    uint noOfDataBlocks = (uint)(input.noOfDataBlocks);
                    // inData must arrive as an object array of boxed ints; Cast<int> throws
                    // InvalidCastException for any other element type, such as a boxed double.
                    int[] extWrBlockArr = ((object[])input.inData).Cast<int>().ToArray();
                    byte[] dataInStreamExtWrite = new byte[extWrBlockArr.Length];
                    for (int j = 0; j < dataInStreamExtWrite.Length; j++)
                    {
                        // Each value is narrowed to its low eight bits, so 300 becomes 44; the
                        // byte array keeps the input's length.
                        dataInStreamExtWrite[j] = (byte)extWrBlockArr[j];
                    }
                    return Task.FromResult<object>(ISO15693.WriteMultipleBlocks(tagKey,firstDataBlock, noOfDataBlocks, dataInStreamExtWrite));
                }),
               
                transparentCommand = new Func<object, Task<object>>((i) => {
                    string tagKey = input.tagKey;
                    byte mode = (byte)(input.mode);
                    uint rspBitLen = (uint)(input.rspBitLen);
                    uint cmdRspDelay = (uint)(input.cmdRspDelay);
                    uint eofPulseDelay = (uint)(input.eofPulseDelay);
                    uint multGrids = (uint)(input.multGrids);
                    // Uses the same conversion as writeMultipleBlocks: an object array of boxed
                    // ints is narrowed element by element into the request bytes.
                    int[] reqDataExtWriteArr = ((object[])input.reqDataExtWrite).Cast<int>().ToArray();
                    byte[] reqDataExtWrite = new byte[reqDataExtWriteArr.Length];
                    for (int j = 0; j < reqDataExtWrite.Length; j++)
                    {
                        reqDataExtWrite[j] = (byte)reqDataExtWriteArr[j];
                    }
                    return Task.FromResult<object>(ISO15693.TransparentCommand(tagKey, mode, rspBitLen,cmdRspDelay,eofPulseDelay,multGrids,reqDataExtWrite));
                })
            };
        }
    }
}
