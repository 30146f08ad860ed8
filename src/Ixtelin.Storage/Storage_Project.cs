namespace Ixtelin.Storage
{
    /// <summary>
    /// The names are the values of the -project argument.
    /// </summary>
    public enum Storage_Project
    {
        STORAGE_PROJECT_NULL,
        SYNAPSE,
        ESPORT
    }
}
