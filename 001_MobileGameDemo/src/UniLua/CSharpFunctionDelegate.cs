namespace UniLua
{
    /// <summary>
    /// the csharp wrapper function signature
    /// 
    /// get params from stack and push return values to stack
    /// 
    /// return type:
    /// -1: error
    /// else: the num of return values
    /// </summary>
    public delegate int CSharpFunctionDelegate(ILuaState state);
}
