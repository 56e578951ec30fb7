namespace UniLua
{
    /// <summary>
    /// Byte source for loading. PeekByte looks ahead without moving the position.
    /// </summary>
    public interface ILoadInfo
    {
        /// <summary>
        /// read a byte from stream
        /// error if not suceed, e.g. Eof
        /// </summary>
        int ReadByte();

        /// <summary>
        /// read a byte from stream without increase the stream
        /// 
        /// return -1 if failed
        /// </summary>
        int PeekByte();
    }
}
