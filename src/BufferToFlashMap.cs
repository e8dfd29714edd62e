/*
 * Declares an empty class with no fields or methods.
 */
namespace CSHIDUsb
{
    public class BufferToFlashMap
    {
    }
}
