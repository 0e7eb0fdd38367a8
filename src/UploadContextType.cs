/*
 * Kinds of upload; UploadQueue.Upload chooses each one's sending path from it.
 */
namespace Windroplr
{
    public enum UploadContextType
    {
        File,
        Archive,
        Text,
        Link,
        TemporaryFile
    }
}
