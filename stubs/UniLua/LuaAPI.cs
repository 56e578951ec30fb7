// Stand-in for the UniLua library, of which the project ships only a few files: a Lua state whose
// standard libraries are those of NuGet MoonSharp's interpreter.
using MoonSharp.Interpreter;

namespace UniLua
{
    public interface ILuaState
    {
        void L_OpenLibs();
    }

    public static class LuaAPI
    {
        public static ILuaState NewState()
        {
            return new LuaState();
        }
    }

    public class LuaState : ILuaState
    {
        public readonly Script mScript = new Script(CoreModules.None);

        public void L_OpenLibs()
        {
            mScript.Globals.RegisterCoreModules(CoreModules.Preset_Complete);
        }
    }
}
