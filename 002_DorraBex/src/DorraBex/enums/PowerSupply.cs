namespace DorraBex.enums
{
    enum PowerSupply
    {
        /// <summary>
        /// AC is 0 and therefore the default; RC is 1.
        /// </summary>
        AC = 0, RC = 1
    }
} // EoN DorraBex.enums
