/*
 * Names ten Android runtime permissions, covering storage, camera, contacts, call log, SMS and
 * calendar.
 */
namespace AdHttpCommLibrary.Model
{
    public enum HttpPermissionEnum
    {
        READ_EXTERNAL_STORAGE,
        WRITE_EXTERNAL_STORAGE,
        CAMERA,
        READ_CONTACTS,
        WRITE_CONTACTS,
        READ_CALL_LOG,
        WRITE_CALL_LOG,
        READ_SMS,
        READ_CALENDAR,
        WRITE_CALENDAR,
    }
}
