/*
 * Closure kinds: LUA is 0 and CSHARP is 1.
 */
namespace UniLua
{
    public enum ClosureType : int
    {
        LUA     = 0,
        CSHARP  = 1
    }
}
