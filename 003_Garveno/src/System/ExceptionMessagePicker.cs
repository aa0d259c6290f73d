/*
 * Appends extra text about one exception to the message that GetFullMessage builds.
 */
namespace System
{
    public delegate void ExceptionMessagePicker(Exception exception, System.Text.StringBuilder message);
}
