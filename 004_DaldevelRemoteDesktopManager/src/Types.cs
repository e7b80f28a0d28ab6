/*
 * Declares a web view that runs JavaScript and a dispatcher that accepts arrays of input records,
 * plus structs laid out as Win32 input data.
 */
using System;
using Daldevel.RemoteDesktopManager.Kernel;


namespace Daldevel.RemoteDesktopManager
{ 
    public interface IWebView
    {
        void EvaluateJavaScript(string script);
    }



    public interface IInputMessageDispatcher
    {
        /// <summary>
        /// The return value is marshalled as a four-byte unsigned integer.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        uint DispatchInput(INPUT[] inputs);
    }

    public struct INPUT
    {
        /// <summary>
        /// Type tells which kind of input Data carries.
        /// </summary>
        public UInt32 Type;
        public MOUSEKEYBDHARDWAREINPUT Data;
    }

    public struct HARDWAREINPUT
    {
        public uint Msg;
        public ushort ParamL;
        public ushort ParamH;
    }

    public struct KEYBDINPUT
    {
        public ushort KeyCode;
        public ushort Scan;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    public struct MOUSEINPUT
    {
        public int X;
        public int Y;
        public uint MouseData;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }
}
