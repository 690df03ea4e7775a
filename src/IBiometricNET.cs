/*
 * Exposes an instance-based managed API over the native library BiometricLIB.dll. Every method
 * except SetDialog and SetProperty passes its arguments unchanged to a static import in
 * NativeMethod and returns that import's result. SetDialog and SetProperty call imports declared
 * in this class instead. Calls report success only as a bool, so any detail has to come from
 * GetLastErrorCode and GetLastErrorDesc. The class has no instance fields, so it keeps no state of
 * its own between calls.
 */
using System;
using System.Runtime.InteropServices;

namespace BiometricNET
{
   public class IBiometricNET
   {

     /// <summary>
     /// These constants repeat those in NativeMethod with the same values. NativeMethod has no
     /// access modifier and so is internal, which means code outside the assembly sees only this
     /// set. A change to one set has to be made to the other by hand.
     /// </summary>
     public const int MORPHO_NOT_SUPPORTED           = -100;

     public const int MORPHO_CBM_USB_READER          = 0x0100;

     /* » MORPHO_CBM specific errors */
     public const int MORPHO_CBM_ERR_THUMB_FILE_NOT_FOUND =  -30;
     public const int MORPHO_CBM_ERR_DIALOG_NOT_SET  =       -31;
     public const int MORPHO_CBM_ERR_USB_NAME_EMPTY  =       -32;
     public const int MORPHO_CBM_ERR_PWR_UP_FAIL     =       -33;
     public const int BIOMETRIC_TIMEOUT		= 0;
     public const int BIOMETRIC_THRESHOLD	= 5;
     /// <summary>
     /// The CBM_PK_* ids run consecutively from 1 to 10 with no gaps.
     /// </summary>
     public const int CBM_PK_COMP            = 1;
     public const int CBM_PK_MAT_NORM        = 2;
     public const int CBM_PK_COMP_NORM       = 3;
     public const int CBM_PK_MAT             = 4;
     public const int CBM_PK_ANSI_378        = 5;
     public const int CBM_PK_MINEX_A         = 6;
     public const int CBM_PK_ISO_FMR         = 7;
     public const int CBM_PK_ISO_FMC_NS      = 8;
     public const int CBM_PK_ISO_FMC_CS      = 9;
     public const int CBM_PK_ILO_FMR		 = 10;
	 /// <summary>
	 /// Passed by reference to SetProperty, so it is marshaled as a pointer to a sequential native
	 /// struct. The bool field marshals by default as a four-byte Win32 BOOL, so the struct is
	 /// eight bytes. Field order and size must match the native definition.
	 /// </summary>
	 public struct CBM_Properties
	 {
		 public bool bClearViewer;
		 public Int32 iTemplateType;
	 }
	 public struct CBM_RawImage
	 {
		 public bool bRawThumb;
	 }

	 /// <summary>
	 /// Handed to SetDialog by reference. Its three IntPtr fields are pointer-sized, so the struct
	 /// is 12 bytes in a 32-bit process and 24 in a 64-bit one. The native struct must use
	 /// pointer-sized fields in the same order.
	 /// </summary>
	 public struct P_CBM_DlgItem
	 {
		 public IntPtr hSyncMsg;
		 public IntPtr hStatusMsg;
		 public IntPtr hwndViewer;
	 }

     /// <summary>
     /// Every other call returns only a bool, so this and GetLastErrorDesc are the way to read the
     /// code and text the library reports.
     /// </summary>
     public int GetLastErrorCode()
     {
       return NativeMethod.GetLastErrorCode();
     }
     public string GetLastErrorDesc()
     {
      return NativeMethod.GetLastErrorDesc();
     }
	 public bool Connect()
     {
	    return NativeMethod.Connect();
     }
     /// <summary>
     /// Forwards PortNum to the export whose name is spelled exactly Conect. Connect above binds a
     /// separate, parameterless export.
     /// </summary>
     public bool Conect(int PortNum)
     {
	    return NativeMethod.Conect(PortNum);
     }
	 public bool Disconnect()
     {
	    return NativeMethod.Disconnect();
     }

     /// <summary>
     /// Declared here rather than in NativeMethod. With no CallingConvention given, this uses the
     /// platform default (StdCall on Windows). The return value is a one-byte bool, as in NativeMethod.
     /// </summary>
     [DllImport("BiometricLIB.dll", EntryPoint="SetDialog")][return: MarshalAs(UnmanagedType.I1)]
     public static extern bool orgSetDialog( ref P_CBM_DlgItem pDlgItem);

     /// <summary>
     /// P_CBM_DlgItem holds only IntPtr fields, so it is blittable and is pinned for the call. Any
     /// fields the library writes are visible in pDlgItem as soon as the call returns.
     /// </summary>
     public bool SetDialog(ref P_CBM_DlgItem pDlgItem)
     {
	    return orgSetDialog(ref pDlgItem);
     }

     [DllImport("BiometricLIB.dll", EntryPoint="SetProperty")][return: MarshalAs(UnmanagedType.I1)]
     public static extern bool orgSetProperty(ref CBM_Properties pCBMProperties);

     /// <summary>
     /// CBM_Properties contains a bool, so it is not blittable. The marshaler copies it into a
     /// native buffer before the call and copies it back afterwards. Values the library writes
     /// reach pCBMProperties only on return.
     /// </summary>
     public bool SetProperty(ref CBM_Properties pCBMProperties)
     {
	    return orgSetProperty(ref pCBMProperties);
     }
	 /// <summary>
	 /// The caller allocates pThumb. dwThumbLen is both sent to the library and read back from it,
	 /// so its value after the call comes from native code.
	 /// </summary>
	 public bool MorphoEnroll(byte[] pThumb, ref int dwThumbLen)
     {
	    return NativeMethod.MorphoEnroll(pThumb, ref dwThumbLen);
     }
	 
     /// <summary>
     /// Each buffer goes with its own length. The only result is the one-byte bool.
     /// </summary>
     public bool MorphoVerify(byte[] pLThumbBuffer, int dwLThumbBufferLen, byte[]  pRThumbBuffer, int dwRThumbBufferLen)
     {
	    return NativeMethod.MorphoVerify(pLThumbBuffer, dwLThumbBufferLen, pRThumbBuffer, dwRThumbBufferLen);
     }
     /// <summary>
     /// pImage is a byte buffer the native side writes the image into. dwThumbLen is
     /// passed by reference so the library can report a length through it.
     /// </summary>
     public bool CBM_MorphoGetRawImage(byte[] pImage, ref int dwThumbLen)
     {
	    return NativeMethod.MorphoGetRawImage(pImage, ref dwThumbLen);

     }
     /// <summary>
     /// Uses the same pattern as CBM_MorphoGetRawImage but binds the MorphoGetBMPImage export. The
     /// caller sizes pImage and reads dwThumbLen after the call.
     /// </summary>
     public bool CBM_MorphoGetBMPImage(byte[] pImage, ref int dwThumbLen)
     {
	    return NativeMethod.MorphoGetBMPImage(pImage, ref dwThumbLen);

     }
     /// <summary>
     /// MarshalAs on this wrapper's own parameters has no effect, because only extern declarations
     /// are marshaled. The U4 conversion that reaches native code comes from the matching
     /// NativeMethod declaration.
     /// </summary>
     public bool MorphoCreateDefineDatabase([MarshalAs(UnmanagedType.U4)] int m_i_maxRecord, byte m_i_finger_number, int m_i_DatabaseType)
     {
	    return NativeMethod.MorphoCreateDefineDatabase(m_i_maxRecord, m_i_finger_number, m_i_DatabaseType);
     }
     public bool MorphoCreateDatabase([MarshalAs(UnmanagedType.U4)] int m_i_maxRecord, byte m_i_finger_number)
     {
	    return NativeMethod.MorphoCreateDatabase(m_i_maxRecord, m_i_finger_number);
     }
	 
     /// <summary>
     /// m_cs_ID goes out as a null-terminated ANSI copy, in one direction only. length_id is sent
     /// alongside it as an unsigned 32-bit value.
     /// </summary>
     public bool MorphoDeleteUser(string m_cs_ID , [MarshalAs(UnmanagedType.U4)] int length_id)
     {
	    return NativeMethod.MorphoDeleteUser(m_cs_ID , length_id);
     }
     /// <summary>
     /// l_ul_lenTemplate2 carries no MarshalAs here or in NativeMethod, so it is sent as a signed
     /// four-byte int, which has the same size as the U4 lengths.
     /// </summary>
     public bool MorphoAdduser_Templates_FromFile(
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
											[MarshalAs(UnmanagedType.U4)] int length_template)
     {
	    // The target import uses Cdecl. Nothing checks the argument order at run time, so it must
	    // match the native signature exactly.
	    return NativeMethod.MorphoAdduser_Templates_FromFile(File_Buffer,
													   l_ul_lenTemplate,
													   File_Buffer2,
													   l_ul_lenTemplate2,
													   m_cs_ID,
													   length_id,
													   m_cs_Firstname,
													   length_Firstname,
													   m_cs_Lastname,
													   length_lastName,
													   m_uc_NbFingers,
													   Template_type,
													   length_template);

     }
     public bool MorphoAdduser_FromFile(byte[] File_Buffer,
									   [MarshalAs(UnmanagedType.U4)] int l_ul_lenTemplate,
									   string m_cs_ID,
									   [MarshalAs(UnmanagedType.U4)] int length_id,
									   string m_cs_Firstname,
									   [MarshalAs(UnmanagedType.U4)] int length_Firstname,
									   string m_cs_Lastname,
									   [MarshalAs(UnmanagedType.U4)] int length_lastName,
									   byte m_uc_NbFingers,
									   string Template_type,
									   [MarshalAs(UnmanagedType.U4)] int length_template)
     
     {
	     return NativeMethod.MorphoAdduser_FromFile(File_Buffer,
												l_ul_lenTemplate,
												m_cs_ID,
												length_id,
												m_cs_Firstname,
												length_Firstname,
												m_cs_Lastname,
												length_lastName,
												m_uc_NbFingers,
												Template_type,
												length_template);
     }

     /// <summary>
     /// No lengths are passed, so the caller must allocate each array large enough for whatever the
     /// library writes. The arrays are pinned, so after the call they hold the output directly.
     /// </summary>
     public bool MorphoIdentify(	byte[] l_puc_UserIDBuf,
								byte[] l_puc_FirstNameBuf,
								byte[] l_puc_LastNameBuf)
     {
	     return NativeMethod.MorphoIdentify(l_puc_UserIDBuf, 
											l_puc_FirstNameBuf, 
											l_puc_LastNameBuf);

     }

     /// <summary>
     /// Passes no template buffer, unlike the two FromFile methods. Only the identity strings,
     /// their lengths, the finger count and Template_type are sent.
     /// </summary>
     public bool MorphoAdduser_LiveEnroll(string m_cs_ID,
									   [MarshalAs(UnmanagedType.U4)] int length_id,
									   string m_cs_Firstname,
									   [MarshalAs(UnmanagedType.U4)] int length_Firstname,
									   string m_cs_Lastname,
									   [MarshalAs(UnmanagedType.U4)] int length_lastName,
									   byte m_uc_NbFingers,
									   string Template_type)
     { 
	return NativeMethod.MorphoAdduser_LiveEnroll( m_cs_ID,
													length_id,
													m_cs_Firstname,
													length_Firstname,
													m_cs_Lastname,
													length_lastName,
													m_uc_NbFingers,
													Template_type);
     }
     public bool Morpho_Delete_DataBase()
     { 
	    return NativeMethod.Morpho_Delete_DataBase();
     }
     /// <summary>
     /// The four counters are passed by reference as unsigned 32-bit values, and the library can
     /// overwrite each one. A native value above int.MaxValue reads back as a negative int.
     /// </summary>
     public bool MorphoBaseConfig([MarshalAs(UnmanagedType.U4)] ref int l_ul_UsedRecord, 
						   [MarshalAs(UnmanagedType.U4)] ref int l_ul_TotalRecord, 
						   [MarshalAs(UnmanagedType.U4)] ref int l_ul_FreeRecord,
						   [MarshalAs(UnmanagedType.U4)] ref int l_ul_NbField)
     { 
	    return NativeMethod.MorphoBaseConfig(ref l_ul_UsedRecord, ref l_ul_TotalRecord, ref l_ul_FreeRecord, ref l_ul_NbField);
     }

   }
}
