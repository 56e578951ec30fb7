/*
 * Binary operator kinds as consecutive ints from 0, with NOBINOPR last.
 */
namespace UniLua
{
    public enum BinOpr : int
    {
        ADD,
        SUB,
        MUL,
        DIV,
        MOD,
        POW,
        CONCAT,
        EQ,
        LT,
        LE,
        NE,
        GT,
        GE,
        AND,
        OR,
        NOBINOPR
    }
}
