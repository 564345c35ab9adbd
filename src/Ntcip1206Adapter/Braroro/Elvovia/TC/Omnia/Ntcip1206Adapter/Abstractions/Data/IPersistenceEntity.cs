namespace Braroro.Elvovia.TC.Omnia.Ntcip1206Adapter.Abstractions.Data
{
    /// <summary>
    /// Marks an entity that the EF repositories can store.
    /// </summary>
    public interface IPersistenceEntity
    {
    }
}
