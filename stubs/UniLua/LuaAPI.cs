// Stand-in for the UniLua library, of which the project ships only a few files: a Lua state whose
// standard libraries are those of NuGet MoonSharp's interpreter.
using System;
using System.IO;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;
using MoonSharp.Interpreter.Platforms;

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

        // MoonSharp takes the engine stand-in's UnityEngine types for Unity: its platform would leave out io
        // and os, and its Unity script loader, failing on first touch of Script, writes an error to the console.
        static LuaState()
        {
            TextWriter output = Console.Out;
            Console.SetOut(TextWriter.Null);
            Script.GlobalOptions.Platform = new StandardPlatformAccessor();
            Console.SetOut(output);
            Script.DefaultOptions.ScriptLoader = new FileSystemScriptLoader();
        }

        public void L_OpenLibs()
        {
            mScript.Globals.RegisterCoreModules(CoreModules.Preset_Complete);
        }
    }
}
