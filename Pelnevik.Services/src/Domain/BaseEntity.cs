namespace Pelnevik.Domain
{
    /// <summary>
    /// Base class for stored entities
    /// </summary>
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }
}
