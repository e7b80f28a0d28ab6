/*
 * Declares cdecl bindings to the native DaldevelDuc library. Duc_Initialize takes an output file,
 * recorder type, frame size and frame rate, and returns the opaque context that Duc_Encode and
 * Duc_Uninitialize take. Sizes and coordinates are UInt16, so they must fit within 0 to 65535.
 */
using System;
using System.Runtime.InteropServices;


namespace Client
{
    public static class NativeDuc
    {
        private const string LibName = "DaldevelDuc";
        

        [DllImport(LibName, EntryPoint = "DaldevelRec_Encode", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Duc_Encode(IntPtr context, IntPtr srcData, UInt16 x, UInt16 y, UInt16 w, UInt16 h, UInt32 frameTime);

        [DllImport(LibName, EntryPoint = "DaldevelRec_Initialize", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Duc_Initialize(string outputFilename, int recorderType, UInt16 width, UInt16 height, UInt32 frameRate);

        [DllImport(LibName, EntryPoint = "DaldevelRec_Uninitialize", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Duc_Uninitialize(IntPtr context);
    }

 }
