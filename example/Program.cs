using System;
using System.Text;

namespace BiometricNET.Example
{
   /// <summary>
   /// Enrolls the thumb on the reader's sensor as a user, identifies it and prints the database
   /// figures. With the stand-in of stubs/, the thumb is the image in thumb.pgm.
   /// </summary>
   class Program
   {
     static readonly IBiometricNET reader = new IBiometricNET();

     /// <summary>
     /// Prints the reader's last error after a false result.
     /// </summary>
     static bool Check(bool result, string call)
     {
       if (!result)
         Console.WriteLine(call + " failed: " + reader.GetLastErrorCode() + " " + reader.GetLastErrorDesc());
       return result;
     }

     static string Text(byte[] buffer)
     {
       return Encoding.ASCII.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0));
     }

     static int Main()
     {
       IBiometricNET.P_CBM_DlgItem dialog = new IBiometricNET.P_CBM_DlgItem();
       byte[] id = new byte[64], firstName = new byte[64], lastName = new byte[64];
       int used = 0, total = 0, free = 0, fields = 0;
       if (!Check(reader.Connect(), "Connect"))
         return 1;
       bool done = Check(reader.SetDialog(ref dialog), "SetDialog")
         && Check(reader.MorphoCreateDatabase(100, 1), "MorphoCreateDatabase");
       if (done)
       {
         done = Check(reader.MorphoAdduser_LiveEnroll("42", 2, "Ada", 3, "Lovelace", 8, 1, "CBM_PK_COMP"), "MorphoAdduser_LiveEnroll")
           && Check(reader.MorphoIdentify(id, firstName, lastName), "MorphoIdentify")
           && Check(reader.MorphoBaseConfig(ref used, ref total, ref free, ref fields), "MorphoBaseConfig");
         if (done)
         {
           Console.WriteLine("Identified user " + Text(id) + ": " + Text(firstName) + " " + Text(lastName));
           Console.WriteLine("Database: " + used + " used, " + total + " total, " + free + " free records, " + fields + " fields");
         }
         done &= Check(reader.Morpho_Delete_DataBase(), "Morpho_Delete_DataBase");
       }
       done &= Check(reader.Disconnect(), "Disconnect");
       return done ? 0 : 1;
     }
   }
}
