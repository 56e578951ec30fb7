/*
 * Creates one shared UniLua state with standard libraries on the first Awake; later instances
 * reuse it.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class LuaInitHelper:MonoBehaviour
    {
        public static UniLua.ILuaState Lua = null;

        public LuaInitHelper()
        {

        }


		void Awake()
		{
			if (Lua == null)
			{
				// initialize Lua
				Lua = UniLua.LuaAPI.NewState(); 
				Lua.L_OpenLibs();
			}
		}
    }
}
