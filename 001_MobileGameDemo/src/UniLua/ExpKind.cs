namespace UniLua
{
    /// <summary>
    /// Each member's note says how the descriptor's info field is read for that kind. VVOID is 0
    /// and so is the default kind.
    /// </summary>
    public enum ExpKind : int
    {
        VVOID,           /* when 'expdesc' describes the last expression a list, this kind means an empty list */
        VNIL,            /* constant nil */
        VTRUE,           /* constant true */
        VFALSE,          /* constant false */
        VK,              /* constant in 'k'; info = index of constant in 'k' */
        VKNUM,           /* constant in 'nval' */
        VNONRELOC,       /* expression has its value in a fixed register;
			                  info = result register */
        VLOCAL,          /* local variable; info = local register */ 
        VUPVAL,          /* upvalue variable; info = index of upvalue in 'upvalues' */ 
        VINDEXED,        /* indexed variable;
			                   ind.vt = whether 't' is register or constant;
			                   ind.t = table register or constant index;
			                   ind.idx = key's R index */
        VJMP,            /* expression is a test/comparison;
			                  info = pc of corresponding jump instruction */
        VRELOCABLE,      /* expression can put result in any register;
			                  info = instruction pc */
        VCALL,           /* expression is a function call; info = instruction pc */
        VVARARG          /* vararg expression; info = instruction pc */
    }
}
