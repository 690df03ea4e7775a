/*
 * Stand-in for BiometricLIB.dll, the native library of a fingerprint reader, and for the reader
 * itself: neither is on these machines. The thumb on the sensor is the binary PGM image in the
 * file thumb.pgm in the working directory. Templates, matching, images and the reader's database
 * (kept in memory) are computed from that image and from the calls. The build compiles it with
 * gcc into each output folder that loads it, as BiometricLIB.dll.so.
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <uchar.h>

/* Error codes that src/ names */
#define MORPHO_NOT_SUPPORTED                -100
#define MORPHO_CBM_ERR_THUMB_FILE_NOT_FOUND  -30
#define MORPHO_CBM_ERR_DIALOG_NOT_SET        -31

/* The stand-in's own error codes */
#define ERR_NOT_CONNECTED     -1
#define ERR_BAD_PORT          -2
#define ERR_BAD_THUMB_FILE    -3
#define ERR_BUFFER_TOO_SMALL  -4
#define ERR_NO_MATCH          -5
#define ERR_NO_IMAGE          -6
#define ERR_DB_EXISTS         -7
#define ERR_NO_DB             -8
#define ERR_DB_FULL           -9
#define ERR_USER_EXISTS      -10
#define ERR_EMPTY_ID         -11
#define ERR_UNKNOWN_USER     -12
#define ERR_TOO_MANY_FINGERS -13
#define ERR_BAD_FINGERS      -14

/* A template is its type, then a 64-bit digest of the thumb's pixels. */
#define TEMPLATE_LEN 9

typedef struct { int32_t bClearViewer; int32_t iTemplateType; } CBM_Properties;
typedef struct { void *hSyncMsg; void *hStatusMsg; void *hwndViewer; } P_CBM_DlgItem;
typedef struct { unsigned char data[TEMPLATE_LEN]; uint32_t len; } Template;

typedef struct Record
{
    char *id, *firstName, *lastName, *templateType;
    Template templates[2];
    int templateCount;
    struct Record *next;
} Record;

static int lastCode;
static const char *lastDesc = "No error";

static bool connected, dialogSet;
static P_CBM_DlgItem dialog;
static CBM_Properties properties = { 0, 1 };
static unsigned char *image;
static uint32_t imageWidth, imageHeight;

/* The database is on the reader, so it outlives Disconnect. */
static struct
{
    bool exists;
    uint32_t maxRecord, used;
    unsigned char fingers;
    int32_t type;
    Record *records;
} db;

static bool fail(int code, const char *desc)
{
    lastCode = code;
    lastDesc = desc;
    return false;
}

static bool ok(void)
{
    lastCode = 0;
    lastDesc = "No error";
    return true;
}

static bool checkConnected(void)
{
    return connected || fail(ERR_NOT_CONNECTED, "The reader is not connected");
}

static bool checkDatabase(void)
{
    return checkConnected() && (db.exists || fail(ERR_NO_DB, "There is no database"));
}

/* Opening the reader starts a new session: no dialog, no capture, default properties. */
static bool openReader(void)
{
    connected = true;
    dialogSet = false;
    properties = (CBM_Properties){ 0, 1 };
    free(image);
    image = NULL;
    return ok();
}

static Template makeTemplate(const unsigned char *data, uint32_t len)
{
    Template t = { { 0 }, len };
    if (data)
        memcpy(t.data, data, len < TEMPLATE_LEN ? len : TEMPLATE_LEN);
    return t;
}

static bool match(const Template *a, const Template *b)
{
    return a->len == TEMPLATE_LEN && b->len == TEMPLATE_LEN && !memcmp(a->data + 1, b->data + 1, 8);
}

/* Reads the thumb on the sensor, keeps its image and makes its template. */
static bool capture(Template *t)
{
    if (!checkConnected())
        return false;
    if (!dialogSet)
        return fail(MORPHO_CBM_ERR_DIALOG_NOT_SET, "The dialog items are not set");
    FILE *f = fopen("thumb.pgm", "rb");
    if (!f)
        return fail(MORPHO_CBM_ERR_THUMB_FILE_NOT_FOUND, "The thumb file thumb.pgm is not found");
    unsigned width, height, max;
    unsigned char *pixels = NULL;
    bool read = fscanf(f, "P5 %u %u %u", &width, &height, &max) == 3 && max == 255
        && width > 0 && height > 0 && width <= 10000 && height <= 10000 && fgetc(f) != EOF
        && (pixels = malloc((size_t)width * height))
        && fread(pixels, 1, (size_t)width * height, f) == (size_t)width * height;
    fclose(f);
    if (!read)
    {
        free(pixels);
        return fail(ERR_BAD_THUMB_FILE, "The thumb file is not a binary PGM image");
    }
    free(image);
    image = pixels;
    imageWidth = width;
    imageHeight = height;
    uint64_t digest = 14695981039346656037u; /* FNV-1a */
    for (size_t i = 0; i < (size_t)width * height; i++)
        digest = (digest ^ pixels[i]) * 1099511628211u;
    unsigned char data[TEMPLATE_LEN] = { (unsigned char)properties.iTemplateType };
    memcpy(data + 1, &digest, 8);
    *t = makeTemplate(data, TEMPLATE_LEN);
    return true;
}

/* Fills a caller's buffer: len comes in as its size and goes out as the length written or needed. */
static bool fill(unsigned char *buffer, uint32_t *len, const void *data, uint32_t n)
{
    uint32_t size = *len;
    *len = n;
    if (size < n)
        return fail(ERR_BUFFER_TOO_SMALL, "The buffer is too small");
    memcpy(buffer, data, n);
    return ok();
}

/* A string read by its length argument. */
static char *text(const char *s, uint32_t len)
{
    return strndup(s ? s : "", len);
}

static Record **find(const char *id)
{
    Record **r = &db.records;
    while (*r && strcmp((*r)->id, id))
        r = &(*r)->next;
    return r;
}

static bool canAdd(const char *id, uint32_t idLen, unsigned char fingers)
{
    if (!checkDatabase())
        return false;
    if (idLen == 0 || !id || !*id)
        return fail(ERR_EMPTY_ID, "The user ID is empty");
    if (db.used >= db.maxRecord)
        return fail(ERR_DB_FULL, "The database is full");
    char *key = text(id, idLen);
    bool there = *find(key) != NULL;
    free(key);
    if (there)
        return fail(ERR_USER_EXISTS, "The user ID is already in the database");
    if (fingers > db.fingers)
        return fail(ERR_TOO_MANY_FINGERS, "More fingers than the database takes");
    return true;
}

static bool addUser(const Template *templates, int count, const char *id, uint32_t idLen,
                    const char *firstName, uint32_t firstLen, const char *lastName, uint32_t lastLen,
                    const char *templateType, uint32_t typeLen)
{
    Record *r = calloc(1, sizeof *r);
    r->id = text(id, idLen);
    r->firstName = text(firstName, firstLen);
    r->lastName = text(lastName, lastLen);
    r->templateType = text(templateType, typeLen);
    memcpy(r->templates, templates, count * sizeof *templates);
    r->templateCount = count;
    r->next = db.records;
    db.records = r;
    db.used++;
    return ok();
}

static void freeRecord(Record *r)
{
    free(r->id);
    free(r->firstName);
    free(r->lastName);
    free(r->templateType);
    free(r);
}

static void put(unsigned char *p, uint32_t value, int bytes)
{
    for (int i = 0; i < bytes; i++)
        p[i] = (unsigned char)(value >> 8 * i);
}

int GetLastErrorCode(void)
{
    return lastCode;
}

char16_t *GetLastErrorDesc(void)
{
    size_t n = strlen(lastDesc);
    char16_t *desc = malloc((n + 1) * sizeof *desc);
    for (size_t i = 0; i <= n; i++)
        desc[i] = (unsigned char)lastDesc[i];
    return desc;
}

bool Connect(void)
{
    return openReader();
}

bool Conect(int32_t PortNum)
{
    return PortNum < 1 ? fail(ERR_BAD_PORT, "The port number names no port") : openReader();
}

bool Disconnect(void)
{
    if (!checkConnected())
        return false;
    connected = false;
    return ok();
}

bool SetDialog(const P_CBM_DlgItem *pDlgItem)
{
    if (!checkConnected())
        return false;
    dialog = *pDlgItem;
    dialogSet = true;
    return ok();
}

bool SetProperty(const CBM_Properties *pCBMProperties)
{
    if (!checkConnected())
        return false;
    if (pCBMProperties->iTemplateType < 1 || pCBMProperties->iTemplateType > 10)
        return fail(MORPHO_NOT_SUPPORTED, "The template type is not supported");
    properties = *pCBMProperties;
    return ok();
}

bool MorphoEnroll(unsigned char *pThumb, uint32_t *dwThumbLen)
{
    Template t;
    return capture(&t) && fill(pThumb, dwThumbLen, t.data, t.len);
}

bool MorphoVerify(const unsigned char *pLThumbBuffer, uint32_t dwLThumbBufferLen,
                  const unsigned char *pRThumbBuffer, uint32_t dwRThumbBufferLen)
{
    Template t, left = makeTemplate(pLThumbBuffer, dwLThumbBufferLen);
    Template right = makeTemplate(pRThumbBuffer, dwRThumbBufferLen);
    if (!capture(&t))
        return false;
    return match(&t, &left) || match(&t, &right) ? ok() : fail(ERR_NO_MATCH, "The thumb matches no template");
}

bool MorphoGetRawImage(unsigned char *pImage, uint32_t *dwThumbLen)
{
    if (!checkConnected())
        return false;
    if (!image)
        return fail(ERR_NO_IMAGE, "No thumb has been captured");
    return fill(pImage, dwThumbLen, image, imageWidth * imageHeight);
}

/* The last capture as an 8-bit grayscale BMP file: headers, palette, then rows bottom-up. */
bool MorphoGetBMPImage(unsigned char *pImage, uint32_t *dwThumbLen)
{
    if (!checkConnected())
        return false;
    if (!image)
        return fail(ERR_NO_IMAGE, "No thumb has been captured");
    uint32_t stride = (imageWidth + 3) & ~3u, offset = 54 + 256 * 4, size = offset + stride * imageHeight;
    unsigned char *bmp = calloc(size, 1);
    bmp[0] = 'B';
    bmp[1] = 'M';
    put(bmp + 2, size, 4);
    put(bmp + 10, offset, 4);
    put(bmp + 14, 40, 4);
    put(bmp + 18, imageWidth, 4);
    put(bmp + 22, imageHeight, 4);
    put(bmp + 26, 1, 2);
    put(bmp + 28, 8, 2);
    put(bmp + 34, stride * imageHeight, 4);
    put(bmp + 46, 256, 4);
    for (int i = 0; i < 256; i++)
        memset(bmp + 54 + 4 * i, i, 3);
    for (uint32_t y = 0; y < imageHeight; y++)
        memcpy(bmp + offset + (imageHeight - 1 - y) * stride, image + y * imageWidth, imageWidth);
    bool filled = fill(pImage, dwThumbLen, bmp, size);
    free(bmp);
    return filled;
}

bool MorphoCreateDefineDatabase(uint32_t m_i_maxRecord, unsigned char m_i_finger_number, int32_t m_i_DatabaseType)
{
    if (!checkConnected())
        return false;
    if (db.exists)
        return fail(ERR_DB_EXISTS, "The database already exists");
    if (m_i_finger_number < 1 || m_i_finger_number > 2)
        return fail(ERR_BAD_FINGERS, "A user has 1 or 2 fingers");
    db.exists = true;
    db.maxRecord = m_i_maxRecord;
    db.used = 0;
    db.fingers = m_i_finger_number;
    db.type = m_i_DatabaseType;
    return ok();
}

bool MorphoCreateDatabase(uint32_t m_i_maxRecord, unsigned char m_i_finger_number)
{
    return MorphoCreateDefineDatabase(m_i_maxRecord, m_i_finger_number, 0);
}

bool Morpho_Delete_DataBase(void)
{
    if (!checkDatabase())
        return false;
    while (db.records)
    {
        Record *next = db.records->next;
        freeRecord(db.records);
        db.records = next;
    }
    db.exists = false;
    return ok();
}

bool MorphoAdduser_Templates_FromFile(const unsigned char *File_Buffer, uint32_t l_ul_lenTemplate,
                                      const unsigned char *File_Buffer2, int32_t l_ul_lenTemplate2,
                                      const char *m_cs_ID, uint32_t length_id,
                                      const char *m_cs_Firstname, uint32_t length_Firstname,
                                      const char *m_cs_Lastname, uint32_t length_lastName,
                                      unsigned char m_uc_NbFingers,
                                      const char *Template_type, uint32_t length_template)
{
    if (!canAdd(m_cs_ID, length_id, m_uc_NbFingers))
        return false;
    Template templates[2] = { makeTemplate(File_Buffer, l_ul_lenTemplate),
                              makeTemplate(File_Buffer2, (uint32_t)l_ul_lenTemplate2) };
    return addUser(templates, 2, m_cs_ID, length_id, m_cs_Firstname, length_Firstname,
                   m_cs_Lastname, length_lastName, Template_type, length_template);
}

bool MorphoAdduser_FromFile(const unsigned char *File_Buffer, uint32_t l_ul_lenTemplate,
                            const char *m_cs_ID, uint32_t length_id,
                            const char *m_cs_Firstname, uint32_t length_Firstname,
                            const char *m_cs_Lastname, uint32_t length_lastName,
                            unsigned char m_uc_NbFingers,
                            const char *Template_type, uint32_t length_template)
{
    if (!canAdd(m_cs_ID, length_id, m_uc_NbFingers))
        return false;
    Template t = makeTemplate(File_Buffer, l_ul_lenTemplate);
    return addUser(&t, 1, m_cs_ID, length_id, m_cs_Firstname, length_Firstname,
                   m_cs_Lastname, length_lastName, Template_type, length_template);
}

/* Template_type has no length argument, so it is read up to its NUL. */
bool MorphoAdduser_LiveEnroll(const char *m_cs_ID, uint32_t length_id,
                              const char *m_cs_Firstname, uint32_t length_Firstname,
                              const char *m_cs_Lastname, uint32_t length_lastName,
                              unsigned char m_uc_NbFingers, const char *Template_type)
{
    Template t;
    if (!canAdd(m_cs_ID, length_id, m_uc_NbFingers) || !capture(&t))
        return false;
    return addUser(&t, 1, m_cs_ID, length_id, m_cs_Firstname, length_Firstname,
                   m_cs_Lastname, length_lastName, Template_type, UINT32_MAX);
}

bool MorphoIdentify(unsigned char *l_puc_UserIDBuf, unsigned char *l_puc_FirstNameBuf,
                    unsigned char *l_puc_LastNameBuf)
{
    Template t;
    if (!checkDatabase() || !capture(&t))
        return false;
    for (Record *r = db.records; r; r = r->next)
        for (int i = 0; i < r->templateCount; i++)
            if (match(&t, &r->templates[i]))
            {
                strcpy((char *)l_puc_UserIDBuf, r->id);
                strcpy((char *)l_puc_FirstNameBuf, r->firstName);
                strcpy((char *)l_puc_LastNameBuf, r->lastName);
                return ok();
            }
    return fail(ERR_NO_MATCH, "The thumb matches no user");
}

bool MorphoBaseConfig(uint32_t *l_ul_UsedRecord, uint32_t *l_ul_TotalRecord,
                      uint32_t *l_ul_FreeRecord, uint32_t *l_ul_NbField)
{
    if (!checkDatabase())
        return false;
    *l_ul_UsedRecord = db.used;
    *l_ul_TotalRecord = db.maxRecord;
    *l_ul_FreeRecord = db.maxRecord - db.used;
    *l_ul_NbField = 2;
    return ok();
}

bool MorphoDeleteUser(const char *m_cs_ID, uint32_t length_id)
{
    if (!checkDatabase())
        return false;
    char *id = text(m_cs_ID, length_id);
    Record **r = find(id), *gone = *r;
    free(id);
    if (!gone)
        return fail(ERR_UNKNOWN_USER, "The user ID is not in the database");
    *r = gone->next;
    freeRecord(gone);
    db.used--;
    return ok();
}
