/*
 * Declares the P/Invoke bindings to BiometricLIB.dll that IBiometricNET forwards to, together with
 * copies of its constants and structs. Each import maps one static method to a named export and
 * fixes how arguments cross the boundary. Byte arrays are pinned so the library writes straight
 * into caller memory, string parameters go out as ANSI copies, lengths are 32-bit, and every bool
 * result is one byte. The calling convention is StdCall where stated, Cdecl for the two FromFile
 * add-user imports, and the platform default for the rest.
 */
using System;
using System.Runtime.InteropServices;

namespace BiometricNET
{
    /// <summary>
    /// Has no access modifier, so the class is internal to the assembly. All its methods are static
    /// externs, so no instance is needed.
    /// </summary>
    class NativeMethod
    {
        public const int MORPHO_NOT_SUPPORTED = -100;

        public const int MORPHO_CBM_USB_READER = 0x0100;

        /* » MORPHO_CBM specific errors */
        public const int MORPHO_CBM_ERR_THUMB_FILE_NOT_FOUND = -30;
        public const int MORPHO_CBM_ERR_DIALOG_NOT_SET = -31;
        public const int MORPHO_CBM_ERR_USB_NAME_EMPTY = -32;
        public const int MORPHO_CBM_ERR_PWR_UP_FAIL = -33;

	public const int BIOMETRIC_TIMEOUT		= 0;
	public const int BIOMETRIC_THRESHOLD	= 5;

    public const int CBM_PK_COMP            = 1;
    public const int CBM_PK_MAT_NORM        = 2;
    public const int CBM_PK_COMP_NORM       = 3;
    public const int CBM_PK_MAT             = 4;
    public const int CBM_PK_ANSI_378        = 5;
    public const int CBM_PK_MINEX_A         = 6;
    public const int CBM_PK_ISO_FMR         = 7;
    public const int CBM_PK_ISO_FMC_NS      = 8;
    public const int CBM_PK_ISO_FMC_CS      = 9;
    public const int CBM_PK_ILO_FMR			= 10;

    /// <summary>
    /// This struct has the same layout as IBiometricNET.CBM_Properties but is a separate type. A
    /// value of one cannot be passed where the other is expected.
    /// </summary>
    public struct CBM_Properties
    {
        public bool bClearViewer;
        public Int32  iTemplateType;
    }

    public struct CBM_RawImage
    {
        public bool bRawThumb;
    }

    public struct CBM_RdrName
    {
        public byte[] cRdrName;
        public Int64 ul_NbRdr;
    }

	   /// <summary>
	   /// EntryPoint fixes the export name the runtime looks up. A name the library does not export
	   /// fails with EntryPointNotFoundException on the first call, not when the class loads.
	   /// </summary>
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="Connect",
	    CharSet=CharSet.Ansi,
	    CallingConvention=CallingConvention.StdCall)][return: MarshalAs(UnmanagedType.I1)]public static extern bool Connect();
           /// <summary>
           /// PortNum is marshaled explicitly as a signed four-byte integer, the same as an
           /// unmarked int.
           /// </summary>
           [DllImport("BiometricLIB.dll",
	    EntryPoint="Conect",
	    CharSet=CharSet.Ansi,
	    CallingConvention=CallingConvention.StdCall)][return: MarshalAs(UnmanagedType.I1)]public static extern bool Conect([MarshalAs(UnmanagedType.I4)] int PortNum);

           [DllImport("BiometricLIB.dll",
	    EntryPoint="Disconnect",
	    CallingConvention=CallingConvention.StdCall)][return: MarshalAs(UnmanagedType.I1)]public static extern bool Disconnect();
	   /// <summary>
	   /// pThumb is pinned rather than copied, so the library writes directly into the caller's
	   /// array. dwThumbLen goes as a pointer to an unsigned 32-bit value that the library can read
	   /// and overwrite.
	   /// </summary>
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="MorphoEnroll",
	    CallingConvention=CallingConvention.StdCall)][return: MarshalAs(UnmanagedType.I1)]public static extern bool MorphoEnroll(
					byte[] pThumb,
			         [MarshalAs(UnmanagedType.U4)] ref int dwThumbLen);
	   /// <summary>
	   /// Each length is sent as an unsigned 32-bit value, so native code sees a negative int as a
	   /// large number. For example, -1 arrives as 4294967295.
	   /// </summary>
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="MorphoVerify",
	    CallingConvention=CallingConvention.StdCall)][return: MarshalAs(UnmanagedType.I1)]public static extern bool MorphoVerify(
				      byte[] pLThumbBuffer,
					   [MarshalAs(UnmanagedType.U4)] int dwLThumbBufferLen,
                    byte[]  pRThumbBuffer,
                    [MarshalAs(UnmanagedType.U4)] int dwRThumbBufferLen);
	   /// <summary>
	   /// Takes the same form as MorphoEnroll: a caller-allocated pinned buffer plus a by-reference
	   /// U4 length.
	   /// </summary>
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="MorphoGetRawImage",
	    CallingConvention=CallingConvention.StdCall)][return: MarshalAs(UnmanagedType.I1)]public static extern bool MorphoGetRawImage(byte[] pImage, 
                   [MarshalAs(UnmanagedType.U4)] ref int dwThumbLen);
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="MorphoGetBMPImage",
	    CallingConvention=CallingConvention.StdCall)][return: MarshalAs(UnmanagedType.I1)]public static extern bool MorphoGetBMPImage(byte[] pImage, 
			       [MarshalAs(UnmanagedType.U4)] ref int dwThumbLen);
	   /// <summary>
	   /// No CallingConvention is given here, so this import and the others below without one take
	   /// the platform default, which is StdCall on 32-bit Windows. On 64-bit Windows there is a
	   /// single convention and the difference disappears. m_i_finger_number crosses as one
	   /// unsigned byte.
	   /// </summary>
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="MorphoCreateDefineDatabase")][return: MarshalAs(UnmanagedType.I1)]public static extern bool MorphoCreateDefineDatabase([MarshalAs(UnmanagedType.U4)] int m_i_maxRecord,
			       byte m_i_finger_number, 
			       int m_i_DatabaseType);
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="MorphoCreateDatabase")][return: MarshalAs(UnmanagedType.I1)]public static extern bool MorphoCreateDatabase([MarshalAs(UnmanagedType.U4)] int m_i_maxRecord,
			       byte m_i_finger_number);
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="Morpho_Delete_DataBase")][return: MarshalAs(UnmanagedType.I1)]public static extern bool Morpho_Delete_DataBase();
	   /// <summary>
	   /// Under Cdecl the caller removes the arguments from the stack, so on 32-bit Windows this
	   /// attribute must match how the export was built or the stack is corrupted. CharSet.Ansi
	   /// converts each string to a null-terminated copy in the system ANSI code page, and
	   /// characters outside that code page may be replaced by a best-fit or '?' character.
	   /// </summary>
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="MorphoAdduser_Templates_FromFile",
		CharSet = CharSet.Ansi,
		CallingConvention=CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]public static extern bool MorphoAdduser_Templates_FromFile(
					byte[] File_Buffer,
					[MarshalAs(UnmanagedType.U4)] int l_ul_lenTemplate,
					byte[] File_Buffer2,
					int  l_ul_lenTemplate2,
					string m_cs_ID,
					[MarshalAs(UnmanagedType.U4)] int length_id,
					string m_cs_Firstname,
					[MarshalAs(UnmanagedType.U4)] int length_Firstname,
					string m_cs_Lastname,
					[MarshalAs(UnmanagedType.U4)] int length_lastName,
					byte m_uc_NbFingers,
					string Template_type,
					[MarshalAs(UnmanagedType.U4)] int length_template);
	   /// <summary>
	   /// Uses the same marshaling as the Templates import but with a single buffer. Native code
	   /// receives each terminated string and the separate length passed with it.
	   /// </summary>
	   [DllImport("BiometricLIB.dll",
		CharSet = CharSet.Ansi,
	    EntryPoint="MorphoAdduser_FromFile",
		CallingConvention=CallingConvention.Cdecl)][return: MarshalAs(UnmanagedType.I1)]public static extern bool MorphoAdduser_FromFile(
					byte[] File_Buffer,
					[MarshalAs(UnmanagedType.U4)] int l_ul_lenTemplate,
					string m_cs_ID,
					[MarshalAs(UnmanagedType.U4)] int length_id,
					string m_cs_Firstname,
					[MarshalAs(UnmanagedType.U4)] int length_Firstname,
					string m_cs_Lastname,
					[MarshalAs(UnmanagedType.U4)] int length_lastName,
					byte m_uc_NbFingers,
					string Template_type,
					[MarshalAs(UnmanagedType.U4)] int length_template);

	   /// <summary>
	   /// Omits CharSet, which for DllImport defaults to Ansi, so its strings marshal the same way
	   /// as in the FromFile imports.
	   /// </summary>
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="MorphoAdduser_LiveEnroll")][return: MarshalAs(UnmanagedType.I1)]public static extern bool MorphoAdduser_LiveEnroll(
					string m_cs_ID,
					[MarshalAs(UnmanagedType.U4)] int length_id,
					string m_cs_Firstname,
					[MarshalAs(UnmanagedType.U4)] int length_Firstname,
					string m_cs_Lastname,
					[MarshalAs(UnmanagedType.U4)] int length_lastName,
					byte m_uc_NbFingers,
					string Template_type);

	   /// <summary>
	   /// Each array is pinned and passed as a bare pointer with no size, so native code cannot
	   /// tell how large the caller made it.
	   /// </summary>
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="MorphoIdentify")][return: MarshalAs(UnmanagedType.I1)]public static extern bool MorphoIdentify(	byte[] l_puc_UserIDBuf,
					byte[] l_puc_FirstNameBuf,
					byte[] l_puc_LastNameBuf);

	   /// <summary>
	   /// Each ref int goes as a pointer to a four-byte value that native code may read and
	   /// overwrite.
	   /// </summary>
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="MorphoBaseConfig")][return: MarshalAs(UnmanagedType.I1)]public static extern bool MorphoBaseConfig( [MarshalAs(UnmanagedType.U4)] ref int l_ul_UsedRecord, 
									 [MarshalAs(UnmanagedType.U4)] ref int l_ul_TotalRecord, 
									 [MarshalAs(UnmanagedType.U4)] ref int l_ul_FreeRecord,
									 [MarshalAs(UnmanagedType.U4)] ref int l_ul_NbField); 

	   [DllImport("BiometricLIB.dll",
	    EntryPoint="MorphoDeleteUser")][return: MarshalAs(UnmanagedType.I1)]public static extern bool MorphoDeleteUser(string m_cs_ID ,
					[MarshalAs(UnmanagedType.U4)] int length_id); 

	   /// <summary>
	   /// Returns a plain four-byte int with no marshaling attribute. It is the only import here
	   /// that returns neither a bool nor a string.
	   /// </summary>
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="GetLastErrorCode",
	    CallingConvention=CallingConvention.StdCall)]public static extern int GetLastErrorCode();
	   /// <summary>
	   /// LPTStr reads the returned pointer as a UTF-16 string on Windows, while the string
	   /// parameters elsewhere are ANSI. For a string return value the marshaler copies the text
	   /// and frees the native pointer with CoTaskMemFree, so the library has to allocate it that
	   /// way.
	   /// </summary>
	   [DllImport("BiometricLIB.dll",
	    EntryPoint="GetLastErrorDesc",
	    CallingConvention=CallingConvention.StdCall)][return: MarshalAs(UnmanagedType.LPTStr)]public static extern string GetLastErrorDesc();
    }
}
