namespace FenviVo.Generic
{
    /// <summary>
    /// Defines that a class uses a console to log actions.
    /// </summary>
    public interface ILogConsole
    {
        /// <summary>
        /// Writes a line to the console.
        /// </summary>
        /// <param name="line">Line.</param>
        void WriteLine(string line);
    }
}
