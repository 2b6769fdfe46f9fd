/*
 * Base class for service-level entities that carries a dirty flag, which any caller can read but
 * only subclasses can set, and whose reporting subclasses can override.
 */
namespace Obritix.MAXState.Services.BussinessObjects
{
    /// <summary>
    /// Objects which represents data entities at the service level.
    /// </summary>
    /// <remarks>
    /// This class is abstract. You must subclass this if you want to use it.
    /// </remarks>
    public abstract class ServiceEntity
    {
        private bool _dirty;

        /// <summary>
        /// Indicates whether the data of an entity object has been changed and needs to be saved
        /// </summary>
        public virtual bool Dirty
        {
            get { return _dirty; }
            protected set { _dirty = value; }
        }
    }
}
