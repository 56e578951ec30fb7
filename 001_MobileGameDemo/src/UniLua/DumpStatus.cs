/*
 * Dump result codes: OK is 0 and ERROR is 1.
 */
namespace UniLua
{
    public enum DumpStatus : int
    {
        OK              = 0,
        ERROR           = 1
    }
}
