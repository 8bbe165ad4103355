/*
 * Module1 declares native entry points and implements small pointer-level helpers over C++ library
 * objects and EVBETIXString values, mostly by reading and writing 32-bit words at fixed offsets.
 * An EVBETIXString is one word holding the address of its characters, which begin 16 bytes into a
 * data block. The CreateStringData overloads fill such a block with a terminated copy of a narrow
 * or wide string, while CopyString, AssignString and AssignConnectionArgs make string words share
 * a block, passing words to atv and atw as they go. The error_code and error_condition helpers
 * treat both types as an int value at offset 0 followed by a category address at offset 4. The
 * exception-destroying helpers all pass their object to DestroyException.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;

internal partial class Module1
{
	/// <summary>
	/// DecodePointer and EncodePointer are the kernel32 pair: a pointer encoded by EncodePointer is
	/// recovered by DecodePointer in the same process, so the two are used together.
	/// </summary>
	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall)]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* DecodePointer(void* Ptr);

	[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall)]
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* EncodePointer(void* Ptr);

	/// <summary>
	/// ThisCall declarations take the object as their first argument, passed in the position of the
	/// C++ this pointer.
	/// </summary>
	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void ReleaseContainerBase(std._Container_base0* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe std.locale.id* InitLocaleId(std.locale.id* p0, uint p1);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void DestroyDbmSa(DBM_SA* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void* @new(uint p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static int __CxxQueryExceptionSize();

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe int __CxxDetectRethrow(void* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static double _hypot(double p0, double p1);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe EVBETIXString* ConcatStrings(EVBETIXString* p0, EVBETIXString* p1, EVBETIXString* p2);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void delete(void* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void FreeNative(void* p0);

	/// <summary>
	/// The parameters follow the Win32 order: code page, flags, wide source and its length, narrow
	/// destination and its size, default character, and a flag that reports whether the default was
	/// used.
	/// </summary>
	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe char* wcsncpy(char* p0, char* p1, uint p2);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void* AllocateNative(int p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void FreeNativeBlock(void* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void* AllocateNativeBlock(uint p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void* memmove(void* p0, void* p1, uint p2);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void __ExceptionPtrCopy(void* p0, void* p1);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void RaiseNativeError(sbyte* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void RaiseNativeFault(sbyte* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe std.exception* CopyException(std.exception* p0, std.exception* p1);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void DestroyException(std.exception* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static void ReportNativeFault();

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe sbyte* GetErrorMessage(int p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe sbyte* GetSystemErrorMessage(int p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe uint mbstowcs(char* p0, sbyte* p1, uint p2);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void SwapContainers(std._Container_base0* p0, std._Container_base0* p1);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe char* GetText1(std.fg* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe char* GetText2(std.fg* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe char* GetText3(std.fg* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe char* GetText4(std.fg* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe char* GetText5(std.fg* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe std.zx* ConvertString(EVBETIXString* p0, std.zx* p1, uint* p2);

	/// <summary>
	/// MarshalAs U1 reads the native result as a single byte, nonzero meaning true, rather than as
	/// a four-byte BOOL.
	/// </summary>
	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal extern static unsafe bool IsStringEmpty(EVBETIXString* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe void AssignChars(EVBETIXString* p0, char* p1);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe int GetDatePart1(Date* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe int GetDatePart2(Date* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe int GetDatePart3(Date* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe int QueryStringValue(EVBETIXString* p0, int p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal extern static unsafe void* _getFiberPtrId();

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static void _amsg_exit(int p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	internal extern static void __security_init_cookie();

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static void Sleep(uint p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static void _cexit();

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	internal extern static void terminate();

	/// <summary>
	/// Passes both arguments straight to the native _hypot and returns its result unchanged.
	/// </summary>
	internal static double hypot(double __unnamed000, double __unnamed001) => _hypot(__unnamed000, __unnamed001);

	/// <summary>
	/// Copying is left entirely to __ExceptionPtrCopy, and e is returned so the call can be chained
	/// the same way a C++ assignment can.
	/// </summary>
	[SpecialName]
	internal static unsafe std.exception_ptr* AssignExceptionPtr(std.exception_ptr* e, std.exception_ptr* _Rhs)
	{
		__ExceptionPtrCopy(e, _Rhs);
		return e;
	}

	/// <summary>
	/// Placement form: the size is ignored and the caller's storage is returned as is, so no memory
	/// is allocated here.
	/// </summary>
	internal unsafe static void* @new(uint __unnamed000, void* _Where) => _Where;

	/// <summary>
	/// Matching placement delete, which has nothing to release because the placement form above
	/// allocated nothing.
	/// </summary>
	internal unsafe static void delete(void* A_0, void* A_1)
	{
	}

	/// <summary>
	/// Counts the bytes before the first zero byte of a narrow string, the same result strlen
	/// gives.
	/// </summary>
	internal unsafe static uint GetLength(sbyte* _First)
	{
		sbyte* _ptr;
		uint result;
		// The early check matters because the do-while below steps past the first byte before it
		// tests anything, so an empty string would otherwise be scanned beyond its terminator.
		if (*_First == 0)
		{
			result = 0u;
		}
		else
		{
			_ptr = _First;
			do
			{
				_ptr++;
			}
			while (*_ptr != 0);
			// Pointer difference in bytes. For "abc", _ptr stops on the zero at offset 3, so the
			// result is 3.
			result = (uint)(int)(void*)_ptr - (uint)(int)(void*)_First;
		}
		return result;
	}

	internal unsafe static sbyte* MoveChars(sbyte* _First1, sbyte* _First2, uint _Count)
	{
		sbyte* result;
		// A zero count returns the destination without calling memmove.
		if (_Count == 0u)
		{
			result = _First1;
		}
		else
		{
			result = (sbyte*)memmove(_First1, _First2, _Count);
		}
		return result;
	}

	internal unsafe static void AssignChar(sbyte* _Left, sbyte* _Right)
	{
		*_Left = *_Right;
	}

	internal unsafe static void AdoptContainer(std._Iterator_base0* e, void* A_0)
	{
	}

	/// <summary>
	/// A null parent leaves the iterator unchanged. Otherwise the first 32-bit word of the
	/// container is copied into the first word of the iterator.
	/// </summary>
	internal unsafe static void AdoptContainer12(std._Iterator_base12* e, std._Container_base12* _Parent)
	{
		if (_Parent != null)
		{
			*(int*)e = *(int*)_Parent;
		}
	}

	/// <summary>
	/// Nothing is copied, because the assignment only returns e.
	/// </summary>
	[SpecialName]
	internal unsafe static std.du* AssignDu(std.du* e, std.du* A_0) => e;

	/// <summary>
	/// The casts in this and the other Destroy helpers rely on each object beginning with its
	/// std.exception part, so DestroyException receives the same address.
	/// </summary>
	internal unsafe static void DestroyRuntimeError(std.runtime_error* e) => DestroyException((std.exception*)e);

	/// <summary>
	/// Categories are compared by address only, so two categories count as equal only when they are
	/// the same object.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CategoryEquals(std.error_category* e, std.error_category* _Right) => e == _Right;

	internal unsafe static int GetCodeValue(std.error_code* e) => *(int*)e;

	/// <summary>
	/// The category address is stored as a 32-bit int at offset 4 and is cast back to a pointer
	/// here. GetConditionCategory reads error_condition the same way.
	/// </summary>
	internal unsafe static std.error_category* GetCodeCategory(std.error_code* e) => (std.error_category*)*(int*)((byte*)e + 4);

	/// <summary>
	/// Writes the value into the first word and the category address into the word at offset 4, the
	/// same layout that GetConditionValue and GetConditionCategory read back.
	/// </summary>
	internal unsafe static std.error_condition* InitCondition(std.error_condition* e, int _Val, std.error_category* _Cat)
	{
		*(int*)e = _Val;
		*(int*)((byte*)e + 4) = (int)_Cat;
		return e;
	}

	internal unsafe static int GetConditionValue(std.error_condition* e) => *(int*)e;

	internal unsafe static std.error_category* GetConditionCategory(std.error_condition* e) => (std.error_category*)*(int*)((byte*)e + 4);

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ConditionEquals(std.error_condition* e, std.error_condition* _Right)
	{
		int result;
		// True only when both the category addresses at offset 4 and the values at offset 0 match.
		// For example, value 5 with category A does not equal value 5 with category B.
		if (((byte)(*(int*)((byte*)e + 4) == *(int*)((byte*)_Right + 4) ? 1u : 0u) != 0) && *(int*)e == *(int*)_Right)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (byte)result != 0;
	}

	/// <summary>
	/// The condition takes the error value unchanged and this category's own address, written into
	/// s, which is then returned.
	/// </summary>
	internal unsafe static std.error_condition* DefaultErrorCondition(std.error_category* e, std.error_condition* s, int _Errval)
	{
		*(int*)s = _Errval;
		*(int*)((byte*)s + 4) = (int)e;
		return s;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsEquivalent(std.error_category* e, std.error_code* _Code, int _Errval)
	{
		int result;
		// True when the code's category word is this category's address and its value equals
		// _Errval. A code with value 2 in this category matches _Errval 2, but the same value in
		// another category does not.
		if ((((int)e == *(int*)((byte*)_Code + 4)) ? 1 : 0) != 0 && *(int*)_Code == _Errval)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (byte)result != 0;
	}

	internal unsafe static void DestroySystemErrorBase(std._System_error* e) => DestroyException((std.exception*)e);

	internal unsafe static void DestroySystemError(std.system_error* e) => DestroyException((std.exception*)e);

	internal unsafe static void DestroyIosFailure(std.ios_base.failure* e) => DestroyException((std.exception*)e);

	/// <summary>
	/// InitIgnore, InitEh and AssignEh write nothing and only return e.
	/// </summary>
	internal unsafe static std._Ignore* InitIgnore(std._Ignore* e) => e;

	internal unsafe static std.eh* InitEh(std.eh* e) => e;

	[SpecialName]
	internal unsafe static std.eh* AssignEh(std.eh* e, std.eh* A_0) => e;

	/// <summary>
	/// Builds a string data block from a zero-terminated wide string by first counting its UTF-16
	/// units.
	/// </summary>
	internal unsafe static EVBETIXStringData* CreateStringData(char* @string)
	{
		char* ptr = @string;
		// The first unit is tested before the loop because the do-while advances before it checks,
		// so an empty string must not enter it.
		if (*(short*)@string != 0)
		{
			do
			{
				ptr++;
			}
			while (*(short*)ptr != 0);
		}
		// The byte distance is halved to count units. For "hi", ptr ends 4 bytes past the start,
		// so num is 2.
		int num = (int)((byte*)ptr - (byte*)@string >> 1);
		char* ptr2;
		EVBETIXStringData* evbeTixStringData = ati(num);
		// Characters are stored starting 16 bytes into the block returned by ati, the offset that
		// GetDataChars and SetStringData also use.
		ptr2 = (char*)((byte*)evbeTixStringData + 16);
		// With a count equal to the length, wcsncpy copies exactly num units and appends no
		// terminator, so the zero is written by hand at unit num.
		wcsncpy(ptr2, @string, (uint)num);
		*(short*)((byte*)ptr2 + num * 2) = 0;
		return evbeTixStringData;
	}

	/// <summary>
	/// Copies exactly length units. If the source ends sooner, wcsncpy pads the rest with zeros,
	/// and the terminator is again written at unit length.
	/// </summary>
	internal unsafe static EVBETIXStringData* CreateStringData(char* @string, int length)
	{
		char* ptr;
		EVBETIXStringData* evbeTixStringData = ati(length);
		ptr = (char*)((byte*)evbeTixStringData + 16);
		wcsncpy(ptr, @string, (uint)length);
		*(short*)((byte*)ptr + length * 2) = 0;
		return evbeTixStringData;
	}

	internal unsafe static EVBETIXStringData* CreateStringData(sbyte* @string)
	{
		sbyte* ptr = @string;
		if (*@string != 0)
		{
			do
			{
				ptr++;
			}
			while (*ptr != 0);
		}
		// The narrow byte count gives the length passed to ati.
		EVBETIXStringData* evbeTixStringData = ati((int)((byte*)ptr - (byte*)@string));
		uint num;
		char* ptr2 = (char*)((byte*)evbeTixStringData + 16);
		// The conversion limit is the int stored at offset 4 of the new block. mbstowcs returns
		// the number of wide characters written, or (size_t)-1 when it meets an invalid multibyte
		// sequence.
		num = mbstowcs(ptr2, @string, (uint)(*(int*)((byte*)evbeTixStringData + 4)));
		// On a failed conversion the result is uint.MaxValue and no terminator is written.
		// Otherwise the zero goes directly after the last converted character.
		if (num != uint.MaxValue)
		{
			*(short*)((byte*)ptr2 + (int)(num * 2)) = 0;
		}
		return evbeTixStringData;
	}

	internal unsafe static char* GetDataChars(EVBETIXStringData* e) => (char*)((byte*)e + 16);

	/// <summary>
	/// The string word is passed to atw and is left unchanged here.
	/// </summary>
	internal unsafe static void DestroyString(EVBETIXString* e)
	{
		atw(e);
	}

	[SpecialName]
	internal unsafe static EVBETIXString* CopyString(EVBETIXString* e, EVBETIXString* other)
	{
		atv(other);
		*(int*)e = *(int*)other;
		return e;
	}

	internal unsafe static EVBETIXString* AssignString(EVBETIXString* e, EVBETIXString* other)
	{
		// Nothing happens when e and other are the same object or already hold the same word.
		// Subtracting 16 on both sides does not change the result of the comparison, so this is a
		// plain word compare: two strings both holding 0x1010 are left as they are, with no call
		// to atv or atw.
		if (e != other && *(int*)e - 16 != *(int*)other - 16)
		{
			// other goes to atv before e's current word is passed to atw and replaced, so e's old
			// data is handed to atw only after other's has been handed to atv.
			atv(other);
			atw(e);
			*(int*)e = *(int*)other;
		}
		return e;
	}

	/// <summary>
	/// An EVBETIXString is a single 32-bit word holding the address of its first character. The data
	/// block it belongs to starts 16 bytes before that address.
	/// </summary>
	internal unsafe static char* GetStringChars(EVBETIXString* e) => (char*)*(int*)e;

	/// <summary>
	/// Inverse of SetStringData. A block at 0x2000 gives a string word of 0x2010, and this returns
	/// 0x2000 again.
	/// </summary>
	internal unsafe static EVBETIXStringData* GetStringData(EVBETIXString* e) => (EVBETIXStringData*)(*(int*)e - 16);

	internal unsafe static void SetStringData(EVBETIXString* e, EVBETIXStringData* pData)
	{
		*(int*)e = (int)((byte*)pData + 16);
	}

	/// <summary>
	/// GetCode and GetErrorCode read the same int at offset 4 of the exception object, so they
	/// always return equal values.
	/// </summary>
	internal unsafe static int GetCode(CCriticalException* e) => *(int*)((byte*)e + 4);

	internal unsafe static int GetErrorCode(CCriticalException* e) => *(int*)((byte*)e + 4);

	/// <summary>
	/// Copies a DBM_CONA field by field, so its strings go through AssignString and share blocks
	/// instead of being copied raw. The byte at offset 20, the int at 24 and the byte at 32 are
	/// plain values and are copied directly. The order of these copies has no effect on the result.
	/// </summary>
	internal unsafe static DBM_CONA* AssignConnectionArgs(DBM_CONA* e, DBM_CONA* other)
	{
		*((byte*)e + 20) = *((byte*)other + 20);
		// String fields sit at offsets 0, 4, 8, 12, 16, 28 and 36, each one 32-bit EVBETIXString word.
		AssignString((EVBETIXString*)e, (EVBETIXString*)other);
		AssignString((EVBETIXString*)((byte*)e + 4), (EVBETIXString*)((byte*)other + 4));
		AssignString((EVBETIXString*)((byte*)e + 8), (EVBETIXString*)((byte*)other + 8));
		AssignString((EVBETIXString*)((byte*)e + 12), (EVBETIXString*)((byte*)other + 12));
		AssignString((EVBETIXString*)((byte*)e + 16), (EVBETIXString*)((byte*)other + 16));
		*(int*)((byte*)e + 24) = *(int*)((byte*)other + 24);
		AssignString((EVBETIXString*)((byte*)e + 28), (EVBETIXString*)((byte*)other + 28));
		*((byte*)e + 32) = *((byte*)other + 32);
		AssignString((EVBETIXString*)((byte*)e + 36), (EVBETIXString*)((byte*)other + 36));
		return e;
	}

	/// <summary>
	/// Returns e without copying anything from the source.
	/// </summary>
	[SpecialName]
	internal unsafe static DagCleaner* AssignDagCleaner(DagCleaner* e, DagCleaner* A_0)
	{
		return e;
	}

	/// <summary>
	/// Takes no action on the log writer.
	/// </summary>
	internal unsafe static void InitLogWriter(CLogWriter* e)
	{
	}

	/// <summary>
	/// new string(char*) reads up to the first zero character, so s must be terminated.
	/// </summary>
	internal unsafe static string ToManagedString(char* s) => new string(s);

	/// <summary>
	/// Every call adds another subscription of auu to AssemblyResolve, so calling this twice runs
	/// the handler twice for each failed resolution.
	/// </summary>
	internal static void RegisterAssemblyResolver() => AppDomain.CurrentDomain.AssemblyResolve += auu;
}
