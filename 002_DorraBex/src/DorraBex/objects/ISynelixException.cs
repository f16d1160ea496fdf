namespace DorraBex.objects
{
    /// <summary>
    /// Marks the exceptions of the project.
    /// </summary>
    public interface ISynelixException
    {
    }
}
