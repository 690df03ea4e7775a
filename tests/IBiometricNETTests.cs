using System;
using System.IO;
using System.Text;
using BiometricNET;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BiometricNET.Tests
{
   /// <summary>
   /// Calls IBiometricNET as a caller does, with the stand-in for BiometricLIB.dll loaded. Each test
   /// starts connected with no database and writes its own thumb.pgm.
   /// </summary>
   public class IBiometricNETTests
   {
     /* The stand-in's own error codes, from the top of stubs/BiometricLIB.c */
     const int NOT_CONNECTED = -1, BAD_PORT = -2, BUFFER_TOO_SMALL = -4, NO_MATCH = -5, NO_IMAGE = -6,
               DB_EXISTS = -7, NO_DB = -8, DB_FULL = -9, USER_EXISTS = -10, EMPTY_ID = -11,
               UNKNOWN_USER = -12, TOO_MANY_FINGERS = -13;

     readonly IBiometricNET reader = new IBiometricNET();

     /// <summary>
     /// Morpho_Delete_DataBase's result is ignored because it fails when no database is left from a
     /// previous test, and either way the test then starts with none. WriteThumb(1) restores the
     /// default thumb, which a test may have changed or deleted.
     /// </summary>
     public IBiometricNETTests()
     {
       Assert.True(reader.Connect());
       reader.Morpho_Delete_DataBase();
       WriteThumb(1);
     }

     /// <summary>
     /// Writes a binary PGM of width 3, height 2 and maximum value 255, followed by six pixel
     /// bytes. Only the first pixel depends on shade, so shades 1 and 2 give two different thumbs.
     /// </summary>
     static void WriteThumb(byte shade)
     {
       File.WriteAllBytes("thumb.pgm", [.. Encoding.ASCII.GetBytes("P5 3 2 255\n"), shade, 0, 255, 40, 80, 120]);
     }

     void SetDialog()
     {
       IBiometricNET.P_CBM_DlgItem dialog = new IBiometricNET.P_CBM_DlgItem();
       Assert.True(reader.SetDialog(ref dialog));
     }

     /// <summary>
     /// len goes in as the buffer size and comes back as the template length. The slice drops the
     /// unused tail, so two enrolls of the same image compare equal.
     /// </summary>
     byte[] Enroll()
     {
       byte[] template = new byte[64];
       int len = template.Length;
       Assert.True(reader.MorphoEnroll(template, ref len));
       return template[..len];
     }

     /// <summary>
     /// The id length is taken from id itself, so an empty id reaches the reader with length 0. The
     /// other arguments are fixed for every user added this way.
     /// </summary>
     bool AddFromFile(byte[] template, string id, byte fingers = 1)
     {
       return reader.MorphoAdduser_FromFile(template, template.Length, id, id.Length, "Ada", 3, "Lovelace", 8, fingers, "PK_COMP", 7);
     }

     bool LiveEnroll(string id)
     {
       return reader.MorphoAdduser_LiveEnroll(id, id.Length, "Alan", 4, "Turing", 6, 1, "PK_COMP");
     }

     /// <summary>
     /// Returns the id, first name and last name of the matched user. Each must be zero-terminated
     /// within its 32 bytes, or GetString throws on the count of -1 from IndexOf.
     /// </summary>
     string[] Identify()
     {
       byte[][] buffers = { new byte[32], new byte[32], new byte[32] };
       Assert.True(reader.MorphoIdentify(buffers[0], buffers[1], buffers[2]));
       return Array.ConvertAll(buffers, b => Encoding.ASCII.GetString(b, 0, Array.IndexOf(b, (byte)0)));
     }

     int[] BaseConfig()
     {
       // Starting at -1 makes a figure the reader never wrote stand out from a real 0.
       int used = -1, total = -1, free = -1, fields = -1;
       Assert.True(reader.MorphoBaseConfig(ref used, ref total, ref free, ref fields));
       // The order is used records, total records, free records, fields.
       return new[] { used, total, free, fields };
     }

     void AssertFails(bool result, int code)
     {
       Assert.False(result);
       Assert.Equal(code, reader.GetLastErrorCode());
       Assert.False(string.IsNullOrEmpty(reader.GetLastErrorDesc()));
     }

     [Fact]
     public void ConnectAndDisconnectOpenAndCloseTheReaderWhoseDatabaseStays()
     {
       Assert.True(reader.MorphoCreateDatabase(5, 1));
       Assert.True(reader.Disconnect());
       AssertFails(reader.MorphoCreateDatabase(5, 1), NOT_CONNECTED);
       // Conect is called with port 1 here. Reading a total of 5 afterwards shows that the
       // database made before the disconnect survived it.
       Assert.True(reader.Conect(1));
       Assert.Equal(5, BaseConfig()[1]);
     }

     [Fact]
     public void LastErrorReportsTheFailureAndSuccessClearsIt()
     {
       Assert.False(reader.Conect(0));
       Assert.Equal(BAD_PORT, reader.GetLastErrorCode());
       Assert.Equal("The port number names no port", reader.GetLastErrorDesc());
       // A successful call resets the last error, so the error code and description only describe
       // the most recent call.
       Assert.True(reader.Connect());
       Assert.Equal(0, reader.GetLastErrorCode());
       Assert.Equal("No error", reader.GetLastErrorDesc());
     }

     [Fact]
     public void SetDialogLetsTheReaderCapture()
     {
       int len = 64;
       AssertFails(reader.MorphoEnroll(new byte[64], ref len), IBiometricNET.MORPHO_CBM_ERR_DIALOG_NOT_SET);
       SetDialog();
       Assert.NotEmpty(Enroll());
     }

     [Fact]
     public void SetPropertySetsTheTemplateType()
     {
       SetDialog();
       IBiometricNET.CBM_Properties properties = new IBiometricNET.CBM_Properties { bClearViewer = true, iTemplateType = IBiometricNET.CBM_PK_ISO_FMR };
       Assert.True(reader.SetProperty(ref properties));
       // The first byte of a template is its type, which SetProperty chose here.
       Assert.Equal(IBiometricNET.CBM_PK_ISO_FMR, Enroll()[0]);
     }

     [Fact]
     public void MorphoEnrollGivesOneTemplateAnImage()
     {
       SetDialog();
       byte[] first = Enroll();
       Assert.Equal(IBiometricNET.CBM_PK_COMP, first[0]);
       // Capturing the same image twice yields the identical template, so templates act as
       // fingerprints of the image.
       Assert.Equal(first, Enroll());
       WriteThumb(2);
       Assert.NotEqual(first, Enroll());
     }

     [Fact]
     public void MorphoVerifyMatchesEitherTemplate()
     {
       SetDialog();
       byte[] thumb = Enroll();
       WriteThumb(2);
       byte[] other = Enroll();
       WriteThumb(1);
       // The live thumb is shade 1 again and matches thumb. Verify succeeds whichever argument
       // slot holds the matching template.
       Assert.True(reader.MorphoVerify(other, other.Length, thumb, thumb.Length));
       Assert.True(reader.MorphoVerify(thumb, thumb.Length, other, other.Length));
     }

     [Fact]
     public void ImagesAreTheLastCapture()
     {
       SetDialog();
       Enroll();
       byte[] raw = new byte[10];
       int len = raw.Length;
       Assert.True(reader.CBM_MorphoGetRawImage(raw, ref len));
       Assert.Equal(new byte[] { 1, 0, 255, 40, 80, 120 }, raw[..len]);
       byte[] bmp = new byte[2000];
       len = bmp.Length;
       Assert.True(reader.CBM_MorphoGetBMPImage(bmp, ref len));
       // 54 header bytes, plus 1024 for a 256-entry palette of 4 bytes each, plus 2 rows. Each row
       // is 3 pixels padded to 4 bytes, giving 1086.
       Assert.Equal(54 + 1024 + 2 * 4, len);
       Assert.Equal("BM", Encoding.ASCII.GetString(bmp, 0, 2));
       // Pixel data starts at 54 + 1024 = 1078. The rows are stored bottom-up: 40, 80, 120 with a
       // pad byte, then 1, 0, 255 with a pad byte.
       Assert.Equal(new byte[] { 40, 80, 120, 0, 1, 0, 255, 0 }, bmp[1078..len]);
     }

     [Fact]
     public void CreateDatabaseTakesRecordsAndFingers()
     {
       Assert.True(reader.MorphoCreateDatabase(5, 1));
       Assert.Equal(5, BaseConfig()[1]);
       Assert.True(reader.Morpho_Delete_DataBase());
       Assert.True(reader.MorphoCreateDefineDatabase(3, 2, 0));
       Assert.Equal(3, BaseConfig()[1]);
       // Adding a user with two fingers succeeds because this database was defined with 2 fingers.
       Assert.True(AddFromFile(new byte[9], "1", 2));
     }

     [Fact]
     public void AddUserFromFileStoresItsTemplates()
     {
       SetDialog();
       byte[] thumb = Enroll();
       WriteThumb(2);
       byte[] other = Enroll();
       Assert.True(reader.MorphoCreateDatabase(5, 2));
       // The id length of 2 cuts "42x" to "42", which is what Identify later returns.
       Assert.True(reader.MorphoAdduser_FromFile(thumb, thumb.Length, "42x", 2, "Ada", 3, "Lovelace", 8, 1, "PK_COMP", 7));
       // The first template is nine zero bytes and the second is the shade 2 capture. Identifying
       // with the current shade 2 thumb therefore finds this user through the second template.
       Assert.True(reader.MorphoAdduser_Templates_FromFile(new byte[9], 9, other, other.Length, "7", 1, "Grace", 5, "Hopper", 6, 2, "PK_COMP", 7));
       Assert.Equal(new[] { "7", "Grace", "Hopper" }, Identify());
       WriteThumb(1);
       Assert.Equal(new[] { "42", "Ada", "Lovelace" }, Identify());
     }

     [Fact]
     public void LiveEnrollAddsTheCapturedThumb()
     {
       SetDialog();
       Assert.True(reader.MorphoCreateDatabase(5, 1));
       Assert.True(LiveEnroll("42"));
       Assert.Equal(1, BaseConfig()[0]);
       Assert.Equal(new[] { "42", "Alan", "Turing" }, Identify());
     }

     [Fact]
     public void IdentifyFindsTheUserOfTheThumb()
     {
       SetDialog();
       Assert.True(reader.MorphoCreateDatabase(5, 1));
       Assert.True(LiveEnroll("1"));
       WriteThumb(2);
       // A second user is added under the shade 2 thumb, so two different thumbs are on file.
       // Restoring shade 1 must pick out user "1".
       Assert.True(reader.MorphoAdduser_LiveEnroll("2", 1, "Grace", 5, "Hopper", 6, 1, "PK_COMP"));
       WriteThumb(1);
       Assert.Equal(new[] { "1", "Alan", "Turing" }, Identify());
     }

     [Fact]
     public void DeleteUserRemovesTheRecord()
     {
       SetDialog();
       Assert.True(reader.MorphoCreateDatabase(5, 1));
       Assert.True(LiveEnroll("42"));
       Assert.True(reader.MorphoDeleteUser("42", 2));
       Assert.Equal(0, BaseConfig()[0]);
       // With the only record gone, nothing can match the thumb.
       AssertFails(reader.MorphoIdentify(new byte[32], new byte[32], new byte[32]), NO_MATCH);
     }

     [Fact]
     public void DeleteDataBaseRemovesItAndItsRecords()
     {
       Assert.True(reader.MorphoCreateDatabase(5, 1));
       Assert.True(AddFromFile(new byte[9], "1"));
       Assert.True(reader.Morpho_Delete_DataBase());
       AssertFails(reader.MorphoDeleteUser("1", 1), NO_DB);
       Assert.True(reader.MorphoCreateDatabase(5, 1));
       // A recreated database starts empty, so the delete removed the records and not only the
       // database.
       Assert.Equal(0, BaseConfig()[0]);
     }

     [Fact]
     public void BaseConfigGivesTheFigures()
     {
       Assert.True(reader.MorphoCreateDatabase(10, 1));
       Assert.True(AddFromFile(new byte[9], "1"));
       // One of 10 records is used, which leaves 9 free.
       Assert.Equal(new[] { 1, 10, 9, 2 }, BaseConfig());
     }

     [Fact]
     public void CallsFailWhileNotConnected()
     {
       IBiometricNET.P_CBM_DlgItem dialog = new IBiometricNET.P_CBM_DlgItem();
       IBiometricNET.CBM_Properties properties = new IBiometricNET.CBM_Properties { iTemplateType = 1 };
       int len = 64;
       Assert.True(reader.Disconnect());
       AssertFails(reader.SetDialog(ref dialog), NOT_CONNECTED);
       AssertFails(reader.SetProperty(ref properties), NOT_CONNECTED);
       AssertFails(reader.MorphoEnroll(new byte[64], ref len), NOT_CONNECTED);
       AssertFails(reader.CBM_MorphoGetRawImage(new byte[64], ref len), NOT_CONNECTED);
       AssertFails(reader.Morpho_Delete_DataBase(), NOT_CONNECTED);
       // A second Disconnect also fails, since the first one already closed the reader.
       AssertFails(reader.Disconnect(), NOT_CONNECTED);
     }

     [Fact]
     public void CaptureFailsWithNoThumbFileAndImagesBeforeAnyCapture()
     {
       int len = 2000;
       // No capture has happened yet in this test, so there is no last image to return.
       AssertFails(reader.CBM_MorphoGetRawImage(new byte[2000], ref len), NO_IMAGE);
       AssertFails(reader.CBM_MorphoGetBMPImage(new byte[2000], ref len), NO_IMAGE);
       SetDialog();
       File.Delete("thumb.pgm");
       AssertFails(reader.MorphoEnroll(new byte[64], ref len), IBiometricNET.MORPHO_CBM_ERR_THUMB_FILE_NOT_FOUND);
     }

     [Fact]
     public void SetPropertyRefusesUnsupportedTemplateTypes()
     {
       // Types 0 and 11 are both refused.
       foreach (int type in new[] { 0, 11 })
       {
         IBiometricNET.CBM_Properties properties = new IBiometricNET.CBM_Properties { iTemplateType = type };
         AssertFails(reader.SetProperty(ref properties), IBiometricNET.MORPHO_NOT_SUPPORTED);
       }
     }

     [Fact]
     public void TooSmallBufferFailsAndReportsTheLengthNeeded()
     {
       SetDialog();
       int len = 4;
       AssertFails(reader.MorphoEnroll(new byte[4], ref len), BUFFER_TOO_SMALL);
       // The failed call still writes back the length it needed, 9 bytes, so a caller can resize
       // and retry.
       Assert.Equal(9, len);
     }

     [Fact]
     public void NoMatchFailsVerifyAndIdentify()
     {
       SetDialog();
       byte[] thumb = Enroll();
       Assert.True(reader.MorphoCreateDatabase(5, 1));
       Assert.True(AddFromFile(thumb, "1"));
       WriteThumb(2);
       // Both arguments are the shade 1 template, but the live thumb is now shade 2. Verify
       // therefore fails even with identical templates.
       AssertFails(reader.MorphoVerify(thumb, thumb.Length, thumb, thumb.Length), NO_MATCH);
       AssertFails(reader.MorphoIdentify(new byte[32], new byte[32], new byte[32]), NO_MATCH);
     }

     [Fact]
     public void DatabaseCallsFailWhenItExistsOrIsMissing()
     {
       AssertFails(AddFromFile(new byte[9], "1"), NO_DB);
       int used = 0;
       // Passing the same variable for all four figures is enough here because the call is
       // expected to fail.
       AssertFails(reader.MorphoBaseConfig(ref used, ref used, ref used, ref used), NO_DB);
       Assert.True(reader.MorphoCreateDatabase(5, 1));
       AssertFails(reader.MorphoCreateDefineDatabase(5, 1, 0), DB_EXISTS);
       AssertFails(reader.MorphoDeleteUser("1", 1), UNKNOWN_USER);
     }

     [Fact]
     public void AddUserFailsOnEmptyOrDuplicateIdTooManyFingersOrAFullDatabase()
     {
       // A database of one record with one finger lets a single test hit the empty id, the excess
       // fingers and the full database.
       Assert.True(reader.MorphoCreateDatabase(1, 1));
       AssertFails(AddFromFile(new byte[9], ""), EMPTY_ID);
       AssertFails(AddFromFile(new byte[9], "1", 2), TOO_MANY_FINGERS);
       Assert.True(AddFromFile(new byte[9], "1"));
       AssertFails(AddFromFile(new byte[9], "2"), DB_FULL);
       Assert.True(reader.Morpho_Delete_DataBase());
       // A capacity of 2 leaves room for the second "1", so the failure comes from the duplicate
       // id and not from a full database.
       Assert.True(reader.MorphoCreateDatabase(2, 1));
       Assert.True(AddFromFile(new byte[9], "1"));
       AssertFails(AddFromFile(new byte[9], "1"), USER_EXISTS);
     }
   }
}
