/*
 * Tells whether an executable is built for 32-bit x86 or for a 64-bit machine by reading the
 * Machine field of its PE file header. On Windows it maps the image with imagehlp's MapAndLoad and
 * reads the header from memory; on other platforms it seeks through the file with a BinaryReader.
 * Both paths turn the machine type into a platform string through ExtensionPlatforms.ToString.
 */
using Evbetix.Logger;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Evbetix.ClientAgent
{
    class PEParser
    {
        // MachineType enum
        public enum MachineType : ushort
        {
            /// <summary>
            /// These are Machine field values from the PE format. Only I386 is ever tested; every
            /// other value counts as 64-bit.
            /// </summary>
            IMAGE_FILE_MACHINE_AMD64 = 0x8664,
            IMAGE_FILE_MACHINE_I386 = 0x014c,
            IMAGE_FILE_MACHINE_IA64 = 0x0200
        }

        //Image File Header
        [StructLayout(LayoutKind.Sequential)]
        public struct IMAGE_FILE_HEADER
        {
            /// <summary>
            /// Field order and sizes follow the PE file header, so Machine is the first two bytes
            /// once marshalled.
            /// </summary>
            public UInt16 Machine;
            public UInt16 NumberOfSections;
            public UInt32 TimeDateStamp;
            public UInt32 PointerToSymbolTable;
            public UInt32 NumberOfSymbols;
            public UInt16 SizeOfOptionalHeader;
            public UInt16 Characteristics;
        }
       
        /// <summary>
        /// Only the signature and the file header are declared. The optional header that follows is
        /// never read, so PtrToStructure copies just these leading bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct IMAGE_NT_HEADERS
        {
            public uint Signature;
            public IMAGE_FILE_HEADER FileHeader;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct LOADED_IMAGE
        {
            /// <summary>
            /// This layout follows imagehlp's LOADED_IMAGE so that MapAndLoad can fill it.
            /// FileHeader points at the mapped NT headers, which GetBinaryPlatform reads.
            /// </summary>
            public IntPtr moduleName;
            public IntPtr hFile;
            public IntPtr MappedAddress;
            public IntPtr FileHeader;
            public IntPtr lastRvaSection;
            public UInt32 numbOfSections;
            public IntPtr firstRvaSection;
            public UInt32 charachteristics;
            public UInt16 systemImage;
            public UInt16 dosImage;
            public UInt16 readOnly;
            public UInt16 version;
            public IntPtr links_1;
            public IntPtr links_2;
            public UInt32 sizeOfImage;
        }

        [DllImport("imagehlp.dll")]
        public static extern bool MapAndLoad(
            string imageName,
            string dllPath,
            out LOADED_IMAGE loadedImage,
            [MarshalAs(UnmanagedType.Bool)]bool dotDll,
            [MarshalAs(UnmanagedType.Bool)]bool readOnly
            );

        /// <summary>
        /// Releases what MapAndLoad mapped, so it has to run after each successful MapAndLoad.
        /// </summary>
        [DllImport("imagehlp.dll")]
        public static extern bool UnMapAndLoad(out LOADED_IMAGE LoadedImage);

        public static string GetBinaryPlatform(string path)
        {
            LOADED_IMAGE image;
            // The result stays "U" when mapping fails or no address was mapped.
            string result = "U";

            // imagehlp exists on Windows only; elsewhere the machine type is read from the file's headers.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return ReadBinaryPlatform(path);
            }

            // IMAGE_FILE_MACHINE_I386 = 0x14c (originally defined as IMAGE_FILE_MACHINE_I86)
            // IMAGE_FILE_MACHINE_AMD64 = 0x8664
            if (MapAndLoad(path, null, out image, true, true))
            {
                var module = image.MappedAddress;
                if (module != IntPtr.Zero)
                {
                    IMAGE_NT_HEADERS headers = (IMAGE_NT_HEADERS)Marshal.PtrToStructure(
                        image.FileHeader, typeof(IMAGE_NT_HEADERS));

                    IMAGE_FILE_HEADER header = headers.FileHeader;
                    MachineType headerType = (MachineType)header.Machine;
                    // Any machine other than I386, including IA64, gives X64.
                    result = (headerType == MachineType.IMAGE_FILE_MACHINE_I386) ? ExtensionPlatforms.ToString(ExtensionPlatform.X86) :
                                       ExtensionPlatforms.ToString(ExtensionPlatform.X64);
                }
                // This runs whenever MapAndLoad succeeded, whether or not MappedAddress was set.
                UnMapAndLoad(out image);
            }
            return result;
        }

        private static string ReadBinaryPlatform(string path)
        {
            // Any exception, such as a missing file or a read past the end, gives Unknown instead
            // of propagating.
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    // Offset 0x3C of the DOS header holds the file offset of the PE header; for
                    // example, a stored value of 0x80 moves the reader to byte 128.
                    reader.BaseStream.Position = 0x3C;
                    reader.BaseStream.Position = reader.ReadInt32();
                    // The PE signature must come next; anything else, such as a file that is not a
                    // PE image, gives Unknown.
                    if (reader.ReadUInt32() != 0x00004550)
                    {
                        return ExtensionPlatforms.ToString(ExtensionPlatform.Unknown);
                    }
                    // Machine is the first field after the signature, so no further seek is
                    // needed.
                    MachineType headerType = (MachineType)reader.ReadUInt16();
                    return (headerType == MachineType.IMAGE_FILE_MACHINE_I386) ? ExtensionPlatforms.ToString(ExtensionPlatform.X86) :
                                       ExtensionPlatforms.ToString(ExtensionPlatform.X64);
                }
            }
            catch (Exception)
            {
                return ExtensionPlatforms.ToString(ExtensionPlatform.Unknown);
            }
        }

    }
}
